/*
 * Shows a waiting popup with a localized title and message and an optional Leave button. Awake
 * clears the texts and hides Leave. OnInit shows Leave unless the config hides it and subscribes
 * its click. OnBeforeHide removes the click listener. Leave opens a quit-match confirmation.
 * Confirming leaves the match for good, and declining while the game is paused shows this popup
 * again with its original parameters.
 */
using JalmeVia.GameManagement;
using ToolkitUI.ScreenManagement;
using GarraRel.Screens;
using JalmeVia;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;
using System.Collections.Generic;

public class PopupGenericWaiting : BasePopup
{
    [Header("Configuration")]
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtTitle;
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtMessage;

    [Header("Leave Button")]
    [SerializeField] private Button m_BtnLeave;

    public struct SPopupConfig
    {
        public string mTitleLocId;
        public string mMessageLocId;
        /// <summary>
        /// When true, the Leave button stays hidden but its click listener is still added in
        /// OnInit.
        /// </summary>
        public bool mHideLeave;
    }

    private void Awake()
    {
        this.ValidateMissingLink(m_TxtTitle);
        this.ValidateMissingLink(m_TxtMessage);
        this.ValidateMissingLink(m_BtnLeave);

        // Clear the texts
        m_TxtTitle.text = string.Empty;
        m_TxtMessage.text = string.Empty;

        // Hide at the beginning
        m_BtnLeave.gameObject.SetActive(false);
    }

    protected override void OnInit(object aParameter)
    {
        if (aParameter is SPopupConfig)
        {
            SPopupConfig popupConfig = (SPopupConfig)aParameter;
            SetLocalizedText(popupConfig.mTitleLocId, popupConfig.mMessageLocId);

            m_BtnLeave.gameObject.SetActive(!popupConfig.mHideLeave);
            // Paired with the RemoveListener in OnBeforeHide; each show adds one listener and each
            // hide removes it.
            m_BtnLeave.onClick.AddListener(OnBtnClickLeave);
        }
    }

    protected override void OnBeforeHide()
    {
        m_BtnLeave.onClick.RemoveListener(OnBtnClickLeave);
        // The listener is removed before the base hide logic runs.
        base.OnBeforeHide();
    }

    private void SetLocalizedText(string aTitleId, string aMessageId)
    {
        InitTexts(new SPopupText { mText = m_TxtTitle, mTextLocId = aTitleId },
            new SPopupText { mText = m_TxtMessage, mTextLocId = aMessageId });
    }

    #region UI event handlers
    /// <summary>
    /// The confirmation maps Cancel to result 0 and Leave to result 1, which the callback receives
    /// as an int.
    /// </summary>
    private void OnBtnClickLeave()
    {
        // Confirm for leaving
        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_QuitMatch, new Dictionary<ECustomPopupButton, object>
        {
            { ECustomPopupButton.Cancel, 0 },
            { ECustomPopupButton.Leave, 1 },
        }, "UI/POPUP/QuitMatch/Title", "UI/POPUP/QuitMatch/Desc", (int aResult) =>
        {
            // Result 1 leaves the match. Any other result while paused re-shows this popup by
            // ScreenId with its stored parameters and no history entry. When not paused, nothing
            // is re-shown.
            if (aResult == 1)
            {
                // Leave the match for good
                MonoSingleton<GameManager>.Instance.BroadcastLeaveMatch(true);
            }
            else if (MonoSingleton<Game>.Instance.IsPaused)
            {
                // Rollback the last screen if the game is paused
                MonoSingleton<ScreenManager>.Instance.ShowWithParameter(ScreenId, ((IBaseScreen)this).Parameters, EScreenHistory.None);
            }
        }, false, PopupHelper.PopupOpenBehaviour.Replace);
    }
    #endregion
}
