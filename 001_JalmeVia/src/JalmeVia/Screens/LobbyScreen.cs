/*
 * Runs the multiplayer lobby screen for a Lobby passed in as the screen parameter, choosing the
 * host or guest layout by whether the master player is local. Before showing, it fills the option
 * carousels and player slots from the lobby. After showing, it wires button and carousel listeners
 * and starts coroutines that rebroadcast local player info. Host option edits set dirty flags and
 * restart a 0.5 s delay coroutine that then pushes the settings to the lobby; starting a match
 * pushes any pending ones first. OnBeforeHide removes the listeners that OnInit and OnAfterShow
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarraRel.Bluetooth.Device;
using GarraRel.Utility.Extensions;
using I2.Loc;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.Bluetooth.Debugging;
using JalmeVia.Debugging;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using JalmeVia.Screens.Components;
using JalmeVia.Texts;
using Core;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;
using Random = UnityEngine.Random;

namespace JalmeVia.Screens
{
	public class LobbyScreen : BaseAppScreen
	{
		/// <summary>
		/// Bits for lobby settings the host has edited but not yet pushed; they combine, so
		/// GameConfig | CarSpeed is 3, and SetLatestGameConfigurations clears each bit after
		/// sending that part.
		/// </summary>
		[Flags]
		private enum EDirtyFlag
		{
			None,
			GameConfig = (1 << 0),
			CarSpeed = (1 << 1)
		}

		/// <summary>
		/// The integer values go straight to the Animator "State" parameter (Guest 0 through
		/// HostStarting 4), so reordering members changes which animator state each layout selects.
		/// </summary>
		private enum LayoutState
		{
			Guest,
			GuestWaiting,
			Host,
			HostReady,
			HostStarting,
		}

		/// <summary>
		/// OnInit only reads a lobby from the parameter when it is of this type.
		/// </summary>
		public struct SScreenConfig
		{
			public Lobby mLobby;
		}

		private const string TAG = "LobbyScreen";

		#region Fields

		[Header("Ready & Start")]
		[SerializeField]
		private Button m_BtnReady;

		[SerializeField]
		private Button m_BtnStart;

		[Header("Game Options")]
		[SerializeField]
		private OptionCarousel m_GameModeOption;

		[SerializeField]
		private OptionCarousel m_CurrentModeOption;

		[SerializeField]
		private OptionCarousel m_CarSpeedOption;

		[SerializeField]
		private TMPro.TextMeshProUGUI m_TxtGameModeOptionLabel;

		[Header("Lobby Content")]
		[SerializeField]
		private LobbyPlayerController[] m_LobbyPlayerControllers;

		[SerializeField]
		private LobbyPlayerController m_LobbyPlayerControllerFakeBlue;

		[SerializeField]
		private LobbyPlayerController m_LobbyPlayerControllerFakeOrange;

		[SerializeField]
		private Animator m_ContentAnimator;

		#endregion Fields

		#region Game Lobby Values

		/// <summary>
		/// Indexed by (int)EMatchMode in UpdateCurrentModeOptions and paired by position with
		/// MatchModes, so the order must follow the enum: time first, goals second.
		/// </summary>
		private static readonly string[] GAME_MODES_LOCID = { "CONTENT/LOBBY/Options/ModeTime", "CONTENT/LOBBY/Options/ModeGoals" };
		private static readonly string[] GAME_MODE_LABELS_LOCID = { "CONTENT/LOBBY/Options/ModeTimeLabel", "CONTENT/LOBBY/Options/ModeGoalsLabel" };
		/// <summary>
		/// Paired by position with ControlSpeeds: slow, normal, fast.
		/// </summary>
		private static readonly string[] SPEED_OPTIONS_LOCID = { "CONTENT/LOBBY/Options/SpeedSlow", "CONTENT/LOBBY/Options/SpeedNormal", "CONTENT/LOBBY/Options/SpeedFast" };

		/// <summary>
		/// Time limits in seconds, 60 up to 1800, paired by position with TimeLabels.
		/// </summary>
		private static readonly float[] TimeLimits = { 1 * 60, 2 * 60, 3 * 60, 4 * 60, 5 * 60, 10 * 60, 15 * 60, 20 * 60, 30 * 60 };
		private static readonly EControlSpeed[] ControlSpeeds = { EControlSpeed.Slow, EControlSpeed.Normal, EControlSpeed.Fast };
		private static readonly EMatchMode[] MatchModes = GarraRel.Utility.Common.EnumUtility.GetValues<EMatchMode>();

		/// <summary>
		/// Static caches shared by every instance, built on the first display of their mode and
		/// localized at that moment.
		/// </summary>
		private static IList<string> TimeLabels;

		/// <summary>
		/// Filled with 2 to 11 goals, with GoalsLabels formatted from the same values.
		/// </summary>
		private static int[] GoalsNumbers;
		private static string[] GoalsLabels;

		private Lobby mLobby;

		#endregion Game Lobby Values

		#region Game Lobby Config Backups

		private EDirtyFlag mConfigDirty = EDirtyFlag.None;
		/// <summary>
		/// Kept so a newer change can stop the pending delayed push before starting another.
		/// </summary>
		private IEnumerator mDelaySetConfigurationCoroutine;

		#endregion Game Lobby Config Backups

		protected override void Awake()
		{
			m_BtnReady.ValidateMissingLink();
			m_BtnStart.ValidateMissingLink();
			m_ContentAnimator.ValidateMissingLink();
			m_GameModeOption.ValidateMissingLink();
			m_CurrentModeOption.ValidateMissingLink();
			m_CarSpeedOption.ValidateMissingLink();
			base.Awake();
		}

		/// <summary>
		/// Both roles subscribe to player join, leave and ready events; only guests also follow
		/// configuration and car speed changes made by the host.
		/// </summary>
		protected override void OnInit(object aParameter)
		{
			if (aParameter is SScreenConfig)
			{
				var config = (SScreenConfig)aParameter;
				mLobby = config.mLobby;
				if (mLobby.MasterPlayer.IsLocal())
				{
					// local (current device) player is the host.
					// setup in-game options
					UpdateLayout(LayoutState.Host);
				}
				else
				{
					// local (current device) player is the guest
					// listen to changes from host
					mLobby.ConfigurationChanged.AddListener(OnGameConfigurationChanged);
					mLobby.CarSpeedChanged.AddListener(OnGameCarSpeedChanged);
					UpdateLayout(LayoutState.Guest);
				}
			}
			mLobby.PlayerJoined.AddListener(OnPlayerJoined);
			mLobby.PlayerLeft.AddListener(OnPlayerLeft);
			mLobby.PlayerReadyChanged.AddListener(OnPlayerReadyChanged);
			// The global all-ready event drives whether the host layout offers the start button.
			MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnAllPlayerReady, OnAllPlayerReadyChanged);
			base.OnInit(aParameter);
		}

		protected override void OnBeforeShow()
		{
			// Options and slots are loaded here, before OnAfterShow attaches the carousel
			// listeners, so values loaded from the lobby reach no change handler.
			LoadGameOptions(mLobby.Configuration, mLobby.CarSpeed);
			LoadTeamsAndPlayers(mLobby.Players);
			base.OnBeforeShow();
		}

		protected override void OnAfterShow()
		{
			// The waiting popup is closed only once the lobby is shown.
			PopupHelper.CloseGenericPopup(EScreen.Popup_Generic_Waiting_GameCreationWaiter);
			m_BtnReady.onClick.AddListener(OnBtnClickReady);
			m_BtnStart.onClick.AddListener(OnBtnClickStartGame);
			m_GameModeOption.SelectedIndexChanged.AddListener(OnGameModeChanged);
			m_CurrentModeOption.SelectedIndexChanged.AddListener(OnGameOptionsChanged);
			// This binds the int overload of OnGameCarSpeedChanged, which marks car speed dirty;
			// the lobby event in OnInit binds the EControlSpeed overload, which only updates the
			// carousel.
			m_CarSpeedOption.SelectedIndexChanged.AddListener(OnGameCarSpeedChanged);
			MonoSingleton<GameManager>.Instance.BroadcastStopGame();
			// One broadcast after 1 s, plus a loop that keeps repeating it.
			StartCoroutine(DelayNotifyPlayerInfo(1.0f));
			StartCoroutine(KeepBroadcastingPlayerInfo());
			base.OnAfterShow();
		}

		/// <summary>
		/// Loops until coroutines are stopped, as OnBack and a match start do; the random 2 to 4 s
		/// interval re-sends player info and, if the local player is ready, the ready state too.
		/// </summary>
		private IEnumerator KeepBroadcastingPlayerInfo()
		{
			while (true)
			{
				yield return new WaitForSeconds(Random.Range(2.0f, 4.0f));
				MonoSingleton<GameManager>.Instance.BroadcastLocalPlayerInfo();
				if (MonoSingleton<GameManager>.Instance.LocalPlayer.IsReady)
				{
					MonoSingleton<GameManager>.Instance.BroadcastLocalPlayerReady();
				}
			}
		}

		protected override void OnBeforeHide()
		{
			m_BtnReady.onClick.RemoveAllListeners();
			m_BtnStart.onClick.RemoveAllListeners();
			m_GameModeOption.SelectedIndexChanged.RemoveAllListeners();
			m_CurrentModeOption.SelectedIndexChanged.RemoveAllListeners();
			m_CarSpeedOption.SelectedIndexChanged.RemoveAllListeners();
			MonoSingleton<DeviceManager>.Instance.StopScan();
			mLobby.ConfigurationChanged.RemoveListener(OnGameConfigurationChanged);
			mLobby.CarSpeedChanged.RemoveListener(OnGameCarSpeedChanged);
			mLobby.PlayerJoined.RemoveListener(OnPlayerJoined);
			mLobby.PlayerLeft.RemoveListener(OnPlayerLeft);
			mLobby.PlayerReadyChanged.RemoveListener(OnPlayerReadyChanged);
			MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnAllPlayerReady, OnAllPlayerReadyChanged);
			base.OnBeforeHide();
		}

		/// <summary>
		/// Stopping all coroutines here also drops a pending delayed config push before leaving the
		/// lobby and destroying the match.
		/// </summary>
		protected override bool OnBack()
		{
			DeviceMonitor.LogToFile("Action", "Leaving current Multiplayer Game");
			StopAllCoroutines();
			MonoSingleton<GameManager>.Instance.BroadcastLeaveLobby(true);
			MonoSingleton<GameManager>.Instance.DestroyMatch(false);
			return true;
		}

		private void UpdateLayout(LayoutState aLayoutState)
		{
			m_ContentAnimator.SetInteger("State", (int)aLayoutState);
		}

		/// <summary>
		/// Sets each carousel's labels and values, then hands selection to UpdateGameOptions, which
		/// guest updates also use.
		/// </summary>
		private void LoadGameOptions(SGameConfiguration aConfiguration, EControlSpeed aControlSpeed)
		{
			var items = GAME_MODES_LOCID.Select(ScriptLocalization.Get);
			m_GameModeOption.SetOptions(items, MatchModes);
			m_GameModeOption.SelectedValue = aConfiguration.mMultiplayerConfiguration.mMatchMode;

			var speedItems = SPEED_OPTIONS_LOCID.Select(ScriptLocalization.Get);
			m_CarSpeedOption.SetOptions(speedItems, ControlSpeeds);

			UpdateGameOptions(aConfiguration, aControlSpeed);
		}

		private void UpdateGameOptions(SGameConfiguration aConfiguration, EControlSpeed aControlSpeed)
		{
			m_GameModeOption.SelectedValue = aConfiguration.mMultiplayerConfiguration.mMatchMode;
			m_CarSpeedOption.SelectedValue = aControlSpeed;
			UpdateCurrentModeOptions(aConfiguration);
		}

		private void UpdateCurrentModeOptions(SGameConfiguration aConfiguration)
		{
			// The mode label is picked by the enum's integer value, which relies on the order of
			// GAME_MODE_LABELS_LOCID.
			m_TxtGameModeOptionLabel.text = ScriptLocalization.Get(GAME_MODE_LABELS_LOCID[(int)aConfiguration.mMultiplayerConfiguration.mMatchMode]);

			switch (aConfiguration.mMultiplayerConfiguration.mMatchMode)
			{
				case EMatchMode.TimedGame:
					if (TimeLabels == null)
					{
						// Each label shows minutes, with seconds added only when the limit is not
						// a whole number of minutes; hours are not shown.
						TimeLabels = TimeLimits.Select(aTime =>
						{
							TextDisplayHelper.DecomposeSecondsToTimeParts(aTime, out int hours, out int minutes, out int seconds);
							if (seconds != 0)
							{
								return string.Format(ScriptLocalization.Get(Constants.TIME_LIMIT_MIN_FORMAT_LOCID), minutes) + " " +
									   string.Format(ScriptLocalization.Get(Constants.TIME_LIMIT_SEC_FORMAT_LOCID), seconds);
							}

							return string.Format(ScriptLocalization.Get(Constants.TIME_LIMIT_MIN_FORMAT_LOCID), minutes);
						});
					}

					m_CurrentModeOption.SetOptions(TimeLabels, TimeLimits);
					m_CurrentModeOption.SelectedValue = aConfiguration.mMultiplayerConfiguration.mTimedGameTime;
					break;

				case EMatchMode.BestOf:
					if (GoalsNumbers == null)
					{
						GoalsNumbers = new int[10];
						GoalsLabels = new string[10];
						string lFormat = ScriptLocalization.Get(Constants.GOALS_TO_REACH_FORMAT_LOCID);
						for (int i = 0; i < GoalsLabels.Length; ++i)
						{
							// Index 0 holds 2 goals and index 9 holds 11.
							GoalsNumbers[i] = i + 2;
							GoalsLabels[i] = string.Format(lFormat, i + 2);
						}
					}

					m_CurrentModeOption.SetOptions(GoalsLabels, GoalsNumbers);
					m_CurrentModeOption.SelectedValue = aConfiguration.mMultiplayerConfiguration.mGoalsToReach;
					break;
			}
		}

		/// <summary>
		/// Rebuilds every slot from scratch, then evaluates readiness directly so the host layout
		/// matches the loaded players.
		/// </summary>
		private void LoadTeamsAndPlayers(IList<Player> aPlayers)
		{
			ClearTeamsAndPlayers();
			foreach (Player lPlayer in aPlayers)
			{
				AddJoinedPlayer(lPlayer);
			}
			// to update all players are ready buttons
			OnAllPlayerReadyChanged(aPlayers.All(aPlayer => aPlayer.IsReady));
		}

		/// <summary>
		/// Hides every slot; OnPlayerListChanged then shows the local player placeholder because no
		/// slot is active.
		/// </summary>
		private void ClearTeamsAndPlayers()
		{
			foreach (LobbyPlayerController ctr in m_LobbyPlayerControllers)
			{
				ctr.gameObject.SetActive(false);
			}

			OnPlayerListChanged();
		}

		private void AddJoinedPlayer(Player aPlayer)
		{
			// A slot index of -1 means the player has no slot, so the player is not shown.
			if (aPlayer.PlayerSlotId.ToIndex() == -1)
			{
				return;
			}
			LobbyPlayerController playerController = m_LobbyPlayerControllers[aPlayer.PlayerSlotId.ToIndex()];
			playerController.gameObject.SetActive(true);
			playerController.SetPlayer(aPlayer);
			OnPlayerListChanged();
		}

		/// <summary>
		/// Host only: HostReady needs the solo cheat, or all players ready and more than one
		/// player; one ready player alone stays at Host.
		/// </summary>
		private void UpdateHostStartButton(bool aAllPlayersReady)
		{
			if (mLobby.MasterPlayer.IsLocal())
			{
				UpdateLayout((Cheats.AllowSoloMultiplayerGame || (aAllPlayersReady && mLobby.Players.Count > 1)) ? LayoutState.HostReady : LayoutState.Host);
			}
		}

		/// <summary>
		/// If no real slot is active, shows a placeholder for the local player on its team's side;
		/// a team other than Blue or Orange gets no placeholder.
		/// </summary>
		private void OnPlayerListChanged()
		{
			int lActiveCount = m_LobbyPlayerControllers.Count(x => x.gameObject.activeSelf);
			if (lActiveCount > 0)
			{
				m_LobbyPlayerControllerFakeBlue.gameObject.SetActive(false);
				m_LobbyPlayerControllerFakeOrange.gameObject.SetActive(false);
			}
			else
			{
				LocalPlayer lLocal = MonoSingleton<GameManager>.Instance.LocalPlayer;
				switch (lLocal.Team)
				{
					case ETeam.Blue:
						m_LobbyPlayerControllerFakeBlue.gameObject.SetActive(true);
						m_LobbyPlayerControllerFakeBlue.SetPlayer(lLocal);
						break;
					case ETeam.Orange:
						m_LobbyPlayerControllerFakeOrange.gameObject.SetActive(true);
						m_LobbyPlayerControllerFakeOrange.SetPlayer(lLocal);
						break;
				}
			}

			// Rebuilds the layout two parents above the orange placeholder at once, so slot
			// visibility changes apply in the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)m_LobbyPlayerControllerFakeOrange.transform.parent.parent);
			// Readiness is re-evaluated after every player list change, so joins and leaves can
			// move the host between Host and HostReady.
			OnAllPlayerReadyChanged(mLobby.Players.All(aPlayer => aPlayer.IsReady));
		}

		#region Coroutines

		private IEnumerator DelayNotifyPlayerInfo(float aDelay)
		{
			yield return new WaitForSeconds(aDelay);
			MonoSingleton<GameManager>.Instance.BroadcastLocalPlayerInfo();
		}

		#endregion Coroutines

		#region Event Handlers

		private void OnBtnClickReady()
		{
			// Sets the local player ready and switches to the waiting layout without checking the
			// player's role.
			MonoSingleton<GameManager>.Instance.SetLocalPlayerReady();
			UpdateLayout(LayoutState.GuestWaiting);
		}

		private void OnBtnClickStartGame()
		{
			// Only the host may start; the button's listener is attached for guests as well.
			if (!mLobby.MasterPlayer.IsLocal())
			{
				return;
			}

			// Unless the cheat skips the check, a disconnected goal blocks the start and queues a
			// popup instead.
			if (!Cheats.SkipGoalConnectionCheck && MonoSingleton<GameManager>.Instance.LobbyWarnings.AnyOfFlag(ELobbyWarning.GoalADisconnected, ELobbyWarning.GoalBDisconnected))
			{
				PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GoalDisconnected, EPopupButtons.OkOnly, "UI/POPUP/GoalDisconnected/Title", "UI/POPUP/GoalDisconnected/Desc", null, false,
					aOpenBehaviour: PopupHelper.PopupOpenBehaviour.Enqueue);
			}
			else
			{
				DeviceMonitor.LogToFile("Action", "Starting Mutliplayer Game");
				// This also stops the delayed config push, which is why
				// SetLatestGameConfigurations runs below before the match is created.
				StopAllCoroutines(); // stop broadcast.

				// Started after StopAllCoroutines, otherwise that call would cancel this timer as
				// well.
				StartCoroutine(DisableStartForDuration(3f));
				SetLatestGameConfigurations();
				MonoSingleton<GameManager>.Instance.CreateMatch(false);
				MonoSingleton<GameManager>.Instance.BroadcastStartMatch();
			}
		}

		// event handler from Lobby
		private void OnGameConfigurationChanged(SGameConfiguration aConfiguration)
		{
			// A guest update carries no speed, so the carousel's current speed is kept, with
			// Normal if none is selected.
			UpdateGameOptions(aConfiguration, (EControlSpeed)(m_CarSpeedOption.SelectedValue ?? EControlSpeed.Normal));
		}

		private void OnGameCarSpeedChanged(EControlSpeed aControlSpeed)
		{
			m_CarSpeedOption.SelectedValue = aControlSpeed;
		}

		private void OnAllPlayerReadyChanged(bool aAllReady)
		{
			UpdateHostStartButton(aAllReady);
		}

		// events from data module
		private void OnPlayerJoined(Player aPlayer)
		{
			AddJoinedPlayer(aPlayer);
		}

		// events from data module
		private void OnPlayerLeft(Player aPlayer)
		{
			int lPlayerIndex = aPlayer.PlayerSlotId.ToIndex();
			if (lPlayerIndex == -1)
			{
				return;
			}
			LobbyPlayerController lLobbyPlayerController = m_LobbyPlayerControllers[lPlayerIndex];
			lLobbyPlayerController.gameObject.SetActive(false);
			OnPlayerListChanged();
		}

		// events from data module
		private void OnPlayerReadyChanged(Player aPlayer, bool aIsReady)
		{
			int lPlayerIndex = aPlayer.PlayerSlotId.ToIndex();
			if (lPlayerIndex == -1)
			{
				return;
			}
			LobbyPlayerController lLobbyPlayerController = m_LobbyPlayerControllers[lPlayerIndex];
			lLobbyPlayerController.UpdateState();
			OnPlayerListChanged();
		}

		#endregion Event Handlers

		#region Launch Game preparation

		/// <summary>
		/// Writes the new mode first so UpdateCurrentModeOptions rebuilds the second carousel for
		/// that mode before its value is read in OnGameOptionsChanged.
		/// </summary>
		private void OnGameModeChanged(int aIndex)
		{
			mLobby.Configuration.mMultiplayerConfiguration.mMatchMode = (EMatchMode)m_GameModeOption.SelectedValue;
			UpdateCurrentModeOptions(mLobby.Configuration);
			OnGameOptionsChanged(aIndex);
		}

		private void OnGameOptionsChanged(int aIndex)
		{
			SGameConfiguration lConfiguration = mLobby.Configuration;

			lConfiguration.mMultiplayerConfiguration.mMatchMode = (EMatchMode)m_GameModeOption.SelectedValue;
			// The second carousel holds floats for timed games and ints for goal games, matching
			// the value arrays passed to SetOptions.
			switch (lConfiguration.mMultiplayerConfiguration.mMatchMode)
			{
				case EMatchMode.TimedGame:
					lConfiguration.mMultiplayerConfiguration.mTimedGameTime = (float)m_CurrentModeOption.SelectedValue;
					break;

				case EMatchMode.BestOf:
					lConfiguration.mMultiplayerConfiguration.mGoalsToReach = (int)m_CurrentModeOption.SelectedValue;
					break;
			}

			SetLobbyConfigurationDirty(EDirtyFlag.GameConfig);
		}

		private void OnGameCarSpeedChanged(int aIndex)
		{
			SetLobbyConfigurationDirty(EDirtyFlag.CarSpeed);
		}

		/// <summary>
		/// Flags accumulate with OR while each call restarts the 0.5 s timer; three edits 0.2 s
		/// apart lead to one push 0.5 s after the last edit.
		/// </summary>
		private void SetLobbyConfigurationDirty(EDirtyFlag aDirtyFlag)
		{
			mConfigDirty |= aDirtyFlag;
			if (mDelaySetConfigurationCoroutine != null)
			{
				StopCoroutine(mDelaySetConfigurationCoroutine);
			}
			mDelaySetConfigurationCoroutine = DelayBroadcastConfigurationChange(0.5f);
			StartCoroutine(mDelaySetConfigurationCoroutine);
		}

		/// <summary>
		/// Pushes only the dirty parts and clears each bit after sending; with no bits set nothing
		/// is sent.
		/// </summary>
		private void SetLatestGameConfigurations()
		{
			if ((mConfigDirty & EDirtyFlag.GameConfig) == EDirtyFlag.GameConfig)
			{
				DeviceMonitor.LogToFile("Action", "Changing Config to: {0}", DebugLogger.ELogLevel.Info, mLobby.Configuration);
				mLobby.SetConfiguration(mLobby.Configuration);
				mConfigDirty &= ~EDirtyFlag.GameConfig;
			}
			if ((mConfigDirty & EDirtyFlag.CarSpeed) == EDirtyFlag.CarSpeed)
			{
				DeviceMonitor.LogToFile("Action", "Changing Car Speed Config to: {0}", DebugLogger.ELogLevel.Info, (EControlSpeed)m_CarSpeedOption.SelectedValue);
				mLobby.SetCarSpeed((EControlSpeed)m_CarSpeedOption.SelectedValue);
				mConfigDirty &= ~EDirtyFlag.CarSpeed;
			}
		}

		#endregion Launch Game preparation

		#region Coroutines

		private IEnumerator DelayBroadcastConfigurationChange(float aDelay)
		{
			yield return new WaitForSeconds(aDelay);
			SetLatestGameConfigurations();
		}

		/// <summary>
		/// Holds the HostStarting layout for the given time, then returns to HostReady.
		/// </summary>
		private IEnumerator DisableStartForDuration(float aTime)
		{
			// start is disable because the game hasnt really started yet (because of countdown)
			// if the player spam start button, it will start a new game lobby while other players is in countdown
			UpdateLayout(LayoutState.HostStarting);
			yield return new WaitForSeconds(aTime);
			UpdateLayout(LayoutState.HostReady);
		}

		#endregion Coroutines
	}
}
