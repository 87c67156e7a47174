// Stand-in for the Unity engine, written for this project: the host's UI calls (host-only, like the
// rest of EngineHost): a pointer click or another pointer event on an object, routed as Unity's
// event system routes it, the texts on screen, and the reset of the UI's static state.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static partial class EngineHost
    {
        static partial void ResetUI() => EventSystem.ResetAll();

        /// <summary>
        /// A pointer click on the object: it goes to the nearest object, from it up through its parents,
        /// with an active and enabled IPointerClickHandler (a Button is one), and to every such handler
        /// there. Returns whether any handler received it.
        /// </summary>
        internal static bool Click(GameObject go) =>
            Object.IsAlive(go) && go.activeInHierarchy &&
            Send<IPointerClickHandler>(Nearest<IPointerClickHandler>(go), PointerAt(go, RectTransformUtility.ScreenPosition(go.transform)), (h, e) => h.OnPointerClick(e));

        /// <summary>
        /// Pointer "down", "drag", "up", "enter" or "exit" at a screen position over the object. Down,
        /// drag and up go to the nearest object up the hierarchy that handles them, as a click does;
        /// enter and exit, as in Unity, to the object and each of its parents that handles them.
        /// </summary>
        internal static bool PointerEvent(GameObject go, string kind, Vector2 screenPosition)
        {
            if (!Object.IsAlive(go) || !go.activeInHierarchy) return false;
            PointerEventData data = PointerAt(go, screenPosition);
            switch (kind)
            {
                case "down": return Send<IPointerDownHandler>(Nearest<IPointerDownHandler>(go), data, (h, e) => h.OnPointerDown(e));
                case "drag": return Send<IDragHandler>(Nearest<IDragHandler>(go), data, (h, e) => h.OnDrag(e));
                case "up": return Send<IPointerUpHandler>(Nearest<IPointerUpHandler>(go), data, (h, e) => h.OnPointerUp(e));
                case "enter": return SendUp<IPointerEnterHandler>(go, data, (h, e) => h.OnPointerEnter(e));
                case "exit": return SendUp<IPointerExitHandler>(go, data, (h, e) => h.OnPointerExit(e));
                default: throw new ArgumentException($"Unknown pointer event '{kind}': down, drag, up, enter or exit.");
            }
        }

        /// <summary>The text elements shown: on active objects, enabled, in the hierarchy's order.</summary>
        internal static List<(string name, string text)> Texts()
        {
            var texts = new List<(string name, string text)>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.transform.parentTransform == null) CollectTexts(go, texts);
            return texts;
        }

        private static void CollectTexts(GameObject go, List<(string name, string text)> texts)
        {
            if (go.isDestroyed || !go.activeSelfFlag) return;
            foreach (Component c in go.components)
            {
                if (c.isDestroyed || c is not Behaviour { enabledFlag: true }) continue;
                if (c is TMP_Text tmp) texts.Add((go.name, tmp.text));
                else if (c is Text text) texts.Add((go.name, text.text));
            }
            foreach (Transform child in go.transform.children) CollectTexts(child.gameObject, texts);
        }

        private static PointerEventData PointerAt(GameObject go, Vector2 screenPosition) => new PointerEventData { position = screenPosition };

        /// <summary>The handlers of that kind on the object: its active and enabled components implementing it.</summary>
        private static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            var handlers = new List<T>();
            foreach (Component c in go.components.ToArray())
                if (c is T handler && !c.isDestroyed && (c is not Behaviour b || b.isActiveAndEnabled)) handlers.Add(handler);
            return handlers;
        }

        private static GameObject Nearest<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parentTransform)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        private static bool Send<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            if (target == null) return false;
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
            {
                try { call(handler, data); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        private static bool SendUp<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            var chain = new List<GameObject>();
            for (Transform t = go.transform; t != null; t = t.parentTransform) chain.Add(t.gameObject);
            bool handled = false;
            foreach (GameObject target in chain)
                if (Object.IsAlive(target)) handled |= Send(target, data, call);
            return handled;
        }
    }
}
