// Stand-in for Unity's immediate-mode GUI: nothing is painted; windows keep their rectangles and buttons can be pressed by label. Not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal readonly float mWidth;

        internal GUILayoutOption(float aWidth)
        {
            mWidth = aWidth;
        }
    }

    public class GUIContent
    {
        public string text { get; set; }

        public GUIContent(string aText)
        {
            text = aText;
        }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle aOther)
        {
            name = aOther.name;
            fixedHeight = aOther.fixedHeight;
            fixedWidth = aOther.fixedWidth;
            fontSize = aOther.fontSize;
            margin = aOther.margin;
            padding = aOther.padding;
        }

        public string name { get; set; } = "";
        public float fixedHeight { get; set; }
        public float fixedWidth { get; set; }
        public int fontSize { get; set; }
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();

        public static implicit operator GUIStyle(string aName)
        {
            return GUI.skin.GetStyle(aName);
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        readonly Dictionary<string, GUIStyle> mStyles = new Dictionary<string, GUIStyle>();

        public GUIStyle button { get; set; } = new GUIStyle { name = "button", fixedHeight = 20 };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

        public GUIStyle GetStyle(string aName)
        {
            if (aName == "button")
                return button;
            if (!mStyles.TryGetValue(aName ?? "", out GUIStyle lStyle))
                mStyles[aName ?? ""] = lStyle = new GUIStyle { name = aName };
            return lStyle;
        }
    }

    public class GUI
    {
        public delegate void WindowFunction(int aId);

        public abstract class Scope : IDisposable
        {
            public void Dispose() { }
        }

        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();

        /// <summary>
        /// Stand-in only: the labels of the buttons and texts drawn in the last GUI pass, the
        /// windows' rectangles by id and the placed buttons' by label.
        /// </summary>
        public static readonly List<string> Drawn = new List<string>();
        public static readonly Dictionary<int, Rect> Windows = new Dictionary<int, Rect>();
        public static readonly Dictionary<string, Rect> ButtonRects = new Dictionary<string, Rect>();

        /// <summary>
        /// Stand-in only: the label of the button that the next GUI pass reports as pressed.
        /// </summary>
        public static string PendingPress { get; set; }

        internal static bool Pressed(string aLabel)
        {
            Drawn.Add("[" + aLabel + "]");
            if (!enabled || PendingPress != aLabel)
                return false;
            PendingPress = null;
            return true;
        }

        internal static void BeginPass()
        {
            Drawn.Clear();
            Windows.Clear();
            ButtonRects.Clear();
        }

        public static bool Button(Rect aPosition, string aText, GUIStyle aStyle)
        {
            ButtonRects[aText] = aPosition;
            return Pressed(aText);
        }

        public static Rect Window(int aId, Rect aClientRect, WindowFunction aFunction, GUIContent aContent)
        {
            Windows[aId] = aClientRect;
            Drawn.Add("== " + aContent.text + " ==");
            aFunction(aId);
            // The rectangle comes back unchanged, since nothing can be dragged here; Unity returns
            // the window's rectangle after any move.
            return aClientRect;
        }

        /// <summary>
        /// This does nothing in this stub; in Unity it lets the user drag the window by that area.
        /// </summary>
        public static void DragWindow(Rect aPosition) { }
    }

    public class GUILayout
    {
        public class HorizontalScope : GUI.Scope
        {
            /// <summary>
            /// This ignores its options and opens no group; in Unity the scope begins a horizontal
            /// layout group and its Dispose ends it.
            /// </summary>
            public HorizontalScope(params GUILayoutOption[] aOptions) { }
        }

        public class VerticalScope : GUI.Scope
        {
            /// <summary>
            /// This opens no vertical group either, unlike Unity.
            /// </summary>
            public VerticalScope(params GUILayoutOption[] aOptions) { }
        }

        public static bool Button(string aText, GUIStyle aStyle, params GUILayoutOption[] aOptions)
        {
            return GUI.Pressed(aText);
        }

        public static bool Button(string aText, params GUILayoutOption[] aOptions)
        {
            return GUI.Pressed(aText);
        }

        public static void Label(string aText, GUIStyle aStyle, params GUILayoutOption[] aOptions)
        {
            GUI.Drawn.Add(aText);
        }

        public static void Label(string aText, params GUILayoutOption[] aOptions)
        {
            GUI.Drawn.Add(aText);
        }

        public static void FlexibleSpace() { }

        public static void Space(float aPixels) { }

        public static GUILayoutOption Width(float aWidth)
        {
            return new GUILayoutOption(aWidth);
        }
    }
}
