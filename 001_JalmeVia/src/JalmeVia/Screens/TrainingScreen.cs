/*
 * Lets the player pick a training challenge and, for timed challenges, a time limit, then starts a
 * match with that setup. OnInit takes a passed SGameConfiguration or the default training one and
 * loads the challenge list; OnBeforeShow fills both carousels, and every selection change rewrites
 * mConfiguration, the selected challenge and the shown stats. Start broadcasts a lobby: open play
 * starts at once, while other modes show a waiting popup and a coroutine polls lobby warnings
 * until one appears or time runs out. StartTrainingGame then checks the goals, completes the
 * lobby, remembers the challenge and creates and starts the match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using GarraRel.Utility.Extensions;
using GarraRel.Utility.Unity.Extensions;
using JalmeVia.Bluetooth.Debugging;
using JalmeVia.Debugging;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using JalmeVia.GameManagement.Statistics;
using JalmeVia.Screens.Components;
using JalmeVia.Texts;
using TMPro;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Common;
using Utility.Unity;


namespace JalmeVia.Screens {
	public class TrainingScreen : BaseAppScreen {
		private const           string TAG                   = "TrainingScreen";
		private static readonly string TIME_LIMIT_LABEL_LOCID = "CONTENT/LOBBY/Options/ModeTimeLabel";

		[Header("Ready & Start")]
		[SerializeField]
		private Button m_BtnStart;

		[Header("Rules")]
		[SerializeField]
		private Button m_BtnHelp;

		[Header("Game Options")]
		[SerializeField] private OptionCarousel           m_GameModeOption;
		[SerializeField] private OptionCarousel           m_CurrentModeOption;
		[SerializeField] private TextMeshProUGUI          m_TxtGameMode;
		[SerializeField] private TextMeshProUGUI          m_TxtGameModeOptionLabel;
		[SerializeField] private TextMeshProUGUI          m_TxtRules;
		[SerializeField] private SOChallengeConfiguration m_ChallengeConfiguration;

		[Header("Stats")]
		[SerializeField] private RectTransform m_StatAveragePanel;
		[SerializeField] private RectTransform m_StatHighScorePanel;
		[SerializeField] private TextMeshProUGUI m_TxtStatAverage;
		[SerializeField] private TextMeshProUGUI m_TxtStatHighScore;

		/// <summary>
		/// Static, so it is shared by every instance and replaced on each OnInit;
		/// UpdateGameConfiguration and OnGameModeChanged index it with the mode carousel's index,
		/// so its order must match the options given to that carousel.
		/// </summary>
		private static SOChallengeConfiguration.SChallengeConfig[] mChallenges;
		/// <summary>
		/// Set on every challenge change; handed to the preview popup and copied into
		/// CurrentChallengeInfo when a game starts.
		/// </summary>
		private        SOChallengeConfiguration.SChallengeConfig?  mSelectedChallenge;
		private SGameConfiguration mConfiguration;

		/// <summary>
		/// Kept so that a new start request can stop a wait that is still running.
		/// </summary>
		private Coroutine mLobbyCreationCoroutine;

		protected override void Awake() {
			m_BtnStart.ValidateMissingLink();
			m_BtnHelp.ValidateMissingLink();

			m_GameModeOption.ValidateMissingLink();
			m_CurrentModeOption.ValidateMissingLink();
			m_TxtRules.ValidateMissingLink();

			base.Awake();
		}

		#region BaseScreen

		protected override void OnInit(object aParameter) {
			// A missing parameter or one of another type falls back to the default training
			// configuration.
			this.mConfiguration = aParameter as SGameConfiguration ??
			                      GameManager.Instance.GetDefaultGameConfiguration(EGameMode.Training).Config;

			mChallenges = this.m_ChallengeConfiguration.GetChallengeConfigs();

			base.OnInit(aParameter);
		}

		protected override void OnBeforeShow() {
			// Options are rebuilt on every show, so localized names and the stored selection are
			// reapplied each time.
			LoadGameOptions(mChallenges, this.mConfiguration);

			base.OnBeforeShow();
		}

		protected override void OnAfterShow() {
			// OnBeforeHide uses RemoveAllListeners, which drops every runtime listener on these
			// events, not only the ones added here.
			this.m_BtnStart.onClick.AddListener(this.OnBtnClickTrain);
			this.m_BtnHelp.onClick.AddListener(this.OnBtnClickHelp);

			this.m_GameModeOption.SelectedIndexChanged.AddListener(this.OnGameModeChanged);
			this.m_CurrentModeOption.SelectedIndexChanged.AddListener(this.OnGameOptionsChanged);

			base.OnAfterShow();
		}

		protected override void OnBeforeHide() {
			this.m_BtnStart.onClick.RemoveAllListeners();
			this.m_BtnHelp.onClick.RemoveAllListeners();

			this.m_GameModeOption.SelectedIndexChanged.RemoveAllListeners();
			this.m_CurrentModeOption.SelectedIndexChanged.RemoveAllListeners();

			base.OnBeforeHide();
		}

		/// <summary>
		/// Backing out leaves the lobby and destroys the match, both with false.
		/// </summary>
		protected override bool OnBack() {
			// Cancel Lobby
			GameManager.Instance.BroadcastLeaveLobby(false);

			// Destroy Match
			GameManager.Instance.DestroyMatch(false);

			return true;
		}

		#endregion

		private void LoadGameOptions(SOChallengeConfiguration.SChallengeConfig[] aChallenges, SGameConfiguration aConfiguration) {
			// Names are built in the same order as aChallenges, so carousel index i stands for
			// aChallenges[i].
			string[] challengeNames = new string[aChallenges.Length];
			for (int i = 0; i < aChallenges.Length; i++) {
				challengeNames[i] = I2.Loc.ScriptLocalization.Get(aChallenges[i].nameLocId);
			}

			this.m_TxtGameModeOptionLabel.text = I2.Loc.ScriptLocalization.Get(TIME_LIMIT_LABEL_LOCID);
			this.m_GameModeOption.SetOptions(challengeNames, aChallenges);

			// CurrentChallengeInfo is set by StartTrainingGame, so the last started challenge is
			// reselected when the screen opens again.
			UpdateGameOptions(SOChallengeConfiguration.CurrentChallengeInfo, aConfiguration);
		}

		private void UpdateGameOptions(SOChallengeConfiguration.SChallengeConfig? aChallengeConfig, SGameConfiguration aConfiguration) {
			// Without a stored challenge the carousel keeps whatever selection it already has.
			if (aChallengeConfig.HasValue) {
				this.m_GameModeOption.SelectedValue = aChallengeConfig;
			}

			// The cast needs the carousel to hold SChallengeConfig values, as LoadGameOptions
			// gives it.
			var currentChallenge = (SOChallengeConfiguration.SChallengeConfig)this.m_GameModeOption.SelectedValue;

			UpdateCurrentChallengeOptions(currentChallenge, aConfiguration);
			UpdateGameModeRules(currentChallenge);
			UpdateCurrentChallengeStats(currentChallenge);
			// Runs last because it reads the time carousel that UpdateCurrentChallengeOptions has
			// just filled.
			UpdateGameConfiguration();
		}

		private void UpdateCurrentChallengeOptions(SOChallengeConfiguration.SChallengeConfig aChallenge, SGameConfiguration aConfiguration) {
			mSelectedChallenge = aChallenge;
			switch (aChallenge.mode) {
				case ETrainingMode.OpenPlay:
					// Open play has no time limit, so the time carousel is hidden; the parent
					// layout is rebuilt after each visibility change so the remaining widgets
					// reflow.
					this.m_CurrentModeOption.gameObject.SetActive(false);
					this.m_CurrentModeOption.RebuildParentLayout();
					break;

				case ETrainingMode.MostGoalsInTime:
					this.m_CurrentModeOption.gameObject.SetActive(true);
					this.m_CurrentModeOption.RebuildParentLayout();

					// When the decomposed seconds part is zero only the minute text is shown;
					// otherwise minute and second texts are joined by a space, so a limit of 1
					// minute 30 seconds reads as both parts.
					IList<string> content = aChallenge.timeLimits.Select(aTime => {
						int hours, minutes, seconds;
						TextDisplayHelper.DecomposeSecondsToTimeParts(aTime, out hours, out minutes, out seconds);
						return seconds == 0 ? string.Format(I2.Loc.ScriptLocalization.Get(Constants.TIME_LIMIT_MIN_FORMAT_LOCID), minutes) : string.Format(I2.Loc.ScriptLocalization.Get(Constants.TIME_LIMIT_MIN_FORMAT_LOCID), minutes) + " " + string.Format(I2.Loc.ScriptLocalization.Get(Constants.TIME_LIMIT_SEC_FORMAT_LOCID), seconds);
					});
					this.m_CurrentModeOption.SetOptions(content, aChallenge.timeLimits);
					// Selects the entry whose value equals the configured time, so the time kept
					// in mConfiguration survives a rebuild of the options.
					this.m_CurrentModeOption.SelectedValue = aConfiguration.mTrainingConfiguration.mTrainingTime;
					break;
			}
		}

		/// <summary>
		/// The listener's current challenge and time are set before the two stats are read;
		/// TrainingResultScreen later reads the same CurrentChallengeId for its best score.
		/// </summary>
		private void LoadPlayerStats(SOChallengeConfiguration.SChallengeConfig aChallenge, float aTimeLimit) {
			TrainingScoreStatListener.Default.SetCurrentChallenge(aChallenge.id, aTimeLimit);
			this.m_TxtStatAverage.text = PlayerStat.Get<AverageTrainingScoreStat>().GetValue().ToString();
			this.m_TxtStatHighScore.text = PlayerStat.Get<BestTrainingScoreStat>().GetValue().ToString();
		}

		private void UpdateGameModeRules(SOChallengeConfiguration.SChallengeConfig aChallenge) {
			this.m_TxtGameMode.text = I2.Loc.ScriptLocalization.Get(aChallenge.nameLocId);
			this.m_TxtRules.text = I2.Loc.ScriptLocalization.Get(aChallenge.descLocId);
		}

		private void UpdateCurrentChallengeStats(SOChallengeConfiguration.SChallengeConfig currentChallenge) {
			if (currentChallenge.mode == ETrainingMode.MostGoalsInTime) {
				// The selected value is unboxed as float, so the time limits given to SetOptions
				// must be float values.
				this.LoadPlayerStats(currentChallenge, (float)this.m_CurrentModeOption.SelectedValue);
			}

			// Both stat panels are visible only for the timed mode.
			this.m_StatAveragePanel.gameObject.SetActive(currentChallenge.mode == ETrainingMode.MostGoalsInTime);
			this.m_StatHighScorePanel.gameObject.SetActive(currentChallenge.mode == ETrainingMode.MostGoalsInTime);
		}

		private void UpdateGameConfiguration() {
			var preConfiguration = this.mConfiguration;
			// The mode comes from mChallenges at the carousel index; for open play the previous
			// time is left in the configuration.
			preConfiguration.mTrainingConfiguration.mTrainingMode = mChallenges[this.m_GameModeOption.SelectedIndex].mode;
			if (preConfiguration.mTrainingConfiguration.mTrainingMode == ETrainingMode.MostGoalsInTime) {
				preConfiguration.mTrainingConfiguration.mTrainingTime = (float)this.m_CurrentModeOption.SelectedValue;
			}

			DeviceMonitor.LogToFile("Action", "Changing Config to: {0}", DebugLogger.ELogLevel.Info, preConfiguration);

			this.mConfiguration = preConfiguration;
		}

#region ButtonEvents

		private void OnBtnClickHelp() {
			// Does nothing while the preview popup is already present, so pressing help twice does
			// not stack popups.
			if (ScreenManager.Instance.HaveScreen(EScreen.Popup_TrainingPreview)) {
				return;
			}

			ScreenManager.Instance.ShowWithParameter(EScreen.Popup_TrainingPreview, mSelectedChallenge);
		}

		private void OnBtnClickTrain() {
			// The lobby is broadcast first; open play returns true and starts at once, other modes
			// start later from the waiting coroutine.
			var lobby = GameManager.Instance.BroadcastCreateLobby(this.mConfiguration);
			bool shouldStartTrainingGame = DisplayLobbyCreationWaiterIfNeeded(lobby);
			if (shouldStartTrainingGame) {
				StartTrainingGame(this.mConfiguration);
			}
		}

#endregion

#region LobbyCreationPopupEvents

		private bool DisplayLobbyCreationWaiterIfNeeded(Lobby aLobby) {
			bool isOpenPlay = aLobby.Configuration.IsOpenPlay();

			if (!isOpenPlay) {
				PreLobbyCreation();

				// Stopping an earlier wait ensures only one coroutine can go on to start a game.
				if (mLobbyCreationCoroutine != null) {
					StopCoroutine(mLobbyCreationCoroutine);
				}

				mLobbyCreationCoroutine = StartCoroutine(
					WaitForLobbyCreationResponse(
						aLobby,
						GameManager.Instance.GameplayConfiguration.NetworkConfig.m_MaximumLobbyResponseTime));
				return false;
			}

			return true;
		}

		private void PreLobbyCreation() {
			// Back and Start stay disabled while waiting; WaitForLobbyCreationResponse turns them
			// back on in both of its outcomes.
			m_BtnBack.interactable = false;
			m_BtnStart.interactable = false;
			PopupHelper.PromptGenericWaitingPopup(EScreen.Popup_Generic_Waiting_GameCreationWaiter,
				"UI/POPUP/SingleGameCreationWaiter/Title", "UI/POPUP/SingleGameCreationWaiter/Desc");
		}

		private IEnumerator WaitForLobbyCreationResponse(Lobby aLobby, float aTimeout) {
			var lobbyWarning = GameManager.Instance.LobbyWarnings;
			// With a timeout of 2.0 the counter goes 1.5, 1.0, 0.5 with a half-second wait after
			// each and breaks at 0.0, so at most 1.5 seconds are actually waited; warnings are
			// read again after each wait.
			while (!lobbyWarning.AnyOfLobbyCreationWarning()) {
				aTimeout -= 0.5f;
				if (aTimeout <= 0.0f) {
					break;
				}

				yield return new WaitForSeconds(.5f);
				lobbyWarning = GameManager.Instance.LobbyWarnings;
			}

			// One more read after the loop, so a warning raised after the last poll still counts.
			lobbyWarning |= GameManager.Instance.LobbyWarnings;

			PopupHelper.CloseAllGenericPopups();
			bool shouldLeave = true;
			// Only AlreadyHaveHost cancels the start; any other warning, or a timeout with none,
			// goes on to start the game.
			if(lobbyWarning.HasFlag(ELobbyWarning.AlreadyHaveHost) && !aLobby.Configuration.IsOpenPlay()) {
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GameAlreadyCreated, EPopupButtons.OkOnly, "UI/POPUP/MultiGameAlreadyCreated/Title", "UI/POPUP/MultiGameAlreadyCreated/Desc");
			} else {
				shouldLeave = false;
			}

			// Buttons are re-enabled before leaving or starting; StartTrainingGame may then
			// disable Start again for three seconds.
			m_BtnBack.interactable = true;
			m_BtnStart.interactable = true;

			if (shouldLeave) {
				GameManager.Instance.BroadcastLeaveLobby();
				yield break;
			}

			StartTrainingGame(this.mConfiguration);
		}
#endregion

		private void StartTrainingGame(SGameConfiguration aConfiguration) {
			// The goal check is skipped for open play or when the cheat is set; otherwise a
			// disconnected goal shows a popup, leaves the lobby and creates no match.
			if (!aConfiguration.IsOpenPlay() && 
				!Cheats.SkipGoalConnectionCheck && 
				GameManager.Instance.LobbyWarnings.AnyOfFlag(ELobbyWarning.GoalADisconnected, ELobbyWarning.GoalBDisconnected)) {
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GoalDisconnected, EPopupButtons.OkOnly, "UI/POPUP/GoalDisconnected/Title", "UI/POPUP/GoalDisconnected/Desc");
				GameManager.Instance.BroadcastLeaveLobby();
				return;
			}

			DeviceMonitor.LogToFile("Action", "Starting Training Game", DebugLogger.ELogLevel.Info);
			// Start stays disabled for three seconds so a quick second press cannot start another
			// game.
			StartCoroutine(DisableStartForDuration(3.0f));

			// Order: lobby completed, challenge stored for the next visit, match created, then
			// start broadcast.
			GameManager.Instance.CompleteLobbyCreation(aConfiguration);

			if (mSelectedChallenge != null) {
				SOChallengeConfiguration.CurrentChallengeInfo = mSelectedChallenge.Value;
			}

			GameManager.Instance.CreateMatch();
			GameManager.Instance.BroadcastStartMatch();
		}

		private void OnGameModeChanged(int aIndex) {
			// A mode change rebuilds the time options with the stored time, the rules and the
			// stats, then OnGameOptionsChanged writes the configuration and refreshes the stats
			// again.
			UpdateCurrentChallengeOptions(mChallenges[aIndex], this.mConfiguration);
			UpdateGameModeRules(mChallenges[aIndex]);
			UpdateCurrentChallengeStats(mChallenges[aIndex]);
			OnGameOptionsChanged(aIndex);
		}

		private void OnGameOptionsChanged(int aIndex) {
			UpdateGameConfiguration();
			// Stats are refreshed after the configuration is written, since the time limit may
			// just have changed.
			var currentChallenge = (SOChallengeConfiguration.SChallengeConfig)this.m_GameModeOption.SelectedValue;
			UpdateCurrentChallengeStats(currentChallenge);
		}

		private IEnumerator DisableStartForDuration(float aTime) {
			this.m_BtnStart.interactable = false;

			yield return new WaitForSeconds(aTime);

			this.m_BtnStart.interactable = true;
		}
	}
}
