/*
 * RectTransform alignment choices with None at 0; the values follow declaration order, so
 * inserting a member shifts every later one.
 */
using UnityEngine;

namespace Utility.Unity
{
    public enum RectTransformAlignment
    {
        None,
        TopLeft,
        Top,
        TopCenter,
        TopRight,
        Left,
        MiddleLeft,
        Right,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        Bottom,
        BottomCenter,
        BottomRight
    }
}
