/*
 * Runs the in-match screen. Start takes the current match from the game manager, refreshes and
 * starts it, restores the saved control speed and layout, and leaves input off. OnAfterShow then
 * subscribes to global match events and either runs a start countdown or enables input at once.
 * Each frame, Update pushes match timer values into the scoreboard and countdown widgets, and
 * LateUpdate writes the widget times back. Goal, pause, overtime, time-up and end events move the
 * screen between playing, paused, cinematic and ending states: the local lobby master gets resume
 * prompts, and other players get waiting popups. A score edit becomes a batch of broadcast
 * increment and decrement commands, sent twice, after which the match ends or the host is prompted
 * to resume.
 */
using Core;
using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using GarraRel.Utility;
using GarraRel.Utility.Extensions;
using GarraRel.Utility.Unity.Animation;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.Bluetooth.Debugging;
using JalmeVia.Debugging;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using JalmeVia.ProfileManagement;
using JalmeVia.RemoteControl.Controls;
using JalmeVia.Screens.Components;
using System;
using System.Collections;
using System.Collections.Generic;
using ToolkitAudio;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;

namespace JalmeVia.Screens {
    /// <summary>
    /// Implements the animator-state listener so that the overtime banner's hide animation can
    /// start the resume flow.
    /// </summary>
    public class GameplayScreen : BaseAppScreen, IAnimatorStateEnterListener {
        #region DATA
        private const string TAG = "GameplayScreen";
        /// <summary>
        /// Seconds passed with each broadcast score command during an edit. It also sizes the wait
        /// after each batch as changes × 0.4 + 2, so three changes wait 3.2 s.
        /// </summary>
        private const float EDIT_GOAL_COMMAND_INTERVAL = 0.4f;

        /// <summary>
        /// Each layout has its own bit value. Only these two appear in mAvailableLayouts.
        /// </summary>
        public enum EControlsLayout {
            Joystick     = 1 << 1, // 02
            Buttons      = 1 << 2, // 04
        }

        /// <summary>
        /// One inspector entry per layout. OnValidate fills m_Name from m_Layout for labelling.
        /// Entries are structs, so lookups and parameters work on copies.
        /// </summary>
        [System.Serializable]
        private struct SControlsLayout {
            [HideInInspector]
            public string m_Name;
            public EControlsLayout m_Layout;

            public RectTransform m_Panel;
            public Button m_BtnBoost;
            public BoostCooldownButton m_BoostCooldown;

            public InputControllerLayoutMode m_ControllerLayoutMode;
            public BaseInputControl[] m_Controls;
            public SCarControlsConfigs[] m_CarControlsConfigurations;

            /// <summary>
            /// Returns the controls asset of the entry whose car model matches.
            /// GetUpdatedControlConfigurations treats a null result as having no controls.
            /// </summary>
            public SOCarControls GetCarControls(ECarModel aCarModel) {
                return m_CarControlsConfigurations.Find(aConfigs => aConfigs.m_CarModel == aCarModel).m_ControlsConfigurations;
            }
        }

        /// <summary>
        /// Pairs a car model with its controls asset. m_Name is filled from the model by
        /// OnValidate.
        /// </summary>
        [System.Serializable]
        private struct SCarControlsConfigs {
            [HideInInspector]
            public string m_Name;
            public ECarModel m_CarModel;
            public SOCarControls m_ControlsConfigurations;
        }

        [Header("General")]
        [SerializeField]
        private MatchScoreBoard m_MatchScoreBoard;
        [SerializeField]
        private Button m_BtnEditScore;

        [Header("Control Layouts")]
        [SerializeField]
        private EControlsLayout m_DefaultLayout;
        [SerializeField]
        private SControlsLayout[] m_ControlsLayouts;
        
        [Header("Controls")]
        [SerializeField]
        private InputController m_InputController;
        [SerializeField]
        private SpeedScaleSelector m_SpeedScaler;
        [SerializeField]
        private SOGameplayConfiguration m_GameplayConfiguration;
        [SerializeField]
        private CountdownBehavior m_StartCountdown;
        [SerializeField]
        private RectTransform m_OvertimePanel;

        /// <summary>
        /// The layouts a saved preference may resolve to. GetLayoutFromAvailable falls back to
        /// index 0, Joystick.
        /// </summary>
        private readonly EControlsLayout[] mAvailableLayouts = new EControlsLayout[] {
            EControlsLayout.Joystick,
            EControlsLayout.Buttons
        };

        private int mLayoutCycleIndex;
        /// <summary>
        /// Nullable so that "nothing activated yet" can be told apart. SetLayout and OnBeforeHide
        /// deactivate it only when it has a value.
        /// </summary>
        private EControlsLayout? mCurrentLayout;
        /// <summary>
        /// Copy of the active layout entry. OnDeviceConnected and SetSpeedScale use it to recompute
        /// control configurations without a lookup.
        /// </summary>
        private SControlsLayout mCurrentControlsLayout;
        private EControlSpeed mCurrentControlSpeed;
        /// <summary>
        /// Overall power scale of the current car controls scheme. GetUpdatedControlConfigurations
        /// sets it as a side effect, and it is then handed to the input controller.
        /// </summary>
        private float mCurrentControlSpeedScale;

        private Match mMatch;
        /// <summary>
        /// Boost button of the most recently activated layout that has one. StartGameplay and
        /// DisableGameplay toggle it together with input.
        /// </summary>
        private BoostCooldownButton mBoostCooldownButton;
        /// <summary>
        /// Pending one-frame-delayed activation, kept so that a later SetLayout can stop it.
        /// </summary>
        private IEnumerator mActivateLayoutCoroutine;
        private IEnumerator mWaitForHostCoroutine;
        /// <summary>
        /// Last score recorded per goal. OnGoalScored treats a report above this value as a new
        /// goal. Both goals start at 0.
        /// </summary>
        private Dictionary<EGoal, int> mScoreByGoal = new Dictionary<EGoal, int> {
            { EGoal.GoalA, 0 },
            { EGoal.GoalB, 0 }
        };
        /// <summary>
        /// Time.time of the last goal that ran the goal flow. Increases within 5 s after it are
        /// skipped.
        /// </summary>
        private float mLastGoalTime;
        /// <summary>
        /// True while an edit batch is applied. OnGoalScored then only records scores and skips
        /// cinematics and end checks.
        /// </summary>
        private bool mEditingScores;
        /// <summary>
        /// True while a goal cinematic plays, so that PauseGameplayInternal does not stack the
        /// paused popup on the video. It is cleared in the video-ended callback.
        /// </summary>
        private bool mPlayingEventCinematic;
        #endregion

        #region MONOINHERITANCE
        /// <summary>
        /// Reports any of the four required inspector references that is unassigned.
        /// </summary>
        private void Awake() {
            UnityUtils.ValidateMissingLink(m_MatchScoreBoard);
            UnityUtils.ValidateMissingLink(m_InputController);
            UnityUtils.ValidateMissingLink(m_SpeedScaler);
            UnityUtils.ValidateMissingLink(m_StartCountdown);
        }

        private void Start() {
            // Hides every layout panel and clears boost listeners first, so that only the layout
            // chosen below ends up visible.
            ResetLayouts();

            mMatch = GameManager.Instance.Match;
            // The match is refreshed from game info before it starts, so its state, scores and
            // timers are current when read below and in OnAfterShow.
            mMatch.UpdateFromGameInfo();
            mMatch.Start();

            UserSave lUserSave = SaveManager.Instance.GetUserSave();
            // The speed must be set before SetLayout, because layout activation reads
            // mCurrentControlSpeed to pick the car control scheme. Analytics duration tracking
            // starts for this speed.
            mCurrentControlSpeed = lUserSave.ControlSpeed;
            AnalyticsUtility.TrackDuration(mCurrentControlSpeed);
            // An unknown saved layout falls back to Joystick. In play mode the activation lands
            // one frame later.
            SetLayout(GetLayoutFromAvailable(lUserSave.ControlsLayout));
            m_InputController.SetMinimumMovementValue(m_GameplayConfiguration.MinimumMovementValue);

            // Input stays off until OnAfterShow starts either the countdown or gameplay.
            DisableGameplay();

            // Open play has no scoreboard. Otherwise the timer is set up, and a match rejoined in
            // overtime gets the overtime display.
            if (mMatch.Lobby.Configuration.IsOpenPlay()) {
                m_MatchScoreBoard.gameObject.SetActive(false);
            } else {
                m_MatchScoreBoard.SetPlayerTeam(GameManager.Instance.LocalPlayer.Team);

                SetupMatchTimer(mMatch.Lobby.Configuration);
                if (mMatch.InOvertime) {
                    SetupForOvertimeMode();
                }
            }
        }

        private void Update() {
            // When the match asks for synchronisation, its remaining time overrides the
            // scoreboard. Otherwise the scoreboard runs on its own and LateUpdate copies its time
            // back.
            if (mMatch.ShouldSynchronizeGameTimers()) {
                m_MatchScoreBoard.SetTime(mMatch.GameTimers.RemainingTime);
            }
            // While the countdown runs, it follows the match countdown, except in training, where
            // it runs from its own start value.
            if (m_StartCountdown.IsStarted && !mMatch.Lobby.Configuration.IsTraining()) {
                m_StartCountdown.SetCountdownTime(mMatch.GameTimers.CountdownTime);
            }
            // Disabling the component also stops further Update and LateUpdate calls.
            if (GameManager.Instance.LeavingLobby) {
                DisableAllGameplayScreen();
            }
        }

        private void LateUpdate() {
            // Runs after Update every frame. The match countdown mirrors the widget while the
            // countdown runs; otherwise the match remaining time mirrors the scoreboard. The null
            // checks cover frames before Start has set mMatch.
            if (mMatch != null && mMatch.GameTimers != null) {
                if (m_StartCountdown.IsStarted) {
                    mMatch.GameTimers.CountdownTime = m_StartCountdown.RemainingTime;
                } else {
                    mMatch.GameTimers.RemainingTime = m_MatchScoreBoard.RemainingTime;
                }
            }
        }

        /// <summary>
        /// Editor hook that labels inspector entries with their enum names.
        /// </summary>
        private void OnValidate() {
            if (m_ControlsLayouts != null) {
                for (int i = 0; i < m_ControlsLayouts.Length; i++) {
                    SControlsLayout layout = m_ControlsLayouts[i];
                    layout.m_Name = layout.m_Layout.ToString();

                    if (layout.m_CarControlsConfigurations != null) {
                        for (int j = 0; j < layout.m_CarControlsConfigurations.Length; j++) {
                            // The inner array is a reference, so these name edits land directly in
                            // the stored configurations.
                            layout.m_CarControlsConfigurations[j].m_Name = layout.m_CarControlsConfigurations[j].m_CarModel.ToString();
                        }
                    }

                    // The layout is a struct, so the edited copy has to be written back, or its
                    // new name is lost.
                    m_ControlsLayouts[i] = layout;
                }
            }

            // In the editor, previews the default layout by showing its panel synchronously. The
            // play-mode parts of ActivateLayout are skipped.
            if (!Application.isPlaying) {
                SetLayout(m_DefaultLayout);
            }
        }

        private void OnApplicationPause(bool aIsPaused) {
            // Only a return to the foreground is handled. The match and scoreboard scores are
            // refreshed first.
            if (!aIsPaused) {
                mMatch.UpdateFromGameInfo();
                m_MatchScoreBoard.SetScore(mMatch.BlueScore, mMatch.OrangeScore);

                // Outside open play, the lobby master gets an immediate resume prompt, and its OK
                // unlocks and unpauses the game.
                if (mMatch.Lobby.MasterPlayer.IsLocal()) {
                    if (!mMatch.Lobby.Configuration.IsOpenPlay()) {
                        PopupHelper.CloseAllGenericPopups();
                        StartCoroutine(PromptForResumeAfter(0f, true));
                    }
                } else {
                    // Other players copy the current game state: a paused state pauses locally,
                    // and a running state restarts the match, closes any cinematic, unlocks the
                    // pause and unpauses.
                    if (GameManager.Instance.GetCurrentGameState() == EMatchState.Paused) {
                        mMatch.Pause();
                        Game.Instance.SetPause(true, false);
                    } else if (GameManager.Instance.GetCurrentGameState() == EMatchState.Running) {
                        mMatch.Start();
                        ScreenManager.Instance.Hide(EScreen.Popup_VideoCinematic);
                        Game.Instance.IsPauseLocked = false;
                        Game.Instance.SetPause(false, false);
                    }
                }
            }
        }
        #endregion

        #region MONOSCREEN
        protected override void OnAfterShow() {
            // Listeners added here are removed in OnBeforeHide, so events reach this screen only
            // while it is shown.
            m_SpeedScaler.onValueChanged.AddListener(OnSpeedScalerChanged);
            m_BtnEditScore.onClick.AddListener(OnBtnClickEditScore);

            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);
            EventManager.Instance.AddListener<Match, bool>(EGlobalEvent.OnGameEnding, OnGameEnding);
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
            EventManager.Instance.AddListener(EGlobalEvent.OnGameOvertimeStarted, OnGameOvertimeStarted);
            EventManager.Instance.AddListener<EGoal, int, bool>(EGlobalEvent.OnGoalScored, OnGoalScored);
            EventManager.Instance.AddListener(EGlobalEvent.OnGameTimeUp, OnGameTimeUp);
            EventManager.Instance.AddListener<bool, bool>(EGlobalEvent.OnGamePaused, OnGamePaused);
            EventManager.Instance.AddListener<bool>(EGlobalEvent.OnGoalConnectionStateChanged, OnGoalConnectionStateChanged);
            EventManager.Instance.AddListener<EControlsLayout>(EGlobalEvent.OnControlLayoutChanged, OnControlLayoutChanged);
            EventManager.Instance.AddListener<EControlSpeed>(EGlobalEvent.OnGameCarSpeedConfigurationReceived, OnCarSpeedConfigChanged);

            // A goal that was already disconnected before the screen appeared raises no change
            // event, so its popup is raised now.
            if (!Cheats.SkipGoalConnectionCheck && GameManager.Instance.LobbyWarnings.AnyOfFlag(ELobbyWarning.GoalADisconnected, ELobbyWarning.GoalBDisconnected)) {
                OnGoalConnectionStateChanged(false);
            }

            m_StartCountdown.CountdownEnded.AddListener(OnStartCountdownEnded);
            if (!mMatch.Lobby.Configuration.IsOpenPlay()) {
                // A countdown runs when time is left on it and the match is not paused, or always
                // in training. Otherwise input is enabled. If the match is paused, for example
                // when rejoining a paused game, the timer and input are paused again at once, and
                // non-masters get the waiting popup.
                if ((mMatch.GameTimers.CountdownTime > 0f && mMatch.GetState() != EMatchState.Paused) || mMatch.Lobby.Configuration.IsTraining()) {
                    StartCountdown();
                } else {
                    StartGameplay();
                    if (mMatch.GetState() == EMatchState.Paused && !mMatch.Lobby.Configuration.IsOpenPlay()) {
                        m_MatchScoreBoard.PauseTimer();
                        PauseGameplayInternal(false);
                    }
                }
            } else {
                StartGameplay();
            }

            if (mMatch.Lobby.Configuration.IsMultiplayer()) {
                // In multiplayer, only the lobby master sees the edit-score button. In other modes
                // the button keeps its prefab state.
                m_BtnEditScore.gameObject.SetActive(mMatch.Lobby.MasterPlayer.IsLocal());
            }

            // Set only after listeners, timers and input are in place.
            mMatch.IsGameplayReady = true;

            AnalyticsUtility.TrackGameStarted(GameManager.Instance.LocalPlayer, mMatch);

            base.OnAfterShow();
        }

        protected override void OnBeforeHide() {
            // RemoveAllListeners clears every listener on these UI events, not only those added in
            // OnAfterShow.
            m_SpeedScaler.onValueChanged.RemoveAllListeners();
            m_BtnEditScore.onClick.RemoveAllListeners();

            if (mCurrentLayout != null) {
                // Hides the panel and drops the boost listeners of the active layout, so that the
                // boost cannot act after the screen is hidden.
                DeactivateLayout(mCurrentLayout.Value);
            }

            EventManager.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);
            EventManager.Instance.RemoveListener<Match, bool>(EGlobalEvent.OnGameEnding, OnGameEnding);
            EventManager.Instance.RemoveListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
            EventManager.Instance.RemoveListener(EGlobalEvent.OnGameOvertimeStarted, OnGameOvertimeStarted);
            EventManager.Instance.RemoveListener<EGoal, int, bool>(EGlobalEvent.OnGoalScored, OnGoalScored);
            EventManager.Instance.RemoveListener(EGlobalEvent.OnGameTimeUp, OnGameTimeUp);
            EventManager.Instance.RemoveListener<bool, bool>(EGlobalEvent.OnGamePaused, OnGamePaused);
            EventManager.Instance.RemoveListener<bool>(EGlobalEvent.OnGoalConnectionStateChanged, OnGoalConnectionStateChanged);
            EventManager.Instance.RemoveListener<EControlsLayout>(EGlobalEvent.OnControlLayoutChanged, OnControlLayoutChanged);
            EventManager.Instance.RemoveListener<EControlSpeed>(EGlobalEvent.OnGameCarSpeedConfigurationReceived, OnCarSpeedConfigChanged);
            
            m_StartCountdown.CountdownEnded.RemoveAllListeners();

            // Cancels pending layout activation, score edits, delayed ends and resume prompts
            // started on this component. WaitForEndOfCelebrationMove runs on the game manager and
            // is not affected.
            StopAllCoroutines();

            #region Close Generic Popups
            PopupHelper.CloseGenericPopup(EScreen.Popup_EditScore);
            PopupHelper.CloseGenericPopup(EScreen.Popup_VideoCinematic);
            PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_GoalDisconnected);
            PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GoalNeedAdjust);
            PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GoalDisconnected);
            PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_GameResume);
            PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GamePaused);
            #endregion

            base.OnBeforeHide();
        }

        /// <summary>
        /// The back key is kept: a running match is left only through Settings.
        /// </summary>
        protected override bool OnApplicationBack() {
            return true;
        }
        #endregion

        #region INTERNAL
        /// <summary>
        /// Deactivates every configured layout. It does not change mCurrentLayout.
        /// </summary>
        private void ResetLayouts() {
            for (int i = 0; i < m_ControlsLayouts.Length; i++) {
                DeactivateLayout(m_ControlsLayouts[i]);
            }
        }

        /// <summary>
        /// The old layout is deactivated at once; the new one is activated one frame later in play
        /// mode. A second call within that frame stops the first pending activation, so only the
        /// latest layout is applied. mCurrentLayout keeps the old value until activation.
        /// </summary>
        private void SetLayout(EControlsLayout aControlsLayout) {
            if (mCurrentLayout != null) {
                DeactivateLayout(mCurrentLayout.Value);
            }

            if (Application.isPlaying) {
                if (mActivateLayoutCoroutine != null) {
                    StopCoroutine(mActivateLayoutCoroutine);
                }

                mActivateLayoutCoroutine = ActivateLayoutAsync(aControlsLayout);
                StartCoroutine(mActivateLayoutCoroutine);
            } else {
                ActivateLayout(aControlsLayout);
            }
        }

        /// <summary>
        /// Returns the layout unchanged if it is listed in mAvailableLayouts, otherwise the first
        /// entry. For example, a saved value of 0 resolves to Joystick.
        /// </summary>
        private EControlsLayout GetLayoutFromAvailable(EControlsLayout aControlsLayout) {
            int lIndex = System.Array.IndexOf(mAvailableLayouts, aControlsLayout);
            if (lIndex == -1) {
                aControlsLayout = mAvailableLayouts[0];
            }

            return aControlsLayout;
        }

        /// <summary>
        /// Activation is deferred by one frame. The handle is then cleared, so SetLayout finds
        /// nothing pending.
        /// </summary>
        private IEnumerator ActivateLayoutAsync(EControlsLayout aControlsLayout) {
            yield return null;

            ActivateLayout(aControlsLayout);

            mActivateLayoutCoroutine = null;
        }

        private void ActivateLayout(EControlsLayout aLayout) {
            var lLayout = m_ControlsLayouts.Find(aControlsLayout => aControlsLayout.m_Layout == aLayout);
            ActivateLayout(lLayout);
        }

        /// <summary>
        /// Shows the panel. In play mode it also computes the control configurations for the
        /// connected car at the current speed, syncs the speed selector, sets up the input
        /// controller's layout mode, and wires the boost button. The entry is recorded as current,
        /// in both editor and play mode.
        /// </summary>
        private void ActivateLayout(SControlsLayout aLayout) {
            if (aLayout.m_Panel != null) {
                aLayout.m_Panel.gameObject.SetActive(true);
            }

            if (Application.isPlaying) {
                // The panel is shown before the car controls are looked up. Without a connected
                // device, or an entry for its model, the controls are empty.
                SInputControlConfiguration[] lControlConfig = GetUpdatedControlConfigurations(ref aLayout);

                m_SpeedScaler.Value = mCurrentControlSpeed;

                m_InputController.SetControllerLayoutMode(aLayout.m_ControllerLayoutMode, aLayout.m_Controls, lControlConfig);
                if (aLayout.m_BoostCooldown != null) {
                    // The returned button is the same component, with its cooldown fields
                    // overwritten from the gameplay configuration.
                    mBoostCooldownButton = AssignCooldownConfig(aLayout.m_BoostCooldown, m_GameplayConfiguration.BoostCooldown);

                    mBoostCooldownButton.onActivated.AddListener(OnBtnBoostActivated);
                    mBoostCooldownButton.onDeactivated.AddListener(OnBtnBoostDeactivated);

                    // Boost starts enabled only if the match is running. StartGameplay and
                    // DisableGameplay toggle it later.
                    mBoostCooldownButton.enabled = (mMatch.GetState() == EMatchState.Running);
                }
                if (m_InputController != null) {
                    // Must follow GetUpdatedControlConfigurations, which has just refreshed
                    // mCurrentControlSpeedScale.
                    m_InputController.SetControlSpeed(mCurrentControlSpeedScale, lControlConfig);
                }
            }

            mCurrentControlsLayout = aLayout;
            mCurrentLayout = aLayout.m_Layout;
        }

        private void DeactivateLayout(EControlsLayout aLayout) {
            var lLayout = m_ControlsLayouts.Find(aControlsLayout => aControlsLayout.m_Layout == aLayout);
            DeactivateLayout(lLayout);
        }

        /// <summary>
        /// Hides the panel. In play mode it removes all boost listeners, so that a later activation
        /// does not register them twice and a hidden layout's button cannot start a boost.
        /// </summary>
        private void DeactivateLayout(SControlsLayout aLayout) {
            if (aLayout.m_Panel != null) {
                aLayout.m_Panel.gameObject.SetActive(false);
            }

            if (Application.isPlaying) {
                if (aLayout.m_BoostCooldown != null) {
                    aLayout.m_BoostCooldown.onActivated.RemoveAllListeners();
                    aLayout.m_BoostCooldown.onDeactivated.RemoveAllListeners();
                }
            }
        }

        /// <summary>
        /// Looks up the layout's controls asset for the connected car's model and takes the scheme
        /// for mCurrentControlSpeed. It stores the scheme's overall power scale in
        /// mCurrentControlSpeedScale and returns its per-control configurations. The layout is only
        /// read here.
        /// </summary>
        private SInputControlConfiguration[] GetUpdatedControlConfigurations(ref SControlsLayout aLayout) {
            SOCarControls lControls = aLayout.GetCarControls(MonoSingleton<DeviceManager>.Instance.ConnectedDevice.GetCarModel());

            if (lControls == null) {
                // With no asset, an empty array is returned and the previous power scale stays in
                // place.
                return new SInputControlConfiguration[0];
            } else {
                SOCarControls.SControlInputScheme lControlScheme = lControls.GetControlScheme(mCurrentControlSpeed);
                SInputControlConfiguration[] lControlConfigs = lControlScheme.m_ControlConfigurations;
                mCurrentControlSpeedScale = lControlScheme.m_OverallPowerScale;

                return lControlConfigs;
            }
        }

        /// <summary>
        /// Writes the initial cooldown, cooldown and time-to-empty into the button and returns the
        /// same button.
        /// </summary>
        private BoostCooldownButton AssignCooldownConfig(BoostCooldownButton aButton, SOGameplayConfiguration.SCooldownConfig aCooldownConfig) {
            aButton.m_InitialCooldown = aCooldownConfig.m_InitialCooldownTime;
            aButton.m_Cooldown = aCooldownConfig.m_CooldownTime;
            aButton.m_TimeToEmpty = aCooldownConfig.m_TimeToEmpty;
            return aButton;
        }

        /// <summary>
        /// Picks the scoreboard timer. Training counts down from the training time. A timed
        /// multiplayer game counts down from the game time, for example SetupTimer(300, Countdown).
        /// Overtime and best-of games use the Timer type with float.MaxValue. Any other mode gets 0
        /// with Countdown.
        /// </summary>
        private void SetupMatchTimer(SGameConfiguration aConfiguration) {
            float lTimerValue = 0f;
            MatchScoreBoard.TimerType lTimerType = MatchScoreBoard.TimerType.Countdown;
            switch (aConfiguration.mMode) {
                case EGameMode.Training:
                    lTimerValue = aConfiguration.mTrainingConfiguration.mTrainingTime;
                    lTimerType = MatchScoreBoard.TimerType.Countdown;
                    break;
                case EGameMode.Multiplayer:
                    switch (aConfiguration.mMultiplayerConfiguration.mMatchMode) {
                        case EMatchMode.TimedGame:
                            if (mMatch.InOvertime) {
                                lTimerValue = float.MaxValue;
                                lTimerType = MatchScoreBoard.TimerType.Timer;
                            } else {
                                lTimerValue = aConfiguration.mMultiplayerConfiguration.mTimedGameTime;
                                lTimerType = MatchScoreBoard.TimerType.Countdown;
                            }
                            break;

                        case EMatchMode.BestOf:
                            lTimerValue = float.MaxValue;
                            lTimerType = MatchScoreBoard.TimerType.Timer;
                            break;
                    }
                    break;
            }

            m_MatchScoreBoard.SetupTimer(lTimerValue, lTimerType);
        }

        /// <summary>
        /// Enables input and boost and starts the scoreboard timer. It runs when the countdown
        /// ends, on a direct resume, and on show when no countdown is due.
        /// </summary>
        private void StartGameplay() {
            m_InputController.SetControlsEnabled(true);
            if (mBoostCooldownButton != null) {
                mBoostCooldownButton.enabled = true;
            }
            m_MatchScoreBoard.StartTimer();
        }

        /// <summary>
        /// Turns off input and boost only. Timers are stopped separately in PauseGameplayInternal.
        /// </summary>
        private void DisableGameplay() {
            m_InputController.SetControlsEnabled(false);
            if (mBoostCooldownButton != null) {
                mBoostCooldownButton.enabled = false;
            }
        }

        /// <summary>
        /// Disabling the component stops Update and LateUpdate but not coroutines that are already
        /// running, such as DelayGameEnd. Screen interaction is switched off and locked.
        /// </summary>
        private void DisableAllGameplayScreen() {
            enabled = false;
            ((IBaseScreen)this).SetInteractable(false);
            ((IBaseScreen)this).SetInteractableLocked(true);
        }

        /// <summary>
        /// Closes generic popups and the edit-score popup.
        /// </summary>
        private void CloseAllGameplayScreens() {
            PopupHelper.CloseAllGenericPopups();
            ScreenManager.Instance.Hide(EScreen.Popup_EditScore);
        }

        private void PlayEventCinematic(EGameCinematic aGameEvent) {
            mPlayingEventCinematic = true;
            // Pauses locally and locks the pause for the length of the video. The lock is lifted
            // later by the resume prompt, by OnApplicationPause on a non-master, or by
            // OnGameEnded.
            Game.Instance.SetPause(true, false);
            Game.Instance.IsPauseLocked = true;
            VideoClipPopup.SPopupConfig lConfig = new VideoClipPopup.SPopupConfig {
                Cinematic = aGameEvent,
                VideoEndedCallback = () => {
                    // A non-master whose waiting popup was held back during the video gets it now,
                    // if the game is still paused and is not about to end.
                    mPlayingEventCinematic = false;
                    if (!mMatch.Lobby.MasterPlayer.IsLocal() && GameManager.Instance.GetCurrentGameState() == EMatchState.Paused && !MetEndGameConditions()) {
                        PromptGamePausedPopup();
                    }
                }
            };

            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Popup_VideoCinematic, lConfig);
        }

        /// <summary>
        /// On a networked resume, a non-master first closes its waiting popup.
        /// </summary>
        private void ResumeGameplayInternal(bool aLocalOnly) {
            if (!mMatch.Lobby.MasterPlayer.IsLocal() && !aLocalOnly) {
                PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GamePaused);
            }

            // Outside open play, a countdown precedes input, except for a local-only resume on a
            // non-master, which restores input directly. Open play always resumes directly.
            if (!mMatch.Lobby.Configuration.IsOpenPlay()) {
                if (!aLocalOnly || mMatch.Lobby.MasterPlayer.IsLocal()) {
                    StartCountdown();
                } else {
                    StartGameplay();
                }
            } else {
                StartGameplay();
            }
        }

        /// <summary>
        /// On a networked pause, non-masters get the waiting popup unless a cinematic is playing;
        /// in that case the video-ended callback shows it. Every path then stops the timer, hides
        /// the countdown and disables input.
        /// </summary>
        private void PauseGameplayInternal(bool aLocalOnly) {
            if (!mMatch.Lobby.MasterPlayer.IsLocal() && !aLocalOnly) {
                if (!mPlayingEventCinematic) {
                    PromptGamePausedPopup();
                }
            }
            m_MatchScoreBoard.StopTimer();
            m_StartCountdown.HideCountdown();
            DisableGameplay();
        }

        private void PromptGamePausedPopup() {
            PopupHelper.PromptGenericWaitingPopup(
                EScreen.Popup_Generic_Waiting_GamePaused,
                "UI/POPUP/GamePaused/Title",
                "UI/POPUP/GamePaused/Desc"
            );
        }

        /// <summary>
        /// Training uses the configured start countdown. Multiplayer uses the match's remaining
        /// countdown, but never less than 2 s: 0.5 s left becomes 2 s, while 5 s stays 5 s. Any
        /// other mode starts from 0.
        /// </summary>
        private void StartCountdown() {
            float lCountdownTime = 0f;
            switch (mMatch.Lobby.Configuration.mMode) {
                case EGameMode.Training:
                    lCountdownTime = m_GameplayConfiguration.TrainingGameConfig.m_DefaultStartCountdown;
                    break;
                case EGameMode.Multiplayer:
                    lCountdownTime = Mathf.Max(mMatch.GameTimers.CountdownTime, 2f);
                    break;
            }
            // Update follows the match's countdown time, so it starts from the time this one runs.
            mMatch.GameTimers.CountdownTime = lCountdownTime;
            DeviceMonitor.LogToFile("Action", "Starting Countdown to {0}sec", DebugLogger.ELogLevel.Info, lCountdownTime);
            m_StartCountdown.StartCountdown(lCountdownTime);
        }
        #endregion
        
        #region EVENT_CALLBACKS
        /// <summary>
        /// A newly connected car may be a different model, so the configurations and power scale
        /// are recomputed for the current layout. The layout mode itself is not set again.
        /// </summary>
        private void OnDeviceConnected(DeviceInfo aDevice) {
            SInputControlConfiguration[] lControlConfigs = GetUpdatedControlConfigurations(ref mCurrentControlsLayout);
            if (m_InputController != null) {
                m_InputController.SetControlSpeed(mCurrentControlSpeedScale, lControlConfigs);
            }
        }

        /// <summary>
        /// The end of the start countdown hands control back to the player.
        /// </summary>
        private void OnStartCountdownEnded() {
            StartGameplay();
        }

        /// <summary>
        /// Input and popups are shut before the delayed end so no actions are taken during the
        /// celebration. The end is raised from the game manager, so a match left from this screen,
        /// which hides it, still ends.
        /// </summary>
        private void OnGameEnding(Match aMatch, bool aFinished) {
            DisableAllGameplayScreen();
            CloseAllGameplayScreens();
            if (aFinished) {
                MonoSingleton<SoundManager>.Instance.Play(Sound.RL_GoalHorn_ForCalvirel);
            }
            GameManager.Instance.StartCoroutine(WaitForEndOfCelebrationMove(aMatch, aFinished));
        }

        /// <summary>
        /// Clears the pause lock left by cinematics, score edits or resume flows before the result
        /// is tracked.
        /// </summary>
        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult) {
            CloseAllGameplayScreens();
            Game.Instance.IsPauseLocked = false;
            Game.Instance.SetPause(false, false);

            AnalyticsUtility.TrackGamePlayed(GameManager.Instance.LocalPlayer, aMatch, aResult);
        }

        private IEnumerator WaitForEndOfCelebrationMove(Match aMatch, bool aFinished) {
            // Waits for the celebration car move to stop, then a further 3 s, then dispatches
            // OnGameEnded with the match's result.
            yield return new WaitWhile(() => GameManager.Instance.CarMoveRunner.IsRunningCarMove);
            yield return new WaitForSeconds(3f);
            EventManager.Instance.Dispatch(EGlobalEvent.OnGameEnded, aFinished, aMatch, aMatch.ToGameResult());
        }

        /// <summary>
        /// Shows the overtime banner with input paused locally. The scoreboard switches to an
        /// infinite Timer, held paused until play resumes after the banner hides.
        /// </summary>
        private void OnGameOvertimeStarted() {
            DisplayOvertimeStarted();

            m_MatchScoreBoard.SetupTimer(float.PositiveInfinity, MatchScoreBoard.TimerType.Timer);
            m_MatchScoreBoard.PauseTimer();

            SetupForOvertimeMode();
        }

        /// <summary>
        /// Only non-master scoreboards are put into overtime mode here.
        /// </summary>
        private void SetupForOvertimeMode() {
            if (!mMatch.Lobby.MasterPlayer.IsLocal()) {
                m_MatchScoreBoard.SetOvertimeMode(true);
            }
        }

        /// <summary>
        /// A local-only pause, so no waiting popup appears while the banner shows.
        /// </summary>
        private void DisplayOvertimeStarted() {
            PauseGameplayInternal(true);
            m_OvertimePanel.gameObject.SetActive(true);

            MonoSingleton<SoundManager>.Instance.Play(Sound.RL_Warning_Overtime);
        }

        /// <summary>
        /// Ends the match when time runs out. The exception is a multiplayer game with equal
        /// scores: a 2–2 tie does nothing here, while a training match ends whatever the score.
        /// </summary>
        private void OnGameTimeUp() {
            if (!mMatch.Lobby.Configuration.IsMultiplayer() || mMatch.BlueScore != mMatch.OrangeScore) {
                DisableAllGameplayScreen();
                mMatch.End(true);
            }
        }

        private void OnGoalScored(EGoal aGoal, int aScore, bool aPlayerTeamScored) {
            // Goal reports are ignored while leaving the lobby.
            if (GameManager.Instance.LeavingLobby) {
                return;
            }

            // During an edit batch, scores are only recorded, so the edited values are not treated
            // as new goals afterwards.
            if (mEditingScores) {
                mScoreByGoal[aGoal] = aScore;
                return;
            }

            // A goal counts only when the reported score rises above the recorded one. Equal or
            // lower reports fall through to the zero check below.
            if (aScore > mScoreByGoal[aGoal]) {
                // Unpaused, a goal runs the cinematic, celebration and end-or-resume flow. While
                // paused, only the end check runs, with a 1 s delay.
                if (!Game.Instance.IsPaused) {
                    DeviceMonitor.LogToFile("Action", "Goal Scored in {0}", DebugLogger.ELogLevel.Info, aGoal);
                    // The early return skips updating mScoreByGoal. With a goal handled at t=100
                    // (score 1), a report of 2 at t=103 returns early. A report of 2 at t=106 is
                    // still above 1, so it is handled then.
                    if (Time.time < (mLastGoalTime + 5f)) {
                        return;
                    }

                    mLastGoalTime = Time.time;

                    // Goal A plays the orange-scored cinematic and goal B the blue-scored one. The
                    // cinematic also pauses and locks the game.
                    switch (aGoal) {
                        case EGoal.GoalA:
                            PlayEventCinematic(EGameCinematic.OrangeTeamScored);
                            break;
                        case EGoal.GoalB:
                            PlayEventCinematic(EGameCinematic.BlueTeamScored);
                            break;
                    }

                    // The celebration move runs only when the local player's team scores into this
                    // goal.
                    if (GameManager.Instance.LocalPlayer.GetTeamScoringGoal() == aGoal) {
                        DeviceMonitor.LogToFile("Action", "Running Car Celebration Move", DebugLogger.ELogLevel.Info);
                        GameManager.Instance.CarMoveRunner.StartMove(MonoSingleton<ProfileManager>.Instance.GetPlayerCelebrationMove());
                    }

                    if (mMatch.GetState() != EMatchState.Ended) {
                        // Non-masters go further only when the match is over. Otherwise they wait
                        // for the host's resume.
                        if (MetEndGameConditions() || mMatch.Lobby.MasterPlayer.IsLocal()) {
                            float lDelay = 0f;
                            switch (mMatch.Lobby.Configuration.mMode) {
                                case EGameMode.Training:
                                    lDelay = m_GameplayConfiguration.TrainingGameConfig.m_TimeToWaitOnGoalScore;
                                    break;
                                case EGameMode.Multiplayer:
                                    lDelay = m_GameplayConfiguration.MultiplayerGameConfig.m_TimeToWaitOnGoalScore;
                                    break;
                            }

                            // Ends after the mode's wait time when end conditions are met.
                            // Otherwise the master gets a resume prompt after that wait.
                            if (MetEndGameConditions()) {
                                DisableAllGameplayScreen();
                                StartCoroutine(DelayGameEnd(lDelay));
                            } else {
                                StartCoroutine(PromptForResumeAfter(lDelay));
                            }
                        }
                    }
                } else if (MetEndGameConditions()) {
                    DisableAllGameplayScreen();
                    StartCoroutine(DelayGameEnd(1f));
                }
                mScoreByGoal[aGoal] = aScore;
            } else if (aScore == 0 && mMatch.Lobby.MasterPlayer.IsLocal()) {
                Game.Instance.SetPause(true, false);
                Game.Instance.IsPauseLocked = true;
                PopupHelper.PromptGenericWaitingPopup(
                    EScreen.Popup_Generic_Waiting_GoalNeedAdjust,
                    "UI/POPUP/GoalNeedAdjust/Title",
                    "UI/POPUP/GoalNeedAdjust/Desc",
                    false
                );
                StartCoroutine(EditScoreCoroutine(mScoreByGoal[EGoal.GoalB], mScoreByGoal[EGoal.GoalA]));
            }
        }

        /// <summary>
        /// True when a team has reached the goals needed to win, when the match is in overtime (so
        /// any goal ends it), or when either score reaches the multiplayer maximum. With a maximum
        /// of 10, a 10–3 score ends the match. The multiplayer maximum is checked in training too.
        /// </summary>
        private bool MetEndGameConditions() {
            return (
                mMatch.AnyTeamHasReachedGoalsToWin() ||
                mMatch.InOvertime ||
                mMatch.BlueScore >= m_GameplayConfiguration.MultiplayerGameConfig.m_MaximumGoalScore ||
                mMatch.OrangeScore >= m_GameplayConfiguration.MultiplayerGameConfig.m_MaximumGoalScore);
        }

        /// <summary>
        /// Always ends the match as finished, after the given delay.
        /// </summary>
        private IEnumerator DelayGameEnd(float aDelay) {
            yield return new WaitForSeconds(aDelay);
            mMatch.End(true);
        }

        /// <summary>
        /// After the delay, closes the goal-adjust popup. With a prompt, an OK-only popup appears,
        /// and only its callback unlocks and unpauses the game. Without one, the game stays paused
        /// and locked, which is how non-masters wait after the overtime banner.
        /// </summary>
        private IEnumerator PromptForResumeAfter(float aSeconds, bool aDisplayPrompt = true) {
            yield return new WaitForSeconds(aSeconds);
            PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GoalNeedAdjust);

            if (aDisplayPrompt) {
                DeviceMonitor.LogToFile("Action", "Prompt Resume popup to Host", DebugLogger.ELogLevel.Info);
                PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GameResume, EPopupButtons.OkOnly,
                    "UI/POPUP/GameResume/Title",
                    "UI/POPUP/GameResume/Desc",
                    result => {
                        DeviceMonitor.LogToFile("Action", "Host has Resumed Game", DebugLogger.ELogLevel.Info);
                        Game.Instance.IsPauseLocked = false;
                        Game.Instance.SetPause(false, false);
                    }
                );
            } else {
                Game.Instance.SetPause(true, false);
                Game.Instance.IsPauseLocked = true;
            }
        }

        private void OnGamePaused(bool aIsPaused, bool aLocalOnly) {
            // Pause changes are ignored after the match has ended or while leaving the lobby.
            if (mMatch.GetState() == EMatchState.Ended || GameManager.Instance.LeavingLobby) {
                return;
            }
            if (!aIsPaused) {
                // The master always resumes. A non-master resumes only if the match is no longer
                // in the Paused state. An unpause while the host still pauses puts the pause and
                // waiting popup back.
                if (mMatch.Lobby.MasterPlayer.IsLocal() || mMatch.GetState() != EMatchState.Paused) {
                    DeviceMonitor.LogToFile("Action", "Game has been Resumed", DebugLogger.ELogLevel.Info);
                    ResumeGameplayInternal(aLocalOnly);
                } else if (mMatch.GetState() == EMatchState.Paused) {
                    DeviceMonitor.LogToFile("Action", "User closed popup, but game is still Paused", DebugLogger.ELogLevel.Info);
                    PauseGameplayInternal(false);
                }
            } else {
                DeviceMonitor.LogToFile("Action", "Game has been Paused", DebugLogger.ELogLevel.Info);
                // Passes the local-only flag through, so that a local pause shows no waiting
                // popup.
                PauseGameplayInternal(aLocalOnly);
            }
        }

        private void OnGoalConnectionStateChanged(bool aIsConnected) {
            // The lobby warnings alone decide: the popup stays while either goal is flagged
            // disconnected and closes otherwise.
            if (!Cheats.SkipGoalConnectionCheck && GameManager.Instance.LobbyWarnings.AnyOfFlag(ELobbyWarning.GoalADisconnected, ELobbyWarning.GoalBDisconnected)) {
                PopupHelper.PromptGenericWaitingPopup(
                    EScreen.Popup_Generic_Waiting_GoalDisconnected,
                    "UI/POPUP/GoalDisconnected/Title",
                    "UI/POPUP/GoalDisconnected/Desc"
                );
            } else {
                PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GoalDisconnected);
            }
        }

        /// <summary>
        /// Makes up to three attempts. Each waits 3 s, broadcasts a lobby restore, waits the
        /// maximum response time, then checks the HostDisconnected flag again. With a 2 s response
        /// time, the longest run is 3 × 5 s plus a frame. A host still missing at the end is
        /// reported as gone; otherwise a rejoin is broadcast.
        /// </summary>
        private IEnumerator WaitForHostOrLeave(float aTimeout) {
            int numTries = 3;
            bool hostDisconnected = true;
            while (numTries > 0 && hostDisconnected) {
                yield return new WaitForSeconds(3);

                GameManager.Instance.BroadcastRestoreLobby(mMatch.Lobby);
                yield return new WaitForSeconds(m_GameplayConfiguration.NetworkConfig.m_MaximumLobbyResponseTime);

                hostDisconnected = GameManager.Instance.LobbyWarnings.HasFlag(ELobbyWarning.HostDisconnected);
                --numTries;
            }

            yield return null;

            if (hostDisconnected) {
                GameManager.Instance.NotifyHostLeft(true);
                yield break;
            } else {
                GameManager.Instance.BroadcastRejoinMatch();
            }
        }

        private void OnControlLayoutChanged(EControlsLayout aControlsLayout) {
            SetLayout(aControlsLayout);
        }

        /// <summary>
        /// Speeds received from configuration are applied without being saved.
        /// </summary>
        private void OnCarSpeedConfigChanged(EControlSpeed aControlSpeed) {
            SetSpeedScale(aControlSpeed);
        }

        /// <summary>
        /// A speed chosen by the user is applied and also stored in the user save, when a save
        /// manager exists.
        /// </summary>
        private void OnSpeedScalerChanged(EControlSpeed aValue) {
            SetSpeedScale(aValue);

            if (SaveManager.IsInstantiated) {
                SaveManager.Instance.GetUserSave().ControlSpeed = aValue;
            }
        }

        private void OnBtnClickEditScore() {
            // Team A is shown with the blue score and team B with the orange one. The new values
            // come back through OnGoalScoreEdited.
            ScreenManager.Instance.ShowWithParameter(EScreen.Popup_EditScore, new EditScorePopup.SPopupConfig {
                TeamAScore = mMatch.BlueScore,
                TeamBScore = mMatch.OrangeScore,
                PlayerTeam = GameManager.Instance.LocalPlayer.Team,
                ScoreChangedCallback = OnGoalScoreEdited
            });
        }

        private void OnGoalScoreEdited(int aTeamAScore, int aTeamBScore) {
            // Blocks normal goal handling and locks the pause while the edit is applied.
            mEditingScores = true;
            Game.Instance.SetPause(true, false);
            Game.Instance.IsPauseLocked = true;
            PopupHelper.PromptGenericWaitingPopup(
                EScreen.Popup_Generic_Waiting_GoalNeedAdjust,
                "UI/POPUP/GoalScoreUpdate/Title",
                "UI/POPUP/GoalScoreUpdate/Desc",
                false
            );
            // The analytics event is recorded before the edit is applied, so the match scores it
            // reads are still the originals.
            mMatch.ScoresEdited = true;
            TD.TDAnalytics.AddEvent(
                TDEvents.SCORES_EDITED,
                TD.EventParam.Of(TDEventFields.PLAYER_TEAM, GameManager.Instance.LocalPlayer.Team.ToString()),
                TD.EventParam.Of(TDEventFields.EDIT_ORIGINAL_SCORE_BLUE, mMatch.BlueScore),
                TD.EventParam.Of(TDEventFields.EDIT_ORIGINAL_SCORE_ORANGE, mMatch.OrangeScore),
                TD.EventParam.Of(TDEventFields.EDIT_NEW_SCORE_BLUE, aTeamAScore),
                TD.EventParam.Of(TDEventFields.EDIT_NEW_SCORE_ORANGE, aTeamBScore)
            );
            StartCoroutine(EditScoreCoroutine(aTeamAScore, aTeamBScore));
        }

        /// <summary>
        /// Sends the commands, waits for them plus 2 s, then measures the difference again and
        /// resends whatever is still missing. Going from 1–0 to 3–1 sends 3 commands and waits 3.2
        /// s. If all landed, the second pass sends none and waits 2 s.
        /// </summary>
        private IEnumerator EditScoreCoroutine(int aTeamAScore, int aTeamBScore) {
            int numChanges;
            UpdateGoalScores(aTeamAScore, aTeamBScore, out numChanges);
            yield return new WaitForSeconds(numChanges * EDIT_GOAL_COMMAND_INTERVAL + 2f);

            UpdateGoalScores(aTeamAScore, aTeamBScore, out numChanges);
            yield return StartCoroutine(EndScoreEditAfter(numChanges * EDIT_GOAL_COMMAND_INTERVAL + 2f));
        }

        /// <summary>
        /// After the delay, normal goal handling resumes. If the edited score ends the match, the
        /// adjust popup closes and the match ends at once. Otherwise the host gets the resume
        /// prompt, which also closes the adjust popup.
        /// </summary>
        private IEnumerator EndScoreEditAfter(float aDelay) {
            yield return new WaitForSeconds(aDelay);
            mEditingScores = false;
            if (MetEndGameConditions()) {
                PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GoalNeedAdjust);
                DisableAllGameplayScreen();
                StartCoroutine(DelayGameEnd(0f));
            } else {
                StartCoroutine(PromptForResumeAfter(0f));
            }
        }

        /// <summary>
        /// Team A's target is compared with the blue score and applied to goal B; team B's target
        /// is compared with orange and applied to goal A. There is one broadcast per point of
        /// difference. Blue 1→3 with orange 2→1 gives two increments on goal B and one decrement on
        /// goal A, so aChangesDone is 3.
        /// </summary>
        private void UpdateGoalScores(int aTeamAScore, int aTeamBScore, out int aChangesDone) {
            int lGoalAChange = aTeamAScore - mMatch.BlueScore;
            int lGoalBChange = aTeamBScore - mMatch.OrangeScore;

            aChangesDone = 0;

            if (lGoalAChange > 0) {
                for (int i = 0; i < lGoalAChange; ++i) {
                    GameManager.Instance.BroadcastGoalIncrementScore(EGoal.GoalB, EDIT_GOAL_COMMAND_INTERVAL);
                    ++aChangesDone;
                }
            } else if (lGoalAChange < 0){
                for (int i = 0; i < -lGoalAChange; ++i) {
                    GameManager.Instance.BroadcastGoalDecrementScore(EGoal.GoalB, EDIT_GOAL_COMMAND_INTERVAL);
                    ++aChangesDone;
                }
            }

            if (lGoalBChange > 0) {
                for (int i = 0; i < lGoalBChange; ++i) {
                    GameManager.Instance.BroadcastGoalIncrementScore(EGoal.GoalA, EDIT_GOAL_COMMAND_INTERVAL);
                    ++aChangesDone;
                }
            } else if (lGoalBChange < 0) {
                for (int i = 0; i < -lGoalBChange; ++i) {
                    GameManager.Instance.BroadcastGoalDecrementScore(EGoal.GoalA, EDIT_GOAL_COMMAND_INTERVAL);
                    ++aChangesDone;
                }
            }
        }

        private void SetSpeedScale(EControlSpeed aControlSpeed) {
            // When the speed changes, time spent at the old speed is reported if it exceeds 10 s,
            // and tracking restarts for the new speed.
            if (mCurrentControlSpeed != aControlSpeed) {
                if (AnalyticsUtility.GetTrackedDuration(mCurrentControlSpeed) > 10f) {
                    TD.TDAnalytics.AddEvent(
                        TDEvents.CAR_SPEED_PLAYED,
                        TD.EventParam.Of(TDEventFields.GAME_CONFIG_SPEED, mCurrentControlSpeed.ToString()),
                        TD.EventParam.Of(TDEventFields.TIME_SPENT, AnalyticsUtility.GetTrackedDuration(mCurrentControlSpeed))
                    );
                }

                AnalyticsUtility.TrackDuration(aControlSpeed);
            }
            mCurrentControlSpeed = aControlSpeed;

            // Recomputed even when the speed is unchanged, so that the input controller always
            // gets the current scheme.
            SInputControlConfiguration[] lControlConfigs = GetUpdatedControlConfigurations(ref mCurrentControlsLayout);
            if (m_InputController != null) {
                m_InputController.SetControlSpeed(mCurrentControlSpeedScale, lControlConfigs);
            }
        }

        private void OnBtnBoostActivated() {
            // Boost scales speed by the configured factor and forces full throttle until it is
            // deactivated.
            MonoSingleton<SoundManager>.Instance.Play(Sound.RL_Boost_Standard_Start_ForCalvirel);
            m_InputController.SetSpeedOverride(m_GameplayConfiguration.BoostConfig.m_SpeedScaleFactor);
            m_InputController.OverrideInputValue(EInputControlAction.Throttle, 1f);
        }

        private void OnBtnBoostDeactivated() {
            // Clears both the speed override and the throttle override that the boost set.
            m_InputController.RestoreSpeed();
            m_InputController.ResetInputValueOverride(EInputControlAction.Throttle);
        }
        #endregion

        #region INTERFACES
        /// <summary>
        /// Callback triggered when we entered the target animation state.
        /// </summary>
        /// <param name="aStateShortNameHash">The animation state hash name.</param>
        /// <param name="aTag">The tag associated with the animation state.</param>
        void IAnimatorStateEnterListener.OnAnimationStateEnter(int aStateShortNameHash, string aTag) {
            // Reacts only when the overtime banner's animator reaches its Hidden state. After 1 s,
            // the master gets the resume prompt, while other players stay in a locked pause.
            if (aTag == "overtime" && aStateShortNameHash == Animator.StringToHash("Hidden")) {
                m_OvertimePanel.gameObject.SetActive(false);
                StartCoroutine(PromptForResumeAfter(1f, mMatch.Lobby.MasterPlayer.IsLocal()));
            }
        }
        #endregion
    }
}
