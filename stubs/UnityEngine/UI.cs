// Stand-in for the Unity engine, written for this project: the UI (UnityEngine.UI): graphics that
// keep their colour, images their fill and sprite, texts their text; selectables with their
// interactable flag and navigation, buttons with onClick, sliders, scroll rects, layout groups as
// holders of their settings; and Canvas, CanvasGroup, RectTransformUtility (Sprite and Material,
// plain blank assets, are in Rendering.cs).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rect's local space. Without a camera the screen is the plane of the
        /// root screen-space canvas, whose centre stands at the screen's centre (Unity drives that
        /// canvas so); with one, the point is taken through the camera onto the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world;
            if (cam == null)
            {
                Canvas canvas = RootScreenCanvas(rect);
                Vector3 origin = canvas != null ? canvas.transform.position : new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                world = origin + new Vector3(screenPoint.x - Screen.width / 2f, screenPoint.y - Screen.height / 2f, 0f);
            }
            else world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        /// <summary>Where the object stands on the screen: the inverse of the conversion above.</summary>
        internal static Vector2 ScreenPosition(Transform t)
        {
            Canvas canvas = RootScreenCanvas(t);
            if (canvas != null)
                return new Vector2(Screen.width / 2f, Screen.height / 2f) + (Vector2)(t.position - canvas.transform.position);
            Camera cam = Camera.main;
            return cam != null ? (Vector2)cam.WorldToScreenPoint(t.position) : (Vector2)t.position;
        }

        /// <summary>The topmost canvas above the transform, when it is a screen-space one.</summary>
        private static Canvas RootScreenCanvas(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parentTransform)
            {
                var canvas = (Canvas)t.gameObject.GetComponentOfType(typeof(Canvas));
                if (canvas != null) root = canvas;
            }
            return root != null && root.renderMode != RenderMode.WorldSpace ? root : null;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color colorValue = Color.white;

        public virtual Color color { get => colorValue; set => colorValue = value; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Filled = 3 }

        private float fillValue = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => fillValue; set => fillValue = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        private string textValue = "";

        public virtual string text { get => textValue; set => textValue = value ?? ""; }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private Navigation navigationValue = new Navigation { mode = Navigation.Mode.Automatic };
        private bool interactableValue = true;

        public bool interactable { get => interactableValue; set => interactableValue = value; }
        public Navigation navigation { get => navigationValue; set => navigationValue = value; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => onClickValue; set => onClickValue = value; }

        /// <summary>A click presses the button only while it is active, enabled and interactable.</summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !interactable) return;
            onClickValue.Invoke();
        }
    }

    public class Slider : Selectable
    {
        private float valueValue;

        /// <summary>Kept within the slider's range, 0 to 1.</summary>
        public float value { get => valueValue; set => valueValue = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
    }

    public class RectOffset
    {
        internal int left, right, top, bottom;

        internal RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    [DisallowMultipleComponent]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0 }
        public enum Axis { Horizontal = 0 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1 }

        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    /// <summary>Layout is not computed here (nothing is drawn), so a rebuild does nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
