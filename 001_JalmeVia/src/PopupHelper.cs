/*
 * Keeps all generic-popup bookkeeping in static state shared across calls. That state is a queue
 * of deferred opens, the ids asked to show but not yet reported shown, the ids to hide as soon as
 * they appear, and the permission requests already prompted. Every prompt builds a config and goes
 * through Open. Open hooks the current ScreenManager's show and hide events, then replaces, queues
 * or shows. OnScreenShow carries out deferred closes, and OnScreenHide releases the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalmeVia.Platform;
using ToolkitUI.ScreenManagement;

/// <summary>
/// Opens the generic popups (ids Popup_Generic_*) with their texts and buttons and hands the
/// button pressed to the caller. Replace closes the generic popups already open; Enqueue waits
/// until none is open.
/// </summary>
public static partial class PopupHelper
{
    public enum PopupOpenBehaviour
    {
        Replace,
        Enqueue
    }

    #region Fields

    /// <summary>
    /// Deferred Show calls from Enqueue opens. OnScreenHide runs them one at a time, in the order
    /// they were queued.
    /// </summary>
    private static readonly Queue<Action> mQueuedPopups = new Queue<Action>();
    /// <summary>
    /// Ids passed to ShowPopupWithParameter whose ScreenShow event has not yet arrived.
    /// </summary>
    private static readonly HashSet<EScreen> mShowing = new HashSet<EScreen>();
    /// <summary>
    /// Ids whose close was asked for before they showed. Show clears an id, so a fresh open is not
    /// closed by an older request.
    /// </summary>
    private static readonly HashSet<EScreen> mCloseWhenShown = new HashSet<EScreen>();
    /// <summary>
    /// One set shared by both permission prompts. A code prompted by either prompt blocks both for
    /// that code until ForgetPromptedForRequest removes it.
    /// </summary>
    private static readonly HashSet<EPermissionRequestCode> mPromptedRequests = new HashSet<EPermissionRequestCode>();
    /// <summary>
    /// The ScreenManager whose events are hooked. A different instance gets hooked on the next
    /// Open.
    /// </summary>
    private static ScreenManager mListenedScreenManager;

    #endregion

    #region Generic Popups

    public static void PromptGenericPopup(EScreen aScreenId, EPopupButtons aButtons, string aTitleLocId, string aMessageLocId, Action<EPopupResult> aResultCallback = null, bool aDisableDefaultClose = false, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        // With T as EPopupResult, the callback receives the button's result as an EPopupResult.
        PromptGenericPopup<EPopupResult>(aScreenId, aButtons, aTitleLocId, aMessageLocId, aResultCallback, aDisableDefaultClose, aOpenBehaviour);
    }

    public static void PromptGenericPopup(EScreen aScreenId, Dictionary<ECustomPopupButton, object> aButtons, string aTitleLocId, string aMessageLocId, Action<EPopupResult> aResultCallback = null, bool aDisableDefaultClose = false, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        PromptGenericPopup<EPopupResult>(aScreenId, aButtons, aTitleLocId, aMessageLocId, aResultCallback, aDisableDefaultClose, aOpenBehaviour);
    }

    public static void PromptGenericPopup<T>(EScreen aScreenId, EPopupButtons aButtons, string aTitleLocId, string aMessageLocId, Action<T> aResultCallback = null, bool aDisableDefaultClose = false, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        Open(aScreenId, Config(aTitleLocId, aMessageLocId, aResultCallback, aDisableDefaultClose, aButtons, null), aOpenBehaviour);
    }

    /// <summary>
    /// Each button gives the value it is paired with.
    /// </summary>
    public static void PromptGenericPopup<T>(EScreen aScreenId, Dictionary<ECustomPopupButton, object> aButtons, string aTitleLocId, string aMessageLocId, Action<T> aResultCallback = null, bool aDisableDefaultClose = false, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        // Passes EPopupButtons.None together with the map, so the buttons are described by the
        // dictionary alone.
        Open(aScreenId, Config(aTitleLocId, aMessageLocId, aResultCallback, aDisableDefaultClose, EPopupButtons.None, aButtons), aOpenBehaviour);
    }

    public static void PromptGenericLoadingPopup(EScreen aScreenId, string aTitleLocId, string aMessageLocId, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        Open(aScreenId, new PopupGenericLoading.SPopupConfig { mTitleLocId = aTitleLocId, mMessageLocId = aMessageLocId }, aOpenBehaviour);
    }

    /// <summary>
    /// A popup still on its way is closed as soon as it shows.
    /// </summary>
    public static void CloseGenericPopup(EScreen aScreenId)
    {
        // An id still waiting for its ScreenShow, while ScreenManager already has the screen, is
        // marked to be hidden on arrival. Every other case is hidden directly.
        if (mShowing.Contains(aScreenId) && ScreenManager.Instance.HaveScreen(aScreenId))
            mCloseWhenShown.Add(aScreenId);
        else
            ScreenManager.Instance.Hide(aScreenId);
    }

    /// <summary>
    /// Popups waiting their turn are dropped too.
    /// </summary>
    public static void CloseAllGenericPopups()
    {
        // The queue is cleared before hiding, so the hides below cannot let OnScreenHide open a
        // queued popup.
        mQueuedPopups.Clear();
        foreach (EScreen lScreenId in OpenGenericPopups())
            CloseGenericPopup(lScreenId);
    }

    #endregion

    #region Platform Prompts

    /// <summary>
    /// Asks to switch on a feature the scan needs; Ok runs aGoToSettings.
    /// </summary>
    public static void PromptEnableRequiredFeaturePopup(EPlatformFeature aFeature, Action aGoToSettings, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        // Any feature other than Location gets the Bluetooth popup and keys.
        EScreen lScreenId = aFeature == EPlatformFeature.Location ? EScreen.Popup_Generic_LocationEnabled : EScreen.Popup_Generic_BluetoothEnabled;
        string lName = aFeature == EPlatformFeature.Location ? "LocationEnabled" : "BluetoothEnabled";
        PromptGenericPopup(lScreenId, EPopupButtons.OkCancel, "UI/POPUP/" + lName + "/Title", "UI/POPUP/" + lName + "/Desc", aResult =>
        {
            if (aResult == EPopupResult.Ok)
                aGoToSettings?.Invoke();
        }, false, aOpenBehaviour);
    }

    /// <summary>
    /// Once per request until it is forgotten; Ok runs aGoToSettings.
    /// </summary>
    public static void PromptNeedPermissionGotoAppSettingsPopup(EPermissionRequestCode aRequestCode, Action aGoToSettings)
    {
        // HashSet.Add returns false for a code already prompted, and the popup is then skipped.
        if (!mPromptedRequests.Add(aRequestCode))
            return;
        PromptGenericPopup(EScreen.Popup_Generic_GotoAppSettings, EPopupButtons.OkCancel, "UI/POPUP/GotoAppSettings/Title", "UI/POPUP/GotoAppSettings/Desc", aResult =>
        {
            if (aResult == EPopupResult.Ok)
                aGoToSettings?.Invoke();
        });
    }

    /// <summary>
    /// Tells why the permission is needed, once per request until it is forgotten; Ok runs
    /// aRequestAgain.
    /// </summary>
    public static void PromptPermissionRequiredPopup(EPermissionRequestCode aRequestCode, Action aRequestAgain, PopupOpenBehaviour aOpenBehaviour = PopupOpenBehaviour.Replace)
    {
        if (!mPromptedRequests.Add(aRequestCode))
            return;
        PromptGenericPopup(EScreen.Popup_Generic_ScanLocation, EPopupButtons.OkOnly, "UI/POPUP/ScanLocation/Title", "UI/POPUP/ScanLocation/Desc", aResult =>
        {
            if (aResult == EPopupResult.Ok)
                aRequestAgain?.Invoke();
        }, true, aOpenBehaviour);
    }

    public static void ForgetPromptedForRequest(EPermissionRequestCode aRequestCode)
    {
        mPromptedRequests.Remove(aRequestCode);
    }

    #endregion

    #region Private Methods

    private static bool IsGeneric(EScreen aScreenId)
    {
        // A generic popup is an EScreen lying between these two members by value. Any new generic
        // popup id must be declared inside that range.
        return aScreenId >= EScreen.Popup_Generic_Waiting_GamePaused && aScreenId <= EScreen.Popup_Generic_LocationEnabled;
    }

    private static List<EScreen> OpenGenericPopups()
    {
        // A generic id counts as open whenever ScreenManager reports having it.
        return Enum.GetValues(typeof(EScreen)).Cast<EScreen>().Where(id => IsGeneric(id) && ScreenManager.Instance.HaveScreen(id)).ToList();
    }

    private static PopupGeneric.SPopupConfig Config<T>(string aTitleLocId, string aMessageLocId, Action<T> aResultCallback, bool aDisableDefaultClose, EPopupButtons aButtons, Dictionary<ECustomPopupButton, object> aCustomButtons)
    {
        return new PopupGeneric.SPopupConfig
        {
            mPopupButtons = aButtons,
            mCustomButtonResultMap = aCustomButtons,
            mTitleLocId = aTitleLocId,
            mMessageLocId = aMessageLocId,
            mResultCallback = ToResultCallback(aResultCallback),
            mDisableDefaultClose = aDisableDefaultClose,
        };
    }

    /// <summary>
    /// A button's result is given as T: an enum from its number, a number from an enum.
    /// </summary>
    private static Action<object> ToResultCallback<T>(Action<T> aResultCallback)
    {
        if (aResultCallback == null)
            return null;
        return aResult =>
        {
            // An enum result is first turned into its Int64 number. If T is an enum, Enum.ToObject
            // rebuilds it from that number. Any other T goes through Convert.ChangeType. For
            // example, a result numbered 2 reaches an int callback as 2.
            object lValue = aResult is Enum ? Convert.ToInt64(aResult) : aResult;
            aResultCallback(typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), lValue) : (T)Convert.ChangeType(lValue, typeof(T)));
        };
    }

    private static void Open(EScreen aScreenId, object aConfig, PopupOpenBehaviour aOpenBehaviour)
    {
        // The comparison keeps the handlers from being added twice to the same manager, while
        // still following a replaced instance.
        if (mListenedScreenManager != ScreenManager.Instance)
        {
            mListenedScreenManager = ScreenManager.Instance;
            mListenedScreenManager.ScreenShow += OnScreenShow;
            mListenedScreenManager.ScreenHide += OnScreenHide;
        }
        // Enqueue also waits when something is already queued. That keeps a new popup behind
        // earlier queued ones, even if none is showing right now.
        if (aOpenBehaviour == PopupOpenBehaviour.Replace)
            CloseAllGenericPopups();
        else if (OpenGenericPopups().Count > 0 || mQueuedPopups.Count > 0)
        {
            // The lambda captures this call's id and config, so the popup opens later with exactly
            // these values.
            mQueuedPopups.Enqueue(() => Show(aScreenId, aConfig));
            return;
        }
        Show(aScreenId, aConfig);
    }

    private static void Show(EScreen aScreenId, object aConfig)
    {
        // The id is marked before the request, so a close arriving before ScreenShow is deferred.
        // Removing it from mCloseWhenShown drops an older pending close for the same id.
        mShowing.Add(aScreenId);
        mCloseWhenShown.Remove(aScreenId);
        ScreenManager.Instance.ShowPopupWithParameter(aScreenId, aConfig);
    }

    private static void OnScreenShow(BaseScreen aScreen)
    {
        // Every shown screen passes through here, generic or not. Removing an id that is not in a
        // set does nothing.
        mShowing.Remove(aScreen.ScreenId);
        if (mCloseWhenShown.Remove(aScreen.ScreenId))
            ScreenManager.Instance.Hide(aScreen.ScreenId);
    }

    /// <summary>
    /// The next waiting popup opens once no generic popup is left.
    /// </summary>
    private static void OnScreenHide(BaseScreen aScreen)
    {
        // Only the hide of a generic popup can start the next one, and only one is dequeued. The
        // one after that waits for its own hide.
        if (IsGeneric(aScreen.ScreenId) && mQueuedPopups.Count > 0 && OpenGenericPopups().Count == 0)
            mQueuedPopups.Dequeue()();
    }

    #endregion
}
