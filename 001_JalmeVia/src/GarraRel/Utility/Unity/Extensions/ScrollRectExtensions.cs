/*
 * Computes and applies the content position that scrolls a target item to the viewport's local
 * origin, on each axis the ScrollRect scrolls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarraRel.Utility.Unity.Extensions
{
    public static class ScrollRectExtensions
    {
        public static void SnapToItemPosition(this ScrollRect aScrollRect, RectTransform aTarget, RectTransform aContentPanel)
        {
            aContentPanel.transform.localPosition = aScrollRect.GetSnapToItemPosition(aTarget, aContentPanel);
        }

        public static Vector2 GetSnapToItemPosition(this ScrollRect aScrollRect, RectTransform aTarget, RectTransform aContentPanel)
        {
            // Forces pending canvas layout, so the target's localPosition reflects the current
            // layout before it is read.
            Canvas.ForceUpdateCanvases();

            Vector2 lViewportPos = aScrollRect.viewport.localPosition;
            Vector2 lTargetPos = aTarget.localPosition;

            LayoutGroup lLayoutGroup = aContentPanel.GetComponent<LayoutGroup>();
            // Requires a LayoutGroup on aContentPanel, since its padding feeds the vertical
            // result.
            RectOffset lPadding = lLayoutGroup.padding;

            Vector2 lResult = lViewportPos;
            if (aScrollRect.horizontal)
            {
                lResult.x = -(lViewportPos.x + lTargetPos.x);
            }
            // With the viewport at y 0, a target at y -250 and top padding 10, y becomes -(0 - 250
            // - 10) = 260; an axis that does not scroll keeps the viewport's coordinate.
            if (aScrollRect.vertical)
            {
                // Subtracts the layout group's top padding, above the first item.
                lResult.y = -(lViewportPos.y + lTargetPos.y - lPadding.top);
            }

            return lResult;
        }
    }
}
