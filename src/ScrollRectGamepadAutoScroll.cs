using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// This script ensures a UI ScrollRect automatically scrolls to keep the currently selected UI element visible.
// It is essential for gamepad navigation in scrollable menus (e.g., Level Selection, Settings).
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectGamepadAutoScroll : MonoBehaviour
{
    private ScrollRect scrollRect;
    private RectTransform contentPanel; // The inner panel that actually moves
    private RectTransform lastSelected;
    private RectTransform viewport;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        contentPanel = scrollRect.content;
        viewport = scrollRect.viewport;
    }

    void Update()
    {
        GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
        if (currentSelected == null || !currentSelected.transform.IsChildOf(contentPanel))
            return;

        RectTransform selectedRect = currentSelected.GetComponent<RectTransform>();
        // Scrolls only when the selection changes, so the user can still scroll freely with the
        // same item selected.
        if (selectedRect != lastSelected)
        {
            ScrollToView(selectedRect);
            lastSelected = selectedRect;
        }
    }

    /// <summary>
    /// Works in the content panel's local space (y up), where the visible window runs from -content y
    /// down one viewport height.
    /// Example: viewport 400, content y 100, so rows from 100 to 500 below the top are visible.
    /// </summary>
    private void ScrollToView(RectTransform target)
    {
        Vector3 scrollableAreaPosition = contentPanel.localPosition;
        Vector3 targetTransformPosition = target.localPosition;

        float viewportHeight = viewport.rect.height;
        float targetHeight = target.rect.height;

        // Calculate if visible
        float upperCoverage = -scrollableAreaPosition.y;
        // Lower edge of the visible window, one viewport height below the upper edge.
        float lowerCoverage = -scrollableAreaPosition.y - viewportHeight;

        // Both bounds assume the target's pivot is centered and that it is a direct child of the
        // content, since its localPosition is read as a content offset.
        float upperBound = targetTransformPosition.y + (targetHeight / 2);
        float lowerBound = targetTransformPosition.y - (targetHeight / 2);

        // Scroll Up
        if (upperBound > upperCoverage)
        {
            // Aligns the target's top edge with the viewport's top edge.
            float newY = -upperBound;
            contentPanel.localPosition = new Vector3(scrollableAreaPosition.x, newY, scrollableAreaPosition.z);
        }
        // Scroll Down
        else if (lowerBound < lowerCoverage)
        {
            // Aligns the target's bottom edge with the viewport's bottom edge.
            float newY = -lowerBound - viewportHeight;
            contentPanel.localPosition = new Vector3(scrollableAreaPosition.x, newY, scrollableAreaPosition.z);
        }
    }
}
