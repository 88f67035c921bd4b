/*
 * Tracks buttons in two collections: a set of every registered button and a map from id to button.
 * If a later button takes an id, the earlier button stays in the set and still appears in
 * GetButtons. Lookups return null when the id is absent or when the stored button is not of the
 * requested type.
 */
namespace JalmeVia.UI {
    using System.Collections.Generic;
    using UnityEngine.UI;
    using GarraRel.UI;

    /// 
    /// The button registry that manages all interactable elements identified by 
    /// an enum key. Note that the implementation does not check duplicated id match, so
    /// when two elements share same id, they will override each other in the registry.
    /// 
    public class ButtonRegistry<TKey> {
        #region Fields  
      
        private const string TAG = "ButtonRegistry";

        private readonly HashSet<Button> mButtonList = new HashSet<Button>();
        private readonly Dictionary<TKey, Button> mButtonMap = new Dictionary<TKey, Button>();
        
        #endregion  
      
        #region Methods 
      
        public void Register(Button aButton, TKey aButtonId) {
            // Add returns false for a button that is already registered, so registering it again
            // under a new id changes nothing.
            if (mButtonList.Add(aButton)) {
                if (mButtonMap.ContainsKey(aButtonId)) {
                    mButtonMap[aButtonId] = aButton;
                } else {
                    mButtonMap.Add(aButtonId, aButton);
                }
            }
        }

        public void Register(BaseSmartButton<TKey> aButton) {
            Register(aButton, aButton.ButtonId);
        }

        public void Unregister(Button aButton) {
            if (mButtonList.Remove(aButton)) {

                TKey vButtonId = default(TKey);
                bool vFound = false;
                // This scan is linear in the map size; if another button has replaced this one
                // under its id, nothing is found and only the set entry is removed.
                foreach (KeyValuePair<TKey, Button> vItem in mButtonMap) {
                    if (vItem.Value == aButton) {
                        vButtonId = vItem.Key;
                        vFound = true;
                        break;
                    }
                }

                // try to remove the button from the map
                if (vFound) {
                    mButtonMap.Remove(vButtonId);
                }
            }
        }

        public void Unregister(TKey aButtonId)
        {
            if (mButtonMap.TryGetValue(aButtonId, out Button vButton))
            {
                // Both collections are updated so the set and the map stay consistent for this id.
                mButtonList.Remove(vButton);
                mButtonMap.Remove(aButtonId);
            } 
        }

        public void Unregister(BaseSmartButton<TKey> aButton) {
            Unregister(aButton.ButtonId);
        }

        public T GetButton<T>(TKey aButtonId) where T : Button {
            if (mButtonMap.TryGetValue(aButtonId, out Button vButton)) {
                // The as cast yields null when the stored button is not a T.
                return vButton as T;
            }
            return null;
        }

        public Button[] GetButtons() {
            // Returns a copy, so callers cannot change the set; the order follows HashSet
            // enumeration, not registration order.
            Button[] vButtonArray = new Button[mButtonList.Count];
            mButtonList.CopyTo(vButtonArray);
            return vButtonArray;
        }
        #endregion
     
    }
}
