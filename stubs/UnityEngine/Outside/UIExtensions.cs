// Stand-in for two components of the Unity UI Extensions package (TextPic, VRInputModule): only the members the game calls. Not the package.
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// A text whose &lt;a href=...&gt; links raise onHrefClick when clicked.
    /// </summary>
    public class TextPic : Text
    {
        public class HrefClickEvent : UnityEvent<string>
        {
        }

        public HrefClickEvent onHrefClick = new HrefClickEvent();

        /// <summary>
        /// Stand-in only: a click on the link of that index in the text.
        /// </summary>
        public void ClickLink(int aIndex)
        {
            MatchCollection lLinks = Regex.Matches(text, @"<a href=([^>\n\s]+)>");
            if (aIndex >= 0 && aIndex < lLinks.Count)
                onHrefClick.Invoke(lLinks[aIndex].Groups[1].Value);
        }
    }

    /// <summary>
    /// Pointer events from a world-space cursor: a submit clicks the button under the cursor.
    /// </summary>
    public class VRInputModule : BaseInputModule
    {
        public static Vector3 cursorPosition { get; set; }
        public static GameObject targetObject { get; private set; }

        public static void PointerEnter(GameObject aObject)
        {
            targetObject = aObject;
        }

        public static void PointerExit(GameObject aObject)
        {
            if (targetObject == aObject)
                targetObject = null;
        }

        public static void PointerSubmit(GameObject aObject)
        {
            Button lButton = aObject.GetComponent<Button>();
            if (lButton != null)
                lButton.OnPointerClick(new PointerEventData());
        }
    }
}
