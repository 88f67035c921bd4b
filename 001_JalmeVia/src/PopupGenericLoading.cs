/*
 * Shows a loading popup whose progress bar and percentage text follow the global loading events.
 * Awake clears the texts and sets progress to 0. OnInit, given an SPopupConfig, sets the localized
 * texts and subscribes to loading started, progress and ended. OnDestroy removes those listeners.
 * The handlers map the events to 0, the reported fraction, and 1.
 */
using GarraRel.Screens;
using ToolkitEvent;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

public class PopupGenericLoading : BasePopup
{
    [Header("Configuration")]
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtTitle;
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtMessage;

    [Header("Loading")]
    [SerializeField] private TMPro.TextMeshProUGUI m_TxtLoading;
    /// <summary>
    /// Optional, like m_TxtLoading; without both, progress is not shown.
    /// </summary>
    [SerializeField] private Slider m_SldProgressBar;

    public struct SPopupConfig
    {
        public string mTitleLocId;
        public string mMessageLocId;
    }

    private void Awake()
    {
        this.ValidateMissingLink(m_TxtTitle);
        this.ValidateMissingLink(m_TxtMessage);

        // Clear the texts
        m_TxtTitle.text = string.Empty;
        m_TxtMessage.text = string.Empty;

        SetLoadingPercent(0f);
    }

    /// <summary>
    /// Listeners are added only when an SPopupConfig is passed, so other parameters leave the popup
    /// without progress updates.
    /// </summary>
    protected override void OnInit(object aParameter)
    {
        if (aParameter is SPopupConfig)
        {
            SPopupConfig popupConfig = (SPopupConfig)aParameter;
            SetLocalizedText(popupConfig.mTitleLocId, popupConfig.mMessageLocId);

            // Listen to global loading events
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnLoadingStarted, OnLoadingStarted);
            MonoSingleton<EventManager>.Instance.AddListener<float>(EGlobalEvent.OnLoadingProgress, OnLoadingProgress);
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnLoadingEnded, OnLoadingEnded);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes only while the event manager singleton reports it exists, so a destroy
        // after the manager is gone does not reach for its Instance.
        if (MonoSingleton<EventManager>.IsInstantiated)
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnLoadingStarted, OnLoadingStarted);
            MonoSingleton<EventManager>.Instance.RemoveListener<float>(EGlobalEvent.OnLoadingProgress, OnLoadingProgress);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnLoadingEnded, OnLoadingEnded);
        }
    }

    /// <summary>
    /// The override lasts until the next progress update rewrites the text.
    /// </summary>
    public void SetLoadingTextOverride(string aText)
    {
        if (m_TxtLoading == null)
        {
            return;
        }

        m_TxtLoading.text = aText;
    }

    private void SetLocalizedText(string aTitleId, string aMessageId)
    {
        InitTexts(new SPopupText { mText = m_TxtTitle, mTextLocId = aTitleId },
            new SPopupText { mText = m_TxtMessage, mTextLocId = aMessageId });
    }

    /// <summary>
    /// Takes a fraction from 0 to 1; the text multiplies it by 100.
    /// </summary>
    private void SetLoadingPercent(float aPercent)
    {
        if (m_SldProgressBar == null || m_TxtLoading == null)
        {
            return;
        }

        // The bar never drops below 0.1 even though the text does: 0 gives bar 0.1 and "0%", while
        // 0.456 gives bar 0.456 and "46%".
        m_SldProgressBar.value = Mathf.Max(aPercent, 0.1f);
        m_TxtLoading.text = string.Format("{0:#0}%", aPercent * 100);
    }

    #region Loading event handlers
    private void OnLoadingStarted()
    {
        SetLoadingPercent(0f);
    }

    private void OnLoadingProgress(float aPercent)
    {
        SetLoadingPercent(aPercent);
    }

    private void OnLoadingEnded()
    {
        // Forces the display to 100% whatever the last progress value was.
        SetLoadingPercent(1f);
    }
    #endregion
}
