using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarraRel.Utility.Unity.Debugging
{
    public static class DebugWindow
    {
        private static int s_InternalId;

        /// <summary>
        /// Ids count up from zero and are never reused. The counter is not thread safe.
        /// </summary>
        public static int GetNewId()
        {
            return s_InternalId++;
        }

        /// <summary>
        /// Draws an IMGUI window with a close button, optional header buttons and dragging. Returns
        /// the moved rect, which the caller must store and pass back on the next call.
        /// </summary>
        public static Rect Draw(int aId, Rect aWindowRect, Action aOnGUI, GUIContent aDebugTitle, Action<bool> aDisplayWindowFunc, Dictionary<string, Action> aWindowButtons = null)
        {
            return GUI.Window(/* Windows ID */aId, /* Windows Position */aWindowRect,
                /* Call the customized window, which will initialize its GUI */DebugWindowFunction(aWindowRect, aOnGUI, aDisplayWindowFunc, aWindowButtons),
                /* Window Title */aDebugTitle);
        }

        private static GUI.WindowFunction DebugWindowFunction(Rect aWindowRect, Action aOnGUIHandler, Action<bool> aDisplayWindowFunc, Dictionary<string, Action> aWindowButtons)
        {
            return (aId) => InternalDebugWindowFunction(aWindowRect, aDisplayWindowFunc, aOnGUIHandler, aWindowButtons);
        }

        private static void InternalDebugWindowFunction(Rect aWindowRect, Action<bool> aDisplayWindowFunc, Action aOnGUIHandler, Dictionary<string, Action> aWindowButtons)
        {
            var lWindowButtonStyle = GUI.skin.GetStyle("WindowButton");
            // GetStyle returns a different style when the skin has no "WindowButton" style, so the
            // name check spots that case and builds a fallback.
            if (lWindowButtonStyle.name != "WindowButton")
            {
                // Create a new style if one is not setup already
                lWindowButtonStyle = new GUIStyle(GUI.skin.button)
                {
                    margin = new RectOffset(1, 1, 1, 1),
                    padding = new RectOffset(1, 1, 1, 1),
                    fontSize = 20,
                    fixedWidth = 45,
                    fixedHeight = 45
                };
            }

            float lCurWidth = aWindowRect.width;

            // Buttons are laid out right to left from the window's right edge, 2 pixels in. With a
            // width of 300 and 45-wide buttons, X sits at x = 253.
            lCurWidth -= lWindowButtonStyle.fixedWidth + 2f;
            var lCloseButtonRect = new Rect(lCurWidth, 2, lWindowButtonStyle.fixedWidth, lWindowButtonStyle.fixedHeight);
            if (GUI.Button(lCloseButtonRect, "X", lWindowButtonStyle))
            {
                // Returns at once, so the custom GUI and dragging are skipped on the frame the
                // window closes.
                aDisplayWindowFunc(false);
                return;
            }

            if (aWindowButtons != null)
            {
                lWindowButtonStyle = new GUIStyle(lWindowButtonStyle)
                {
                    fixedWidth = 80,
                };
                foreach (var lWindowButtonAction in aWindowButtons)
                {
                    // Each 80-wide button moves 82 further left, so neighbours are 2 pixels apart.
                    lCurWidth -= lWindowButtonStyle.fixedWidth + 2f;
                    var lButtonRect = new Rect(lCurWidth, 2, lWindowButtonStyle.fixedWidth, lWindowButtonStyle.fixedHeight);
                    if (GUI.Button(lButtonRect, lWindowButtonAction.Key, lWindowButtonStyle))
                    {
                        lWindowButtonAction.Value();
                    }
                }
            }

            // Call the GUI code inside the custom window
            aOnGUIHandler();

            // Make the window draggable
            GUI.DragWindow(new Rect(0, 0, 10000, 10000));
        }
    }
}
