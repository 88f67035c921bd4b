/*
 * Maps ids to Buttons and tracks the set of registered buttons for lookup by GetButton and
 * GetButtons. Every Register and Unregister overload is marked Conditional, so unless
 * DEBUG_UI_AUTOMATION is defined where they are called, the calls are removed at compile time and
 * the lookups find nothing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.UI;

namespace GarraRel.UI
{
    public class ButtonRegistry<TKey>
    {
        const string TAG = "ButtonRegistry";

        private readonly HashSet<Button> mButtonList = new HashSet<Button>();
        private readonly Dictionary<TKey, Button> mButtonMap = new Dictionary<TKey, Button>();

        [Conditional("DEBUG_UI_AUTOMATION")]
        public void Register(Button aButton, TKey aButtonId)
        {
            // Only a button not yet in the set is stored. Registering button a then b under id 1
            // leaves the map as {1: b} while the set keeps both, so GetButtons returns a and b but
            // GetButton(1) returns b.
            if (mButtonList.Add(aButton))
            {
                if (mButtonMap.ContainsKey(aButtonId))
                {
                    mButtonMap[aButtonId] = aButton;
                }
                else
                {
                    mButtonMap.Add(aButtonId, aButton);
                }
            }
        }

        [Conditional("DEBUG_UI_AUTOMATION")]
        public void Register(BaseSmartButton<TKey> aButton)
        {
        }

        [Conditional("DEBUG_UI_AUTOMATION")]
        public void Unregister(Button aButton)
        {
            if (mButtonList.Remove(aButton))
            {
                TKey lButtonId = default(TKey);
                bool lFound = false;
                // Linear search for the first id mapped to this button; if another button has
                // since replaced it under its id, only the set entry is removed.
                foreach (var lKvp in mButtonMap)
                {
                    if (lKvp.Value == aButton)
                    {
                        lButtonId = lKvp.Key;
                        lFound = true;
                        break;
                    }
                }

                if (lFound)
                {
                    mButtonMap.Remove(lButtonId);
                }
            }
        }

        [Conditional("DEBUG_UI_AUTOMATION")]
        public void Unregister(TKey aButtonId)
        {
            Button lButton;
            if (mButtonMap.TryGetValue(aButtonId, out lButton))
            {
                mButtonList.Remove(lButton);
                mButtonMap.Remove(aButtonId);
            }
        }

        [Conditional("DEBUG_UI_AUTOMATION")]
        public void Unregister(BaseSmartButton<TKey> aButton)
        {
        }


        public T GetButton<T>(TKey aButtonId) where T : Button
        {
            Button lButton;
            if (mButtonMap.TryGetValue(aButtonId, out lButton))
            {
                // Yields null when the stored button is not a T, just as an unknown id does.
                return lButton as T;
            }
            return null;
        }

        public Button[] GetButtons()
        {
            // Returns a fresh copy, so callers can change the array without touching the registry;
            // its order follows HashSet enumeration, which is unspecified.
            Button[] lButtonList = new Button[mButtonList.Count];
            mButtonList.CopyTo(lButtonList);

            return lButtonList;
        }
    }
}
