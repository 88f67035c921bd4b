/*
 * Lays out GUI rectangles in Unity's y-down coordinates. A First call anchors a rect at one edge
 * of a container inside its border, Next calls chain further rects from the previous one, and a
 * Complete call fills the rest of the container up to the opposite border, vertically or
 * horizontally.
 */
using UnityEngine;

namespace GarraRel.Utilities
{
    public static class RectExtensions
    {
        #region Vertical Layout
        public static Rect FirstUp(this Rect container, RectOffset border, float height)
        {
            // The rect takes the full inner width: a container at x 0 with width 100 and left and
            // right borders of 5 gives x 5 and width 90.
            return new Rect(container.x + border.left, container.y + border.top, container.width - border.horizontal, height);
        }

        public static Rect NextDown(this Rect rect, float height, float space = 0f)
        {
            float yMax = rect.yMax + space;
            return new Rect(rect.x, yMax, rect.width, height);
        }

        public static Rect CompleteToBottom(this Rect rect, Rect container, float space, float bottomBorder)
        {
            float yMax = rect.yMax + space;
            // The height runs to the container's bottom minus the border: rect yMax 40, space 5,
            // container yMax 100 and border 10 give y 45 and height 45.
            return new Rect(rect.x, yMax, rect.width, container.yMax - yMax - bottomBorder);
        }

        public static Rect FirstDown(this Rect container, float height, RectOffset border)
        {
            // Anchored at the bottom: a container at y 0 with height 100, a height of 20 and a
            // bottom border of 5 give y 75.
            return new Rect(container.x + border.left, container.yMax - height - border.bottom, container.width - border.horizontal, height);
        }

        public static Rect NextUp(this Rect rect, float height, float space = 0f)
        {
            // The gap above is twice the space: rect y 50, height 10 and space 4 give a rect from
            // y 32 to 42.
            return new Rect(rect.x, rect.yMin - height - 2f * space, rect.width, height);
        } 

        public static Rect CompleteToTop(this Rect rect, Rect container, float space, float topBorder)
        {
            return new Rect(rect.x, container.y + topBorder, rect.width, rect.y - container.y - space - topBorder);
        }
        #endregion
        #region Horizontal Layout
        public static Rect FirstLeft(this Rect container, float width, RectOffset border)
        {
            return new Rect(container.x + border.left, container.y + border.top, width, container.height - border.vertical);
        }

        public static Rect NextRight(this Rect rect, float width, float space = 0f)
        {
            // The gap to the right is twice the space: rect xMax 30 and space 3 give x 36.
            return new Rect(rect.xMax + 2f * space, rect.y, width, rect.height);
        }

        public static Rect CompleteToRight(this Rect rect, Rect container, float space, float rightBorder)
        {
            float xMax = rect.xMax + space;
            return new Rect(xMax, rect.y, container.xMax - xMax - rightBorder, rect.height);
        }

        public static Rect FirstRight(this Rect container, float width, RectOffset border)
        {
            return new Rect(container.xMax - width - border.right, container.y + border.top, width, container.height - border.vertical);
        }
        public static Rect NextLeft(this Rect rect, float width, float space = 0f)
        {
            return new Rect(rect.x - 2f * space - width, rect.y, width, rect.height);
        } 

        public static Rect CompleteToLeft(this Rect rect, Rect container, float space, float leftBorder)
        {
            // The width is the distance from the container's left border to the rect, less the
            // space.
            return new Rect(container.x + leftBorder, rect.y, rect.x - container.x - space - leftBorder, rect.height);
        }
        #endregion
    }
}
