/*
 * Drives a generic popup with a localized title, a message and up to four choice slots plus an
 * optional close button. Awake clears the texts and runs SetPopupButtons with a default config,
 * which hides every slot and registers the close button. OnInit takes an SPopupConfig, sets texts
 * and buttons, and replaces the base result callback. Buttons come either from a standard set (OK,
 * OK/Cancel, Yes/No) or from a custom map of button ids to result objects. Each id is looked up in
 * m_PopupButtonMap to pick its slot, icon and result. An explicit layout, if given, is applied
 * last.
 */
using System;
using System.Collections.Generic;
using GarraRel.Screens;
using GarraRel.UI;
using ToolkitEvent;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

public class PopupGeneric : BasePopup
{
    private const string TAG = "CustomPopup";

    [Header("Configuration")]
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtTitle;
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtMessage;
    [SerializeField] private PopupButtonMap m_PopupButtonMap;
    [SerializeField] private Animator m_ContentAnimator;

    [Header("Buttons")]
    [SerializeField] private SmartButton m_BtnChoice1;
    [SerializeField] private SmartButton m_BtnChoice2;
    [SerializeField] private SmartButton m_BtnYes;
    [SerializeField] private SmartButton m_BtnNo;
    [SerializeField] private Button m_BtnClose;

    /// <summary>
    /// When mPopupButtons is set, mCustomButtonResultMap is ignored; a default value yields no
    /// choices but a visible close button.
    /// </summary>
    public struct SPopupConfig
    {
        public EPopupButtons mPopupButtons;
        public EPopupButtonLayout mButtonLayout;
        public List<SPopupButton> mButtons;
        /// <summary>
        /// Each key selects a slot, text and icon through m_PopupButtonMap; the value becomes the
        /// object reported when that button is chosen.
        /// </summary>
        public Dictionary<ECustomPopupButton, object> mCustomButtonResultMap;
        public string mTitleLocId;
        public string mMessageLocId;
        public Action<object> mResultCallback;
        public bool mDisableDefaultClose;
    }

    /// <summary>
    /// One entry of the serialized button map, giving a button's slot, identifier, result, text and
    /// icon.
    /// </summary>
    [Serializable]
    public class CustomPopupButtonConfig
    {
        public EButtonId m_ButtonId;
        public EButtonLocation m_PreferredLocation;
        public EPopupResult m_PopupResult;
        public string m_TextLocId;
        public Sprite m_IconSprite;

        /// <summary>
        /// Copies text, icon and result only; CreateButton then fills in the SmartButton chosen
        /// from m_PreferredLocation.
        /// </summary>
        public static implicit operator SPopupButton(CustomPopupButtonConfig aButtonConfig)
        {
            return new SPopupButton
            {
                mTextLocId = aButtonConfig.m_TextLocId,
                mIconSprite = aButtonConfig.m_IconSprite,
                mActionResult = aButtonConfig.m_PopupResult,
            };
        }
    }

    /// <summary>
    /// None and any unhandled value fall back to the Choice1 slot in GetButtonFromLocation.
    /// </summary>
    public enum EButtonLocation
    {
        None,
        Choice1,
        Choice2,
        Yes,
        No,
    }

    /// <summary>
    /// Only Choice1 and Choice2 are ever shown by a layout; None hides all four slots.
    /// </summary>
    public enum EPopupButtonLayout
    {
        None,
        OneChoice,
        TwoChoices,
        YesNo,
    }

    private void Awake()
    {
        this.ValidateMissingLink(m_TxtTitle);
        this.ValidateMissingLink(m_TxtMessage);

        this.ValidateMissingLink(m_BtnChoice1);
        this.ValidateMissingLink(m_BtnChoice2);
        this.ValidateMissingLink(m_BtnYes);
        this.ValidateMissingLink(m_BtnNo);

        // Clear the texts
        m_TxtTitle.text = string.Empty;
        m_TxtMessage.text = string.Empty;

        // Disable all buttons at the beginning
        SetPopupButtons(default(SPopupConfig));
    }

    public void SetLocalizedText(string aTitleId, string aMessageId)
    {
        InitTexts(new SPopupText { mText = m_TxtTitle, mTextLocId = aTitleId },
            new SPopupText { mText = m_TxtMessage, mTextLocId = aMessageId });
    }

    /// <summary>
    /// A parameter that is not an SPopupConfig is ignored, leaving the empty texts and hidden slots
    /// from Awake.
    /// </summary>
    protected override void OnInit(object aParameter)
    {
        if (aParameter is SPopupConfig)
        {
            SPopupConfig popupConfig = (SPopupConfig)aParameter;
            SetLocalizedText(popupConfig.mTitleLocId, popupConfig.mMessageLocId);
            SetPopupButtons(popupConfig);
            mUserActionCallback = popupConfig.mResultCallback;
        }
    }

    /// <summary>
    /// Order matters: everything is hidden first, then the close button, then the standard or
    /// custom buttons, and last any explicit layout.
    /// </summary>
    private void SetPopupButtons(SPopupConfig aPopupConfig)
    {
        // Reset all the buttons
        SetButtonLayout(EPopupButtonLayout.None);

        // Show/Hide close button as per config
        if (m_BtnClose != null)
        {
            // mDisableDefaultClose defaults to false, so the close button shows and reports Cancel
            // unless the config opts out.
            if (!aPopupConfig.mDisableDefaultClose)
            {
                m_BtnClose.gameObject.SetActive(true);
                InitButtons(new SPopupButton { mButton = m_BtnClose, mActionResult = EPopupResult.Cancel });
            }
            else
            {
                m_BtnClose.gameObject.SetActive(false);
            }
        }

        // Standard popup configuration
        if (aPopupConfig.mPopupButtons != EPopupButtons.None)
        {
            InitButtons(aPopupConfig.mPopupButtons);
        }
        // Custom popup configuration
        else if (aPopupConfig.mCustomButtonResultMap != null)
        {
            InitButtons(aPopupConfig.mCustomButtonResultMap);
            // The close button was registered when the popup woke up, which is why
            // SetButtonLayout() subtracts it from the count.
            SetButtonLayout(); // Set the layout based on number of buttons 
        }

        // Custom button layout
        if (aPopupConfig.mButtonLayout != EPopupButtonLayout.None)
        {
            // Runs after the layout chosen above, so it wins; for example OkCancel with OneChoice
            // ends with Choice2 hidden again.
            SetButtonLayout(aPopupConfig.mButtonLayout);
        }
    }

    private void InitButtons(Dictionary<ECustomPopupButton, object> aButtonResultMap)
    {
        foreach (KeyValuePair<ECustomPopupButton, object> kvp in aButtonResultMap)
        {
            SPopupButton popupButton = CreateButton(kvp.Key);
            popupButton.mActionResult = kvp.Value;
            InitButtons(popupButton);
        }
    }

    /// <summary>
    /// EPopupButtons.None and any other value add no buttons and change no layout.
    /// </summary>
    private void InitButtons(EPopupButtons aButtons)
    {
        switch (aButtons)
        {
            case EPopupButtons.OkOnly:
                InitButtons(CreateButton(ECustomPopupButton.Ok));
                SetButtonLayout(EPopupButtonLayout.OneChoice);
                break;

            case EPopupButtons.OkCancel:
                InitButtons(CreateButton(ECustomPopupButton.Ok),
                    CreateButton(ECustomPopupButton.Cancel));
                SetButtonLayout(EPopupButtonLayout.TwoChoices);
                break;

            // The YesNo layout activates Choice1 and Choice2 only; m_BtnYes and m_BtnNo stay
            // hidden from the reset.
            case EPopupButtons.YesNo:
                InitButtons(CreateButton(ECustomPopupButton.Yes),
                    CreateButton(ECustomPopupButton.No));
                SetButtonLayout(EPopupButtonLayout.YesNo);
                break;
        }
    }

    /// <summary>
    /// For example, an Ok entry located at Choice1 yields m_BtnChoice1, carrying that entry's icon,
    /// id, text and result.
    /// </summary>
    private SPopupButton CreateButton(ECustomPopupButton aPopupButton)
    {
        CustomPopupButtonConfig config = m_PopupButtonMap[aPopupButton];
        SPopupButton popupButton = config; // implicit conversion here

        SmartButton button = GetButtonFromLocation(config.m_PreferredLocation);
        // Icon and id are written onto the shared slot button and stay there until another
        // CreateButton targets that slot.
        button.IconSprite = popupButton.mIconSprite;
        button.ButtonId = config.m_ButtonId;
        popupButton.mButton = button;
        return popupButton;
    }

    private SmartButton GetButtonFromLocation(EButtonLocation aLocation)
    {
        switch (aLocation)
        {
            case EButtonLocation.Choice1:
                return m_BtnChoice1;
            case EButtonLocation.Choice2:
                return m_BtnChoice2;
            case EButtonLocation.Yes:
                return m_BtnYes;
            case EButtonLocation.No:
                return m_BtnNo;
        }

        return m_BtnChoice1;
    }

    /// <summary>
    /// Worked case: with m_BtnClose linked and mButtons.Count of 3, there are 2 choices, giving
    /// TwoChoices. A count of 0 choices or fewer leaves every slot hidden, as the earlier reset set
    /// it.
    /// </summary>
    private void SetButtonLayout()
    {
        int numberOfChoices = mButtons.Count;

        // mButtons counts the close button, registered when the popup woke up, whether it is
        // shown or not; it is no choice.
        if (m_BtnClose != null)
        {
            numberOfChoices--;
        }

        if (numberOfChoices == 1)
        {
            SetButtonLayout(EPopupButtonLayout.OneChoice);
        }
        else if (numberOfChoices >= 2)
        {
            SetButtonLayout(EPopupButtonLayout.TwoChoices);
        }
    }

    /// <summary>
    /// TwoChoices and YesNo do the same thing here; neither layout touches m_BtnYes or m_BtnNo.
    /// </summary>
    private void SetButtonLayout(EPopupButtonLayout aLayout)
    {
        switch (aLayout)
        {
            case EPopupButtonLayout.OneChoice:
                m_BtnChoice1.gameObject.SetActive(true);
                m_BtnChoice2.gameObject.SetActive(false);
                break;

            case EPopupButtonLayout.TwoChoices:
                m_BtnChoice1.gameObject.SetActive(true);
                m_BtnChoice2.gameObject.SetActive(true);
                break;

            case EPopupButtonLayout.YesNo:
                m_BtnChoice1.gameObject.SetActive(true);
                m_BtnChoice2.gameObject.SetActive(true);
                break;

            // Reached for None; it also hides the Yes and No slots, which no other case shows.
            default:
                m_BtnChoice1.gameObject.SetActive(false);
                m_BtnChoice2.gameObject.SetActive(false);
                m_BtnYes.gameObject.SetActive(false);
                m_BtnNo.gameObject.SetActive(false);
                break;
        }
    }
}
