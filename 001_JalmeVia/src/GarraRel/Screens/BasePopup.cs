using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GarraRel.Screens
{
    /// <summary>
    /// A popup whose buttons each close it with a result, which goes to mUserActionCallback and
    /// OnPopupClosed.
    /// </summary>
    public abstract class BasePopup : BaseScreen
    {
        public struct SPopupButton
        {
            public Button mButton;
            public object mActionResult;
            public string mTextLocId;
            public Sprite mIconSprite;
        }

        public struct SPopupText
        {
            public TMP_Text mText;
            public string mTextLocId;
        }

        protected Action<object> mUserActionCallback;

        private readonly Dictionary<Button, SPopupButton> mButtonMap = new Dictionary<Button, SPopupButton>();
        private readonly Dictionary<Button, UnityAction> mButtonListeners = new Dictionary<Button, UnityAction>();

        /// <summary>
        /// One entry per button: registering a button again replaces its result.
        /// </summary>
        protected ICollection<SPopupButton> mButtons
        {
            get { return mButtonMap.Values; }
        }

        /// <summary>
        /// A click on each button closes the popup with that button's result. A button with a text
        /// id gets its label from it.
        /// </summary>
        protected void InitButtons(params SPopupButton[] aButtons)
        {
            foreach (SPopupButton lPopupButton in aButtons)
            {
                Button lButton = lPopupButton.mButton;
                if (lButton == null)
                    continue;
                mButtonMap[lButton] = lPopupButton;
                if (!mButtonListeners.ContainsKey(lButton))
                {
                    UnityAction lListener = () => OnUserActionResult(mButtonMap[lButton].mActionResult);
                    mButtonListeners[lButton] = lListener;
                    lButton.onClick.AddListener(lListener);
                }
                TMP_Text lLabel = lButton.GetComponentInChildren<TMP_Text>(true);
                if (lLabel != null && !string.IsNullOrEmpty(lPopupButton.mTextLocId))
                    lLabel.text = ScriptLocalization.Get(lPopupButton.mTextLocId) ?? lPopupButton.mTextLocId;
            }
        }

        protected void InitTexts(params SPopupText[] aTexts)
        {
            foreach (SPopupText lText in aTexts)
            {
                if (lText.mText != null)
                    lText.mText.text = string.IsNullOrEmpty(lText.mTextLocId) ? string.Empty : ScriptLocalization.Get(lText.mTextLocId) ?? lText.mTextLocId;
            }
        }

        protected void OnUserActionResult(object aResult)
        {
            mUserActionCallback?.Invoke(aResult);
            OnPopupClosed(aResult);
            ScreenManager.Instance.Hide(ScreenId);
        }

        protected virtual void OnPopupClosed(object aResult)
        {
        }

        /// <summary>
        /// The back key does what the popup's cancel button does, if it shows one that can be
        /// pressed; the key never reaches the screens under a popup.
        /// </summary>
        protected override bool OnApplicationBack()
        {
            foreach (SPopupButton lPopupButton in mButtons)
            {
                Button lButton = lPopupButton.mButton;
                if (Equals(lPopupButton.mActionResult, EPopupResult.Cancel) && lButton.gameObject.activeInHierarchy && lButton.IsInteractable())
                {
                    lButton.onClick.Invoke();
                    break;
                }
            }
            return true;
        }
    }
}
