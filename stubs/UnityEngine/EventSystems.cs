// Stand-in for the Unity engine, written for this project: the event system (UnityEngine.EventSystems):
// EventSystem with the current one and the selected object, the pointer event data and the
// pointer handler interfaces that the host's clicks and pointer events reach (EngineHost.UI.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        /// <summary>The enabled event systems, in the order they were enabled: the first is the current one.</summary>
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [NonSerialized] private GameObject selected;

        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                int index = systems.IndexOf(value);
                if (index <= 0) return;
                systems.RemoveAt(index);
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected;

        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;

        private void OnEnable() => systems.Add(this);

        private void OnDisable() => systems.Remove(this);

        internal static void ResetAll() => systems.Clear();
    }

    public class BaseEventData
    {
        internal BaseEventData() { }
    }

    public class PointerEventData : BaseEventData
    {
        internal PointerEventData() { }

        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
