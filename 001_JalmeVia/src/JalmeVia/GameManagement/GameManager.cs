using System;
using System.Collections;
using System.Linq;
using GarraRel.Bluetooth.Commands;
using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using GarraRel.Utility.Extensions;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.Bluetooth.Notifications;
using JalmeVia.CarMoves;
using JalmeVia.GameManagement.Communications;
using JalmeVia.GameManagement.Extensions;
using JalmeVia.GameManagement.Utility;
using JalmeVia.Platform;
using JalmeVia.ProfileManagement;
using JalmeVia.Screens;
using ToolkitAudio;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using static JalmeVia.Bluetooth.Commands.GameActionCommand_Packet7;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// Runs the game sessions with the connected car: the car to connect to, the default
    /// configurations, the car's game link, the lobby and its match. The car's radio joins the
    /// players: the game sends it the command packets and reads its notifications:
    /// 'A' game info (see GameInfoNotification_Packet9), 'G' the configuration of the game the
    /// car is in [flags, room + 48, speed + 48], 'K' lobby event [ELobbyWarning bits, own slot,
    /// slots in the room], 'W' a message [sender slot, GameMessage bytes], 'H' icons [one avatar
    /// id per slot, Blue1 to Orange3]. The host keeps the time and sends it to the car every second.
    /// </summary>
    public class GameManager : MonoSingleton<GameManager>
    {
        private const byte SCAN_TIMEOUT = 10;
        private const float MULTIPLAYER_START_COUNTDOWN = 3f;
        private const ELobbyWarning GOAL_WARNINGS = ELobbyWarning.GoalADisconnected | ELobbyWarning.GoalBDisconnected;

        [SerializeField]
        private SODefaultGameConfiguration[] m_DefaultGameConfigurations = new SODefaultGameConfiguration[0];

        [SerializeField]
        private SOGameplayConfiguration m_GameplayConfiguration;

        private bool mGameCommunicationsEnabled;
        private bool mTimeUpRaised;
        private float mNextTimeBroadcast;
        private float mNextScoreCommandTime;

        /// <summary>
        /// The avatar of each slot, Blue1 to Orange3, as the car last told them.
        /// </summary>
        private readonly byte[] mCarIcons = new byte[6];

        /// <summary>
        /// The scan asked for while Bluetooth was off, with its callback: it goes on once
        /// Bluetooth is on.
        /// </summary>
        private Action mScanWhenBluetoothEnabled;

        public Lobby Lobby { get; private set; }
        private Match mMatch;
        private readonly Match mNoMatch = new Match(null);

        /// <summary>
        /// The match being played; out of a match, one in the None state.
        /// </summary>
        public Match Match => mMatch ?? mNoMatch;
        public LocalPlayer LocalPlayer { get; private set; } = new LocalPlayer();
        public ELobbyWarning LobbyWarnings { get; private set; }

        /// <summary>
        /// From leaving a match until the next lobby.
        /// </summary>
        public bool LeavingLobby { get; private set; }
        public SOGameplayConfiguration GameplayConfiguration => m_GameplayConfiguration;
        public GameCommunicationModule CommunicationModule { get; } = new GameCommunicationModule();
        public CarMoveRunner CarMoveRunner { get; private set; }

        /// <summary>
        /// The car's 2.4 GHz link to the goals and the other cars; setting it tells the car.
        /// </summary>
        public bool GameCommunicationsEnabled
        {
            get { return mGameCommunicationsEnabled; }
            set
            {
                mGameCommunicationsEnabled = value;
                Send(new EnableRadioCommCommand_Packet14 { EnableRadioSystem = value });
            }
        }

        public SODefaultGameConfiguration GetDefaultGameConfiguration(EGameMode aMode)
        {
            return Array.Find(m_DefaultGameConfigurations, c => c.Config.mMode == aMode);
        }

        /// <summary>
        /// The state of the game the car is in, as the host runs it.
        /// </summary>
        public EMatchState GetCurrentGameState()
        {
            return CommunicationModule.LastReceivedGameInfo.State;
        }

        #region Lobby

        public Lobby BroadcastCreateLobby(EGameMode aMode)
        {
            return BroadcastCreateLobby(new SGameConfiguration(GetDefaultGameConfiguration(aMode).Config));
        }

        /// <summary>
        /// Hosts a game with the car; the lobby counts as created unless the car answers with a
        /// warning (another host already).
        /// </summary>
        public Lobby BroadcastCreateLobby(SGameConfiguration aConfiguration)
        {
            LocalPlayer.IsReady = true;
            OpenLobby(new Lobby(aConfiguration, SaveManager.Instance.GetUserSave().ControlSpeed, LocalPlayer), MasterSlaveSelectCommand_Packet2.HostingType.Master);
            SendConfiguration();
            return Lobby;
        }

        /// <summary>
        /// Joins the game hosted nearby; the lobby starts from the multiplayer defaults and takes
        /// the host's mode and speed when the car passes them on, and counts as joined unless the
        /// car answers with a warning (no game, room full).
        /// </summary>
        public Lobby BroadcastJoinLobby(EPlayerCharacteristicsCompat aCompatibility)
        {
            LocalPlayer.IsReady = false;
            var lHost = new Player(ETeam.Blue) { PlayerSlotId = EPlayerSlotId.Blue1 };
            OpenLobby(new Lobby(new SGameConfiguration(GetDefaultGameConfiguration(EGameMode.Multiplayer).Config), SaveManager.Instance.GetUserSave().ControlSpeed, lHost), MasterSlaveSelectCommand_Packet2.HostingType.Slave);
            return Lobby;
        }

        private void OpenLobby(Lobby aLobby, MasterSlaveSelectCommand_Packet2.HostingType aHosting)
        {
            LeavingLobby = false;
            LobbyWarnings &= ~GameConfigurationExtensions.LOBBY_CREATION_WARNINGS;
            LocalPlayer.AvatarId = ProfileManager.Instance.AvatarId;
            Lobby = aLobby;
            Lobby.ConfigurationChanged.AddListener(aConfiguration => SendConfiguration());
            Lobby.CarSpeedChanged.AddListener(OnLobbyCarSpeedChanged);
            GameCommunicationsEnabled = true;
            Send(new MasterSlaveSelectCommand_Packet2 { Hosting = aHosting });
        }

        /// <summary>
        /// No warning came: the lobby plays this configuration.
        /// </summary>
        public void CompleteLobbyCreation(SGameConfiguration aConfiguration)
        {
            Lobby.SetConfiguration(aConfiguration);
            BroadcastLocalPlayerInfo();
        }

        /// <summary>
        /// Takes the lobby back after the car was lost: the car hosts or joins again.
        /// </summary>
        public void BroadcastRestoreLobby(Lobby aLobby)
        {
            Lobby = aLobby;
            GameCommunicationsEnabled = true;
            Send(new MasterSlaveSelectCommand_Packet2 { Hosting = aLobby.MasterPlayer.IsLocal() ? MasterSlaveSelectCommand_Packet2.HostingType.Master : MasterSlaveSelectCommand_Packet2.HostingType.Slave });
            SendConfiguration();
        }

        /// <summary>
        /// Leaves the lobby; the car leaves the game too (its radio off) unless told not to, when
        /// there is no car to tell or nothing to leave.
        /// </summary>
        public void BroadcastLeaveLobby(bool aNotifyCar = true)
        {
            if (aNotifyCar && Lobby != null)
                GameCommunicationsEnabled = false;
            Lobby = null;
            LocalPlayer.IsReady = false;
        }

        public void BroadcastLocalPlayerInfo()
        {
            SendMessage(new PlayerLobbyInfoMessage
            {
                PlayerSlotId = LocalPlayer.PlayerSlotId,
                TotalWins = (short)SaveManager.Instance.GetUserSave().Statistics.TotalMatchesWon,
                CarBattery = DeviceManager.Instance.ConnectedDevice?.Battery ?? 0f,
            });
        }

        public void BroadcastLocalPlayerReady()
        {
            SendMessage(new PlayerReadyMessage { ReadyPlayersSlotId = LocalPlayer.PlayerSlotId });
        }

        public void SetLocalPlayerReady()
        {
            LocalPlayer.IsReady = true;
            Lobby.PlayerReadyChanged.Invoke(LocalPlayer, true);
            BroadcastLocalPlayerReady();
            DispatchAllPlayerReady();
        }

        private void DispatchAllPlayerReady()
        {
            EventManager.Instance.Dispatch(EGlobalEvent.OnAllPlayerReady, Lobby.Players.All(p => p.IsReady));
        }

        private void OnLobbyCarSpeedChanged(EControlSpeed aCarSpeed)
        {
            if (Lobby.MasterPlayer.IsLocal())
            {
                SendMessage(new MatchOptionChangedMessage { CarSpeedOption = aCarSpeed });
                SendConfiguration();
            }
            else
            {
                EventManager.Instance.Dispatch(EGlobalEvent.OnGameCarSpeedConfigurationReceived, aCarSpeed);
            }
        }

        private void SendConfiguration()
        {
            if (Lobby != null && Lobby.MasterPlayer.IsLocal())
                Send(new SetGameConfigurationCommand_Packet3 { Configuration = Lobby.Configuration, CarSpeed = Lobby.CarSpeed });
        }

        #endregion

        #region Match

        /// <summary>
        /// A match for the lobby, from no goal and with its whole time ahead; its countdown is the
        /// training one or the multiplayer one.
        /// </summary>
        public void CreateMatch(bool aUseTrainingCountdown = true)
        {
            mMatch = new Match(Lobby);
            mTimeUpRaised = false;
            CommunicationModule.ResetScores();
            SGameConfiguration lConfig = Lobby.Configuration;
            Match.GameTimers.CountdownTime = aUseTrainingCountdown ? m_GameplayConfiguration.TrainingGameConfig.m_DefaultStartCountdown : MULTIPLAYER_START_COUNTDOWN;
            Match.GameTimers.RemainingTime = lConfig.IsTraining() ? lConfig.mTrainingConfiguration.mTrainingTime : lConfig.mMultiplayerConfiguration.mTimedGameTime;
        }

        /// <summary>
        /// Ends the match if it still runs (finished or not, as said) and lets go of it.
        /// </summary>
        public void DestroyMatch(bool aFinished = true)
        {
            mMatch?.End(aFinished);
            mMatch = null;
        }

        /// <summary>
        /// The host starts the match on the car and shows it: the versus screen first in
        /// multiplayer. The menu music fades out for the match.
        /// </summary>
        public void BroadcastStartMatch()
        {
            Match.SetStarting();
            Send(new GameActionCommand_Packet7 { Action = GameAction.Start });
            SendTime();
            ShowMatch();
        }

        private void ShowMatch()
        {
            MainMenuMusicManager.Instance.ToggleSequence("MusicOff", 2f);
            if (Lobby.Configuration.IsMultiplayer())
                ScreenManager.Instance.ShowWithParameter(EScreen.Versus, Lobby.Configuration.mMultiplayerConfiguration, EScreenHistory.Register);
            else
                ScreenManager.Instance.Show(EScreen.Gameplay, EScreenHistory.Register);
        }

        public void BroadcastStopGame()
        {
            Send(new GameActionCommand_Packet7 { Action = GameAction.Stop });
        }

        /// <summary>
        /// The host takes everyone back to the lobby for a new match, each to be ready again.
        /// </summary>
        public void BroadcastGoToLobby()
        {
            Send(new GameActionCommand_Packet7 { Action = GameAction.GoToLobby });
            ReturnToLobby();
        }

        private void ReturnToLobby()
        {
            DestroyMatch();
            LobbyUtility.ResetPlayersReadyState(Lobby);
            LocalPlayer.IsReady = Lobby.MasterPlayer.IsLocal();
            ScreenManager.Instance.PopHistoryUntil(EScreen.Lobby);
            ScreenManager.Instance.ShowWithParameter(EScreen.Lobby, new LobbyScreen.SScreenConfig { mLobby = Lobby });
        }

        /// <summary>
        /// Leaves the match and its lobby, and the popups over it, for the main menu; the car is told
        /// unless it is lost.
        /// </summary>
        public void BroadcastLeaveMatch(bool aNotifyCar = true)
        {
            LeavingLobby = true;
            DestroyMatch(false);
            BroadcastLeaveLobby(aNotifyCar);
            ScreenManager.Instance.HideInstantAllScreenFromLayer(EScreenLayers.Popup);
            ScreenManager.Instance.PopHistoryUntil(EScreen.MainMenu);
            ScreenManager.Instance.Show(EScreen.MainMenu);
        }

        /// <summary>
        /// Back in the lobby after the car came back: the others are told again who plays here.
        /// </summary>
        public void BroadcastRejoinMatch()
        {
            BroadcastLocalPlayerInfo();
        }

        /// <summary>
        /// The host is gone for good: the match is left, and the player told so if asked.
        /// </summary>
        public void NotifyHostLeft(bool aShowPopup)
        {
            BroadcastLeaveMatch(false);
            if (aShowPopup)
                PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_HostLeft, EPopupButtons.OkOnly, "UI/POPUP/HostLeft/Title", "UI/POPUP/HostLeft/Desc");
        }

        public void BroadcastGoalIncrementScore(EGoal aGoal, float aInterval)
        {
            SendScoreAction(aGoal == EGoal.GoalA ? GameAction.ScoreAUp : GameAction.ScoreBUp, aInterval);
        }

        public void BroadcastGoalDecrementScore(EGoal aGoal, float aInterval)
        {
            SendScoreAction(aGoal == EGoal.GoalA ? GameAction.ScoreADown : GameAction.ScoreBDown, aInterval);
        }

        /// <summary>
        /// Score commands go out one by one, aInterval apart.
        /// </summary>
        private void SendScoreAction(GameAction aAction, float aInterval)
        {
            float lDelay = Mathf.Max(0f, mNextScoreCommandTime - Time.time);
            mNextScoreCommandTime = Time.time + lDelay + aInterval;
            StartCoroutine(SendAfter(lDelay, new GameActionCommand_Packet7 { Action = aAction }));
        }

        private IEnumerator SendAfter(float aDelay, RobotCommand aCommand)
        {
            yield return new WaitForSeconds(aDelay);
            Send(aCommand);
        }

        private void SendTime()
        {
            mNextTimeBroadcast = Time.time + 1f;
            Send(new RequestTimeCommand_Packet8 { TotalSeconds = (int)Math.Ceiling(Math.Max(0f, Match.GameTimers.RemainingTime)) });
        }

        #endregion

        #region Events

        protected override void Init()
        {
            base.Init();
            CarMoveRunner = gameObject.AddComponent<CarMoveRunner>();
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
            EventManager.Instance.AddListener<bool, bool>(EGlobalEvent.OnGamePaused, OnGamePaused);
            EventManager.Instance.AddListener<Match, bool>(EGlobalEvent.OnGameEnding, OnGameEnding);
            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceDisconnected, OnDeviceDisconnected);
            DeviceManager.Instance.NotificationReceived += OnNotification;
            DeviceManager.Instance.FirstOtaUpdateStarted += () => TD.TDAnalytics.AddEvent(TDEvents.DAY_ZERO_OTA_STARTED);
            DeviceManager.Instance.FirstOtaUpdateCompleted += () => TD.TDAnalytics.AddEvent(TDEvents.DAY_ZERO_OTA_COMPLETED);
            DeviceManager.Instance.FirstOtaUpdateFailed += aError => TD.TDAnalytics.AddEvent(TDEvents.DAY_ZERO_OTA_FAILED, TDEventFields.ERROR_CODE, aError.ToString());
        }

        /// <summary>
        /// The host sends its time to the car every second. Anyone's timed match is up when its
        /// time runs out; a tied multiplayer one then goes to overtime.
        /// </summary>
        private void Update()
        {
            if (Match.GetState() != EMatchState.Running)
                return;
            if (Lobby.MasterPlayer.IsLocal() && Time.time >= mNextTimeBroadcast)
                SendTime();
            SGameConfiguration lConfig = Lobby.Configuration;
            bool lTimed = lConfig.IsTraining() ? !lConfig.IsOpenPlay() : lConfig.mMultiplayerConfiguration.mMatchMode == EMatchMode.TimedGame;
            if (!lTimed || !Match.IsGameplayReady || mTimeUpRaised || Match.InOvertime || Match.GameTimers.RemainingTime > 0f)
                return;
            mTimeUpRaised = true;
            EventManager.Instance.Dispatch(EGlobalEvent.OnGameTimeUp);
            if (lConfig.IsMultiplayer() && Match.BlueScore == Match.OrangeScore && Match.GetState() != EMatchState.Ended)
            {
                Match.InOvertime = true;
                EventManager.Instance.Dispatch(EGlobalEvent.OnGameOvertimeStarted);
            }
        }

        /// <summary>
        /// A finished game shows its result; a multiplayer one goes into the history. A game left
        /// before its end, whose screen is gone, is tracked as canceled. The save is written a
        /// frame later, once the statistics have counted the game.
        /// </summary>
        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            StartCoroutine(SaveAfterFrame());
            if (!aFinished)
                AnalyticsUtility.TrackGamePlayed(LocalPlayer, aMatch, aResult, true);
            else if (aResult is MatchResult lMatchResult)
            {
                SaveManager.Instance.GetUserSave().MatchHistory.AddMatchResult(lMatchResult);
                ScreenManager.Instance.ShowWithParameter(EScreen.MultiplayerResult, lMatchResult, EScreenHistory.Register);
            }
            else
            {
                ScreenManager.Instance.ShowWithParameter(EScreen.TrainingResult, aResult, EScreenHistory.Register);
            }
        }

        private IEnumerator SaveAfterFrame()
        {
            yield return null;
            SaveManager.Instance.Save();
        }

        /// <summary>
        /// The end of the host's match reaches the car, and so the other players.
        /// </summary>
        private void OnGameEnding(Match aMatch, bool aFinished)
        {
            if (aFinished && Lobby != null && Lobby.MasterPlayer.IsLocal())
                BroadcastStopGame();
        }

        /// <summary>
        /// The host's pauses and resumes reach the car, and so the other players.
        /// </summary>
        private void OnGamePaused(bool aIsPaused, bool aLocalOnly)
        {
            if (aLocalOnly || mMatch == null || Match.GetState() == EMatchState.Ended || !Lobby.MasterPlayer.IsLocal())
                return;
            if (aIsPaused)
                Match.Pause();
            else
                Match.Start();
            Send(new GameActionCommand_Packet7 { Action = aIsPaused ? GameAction.Pause : GameAction.Resume });
        }

        private void OnDeviceDisconnected(DeviceInfo aDevice)
        {
            if (mMatch != null && Match.GetState() != EMatchState.Ended)
                ScreenManager.Instance.ShowPopupWithParameter(EScreen.Popup_RetryConnection, new RetryConnectionPopup.SPopupConfig { AddressToReconnect = aDevice?.Address });
        }

        private void OnNotification(byte[] aBytes)
        {
            switch ((NotificationType)aBytes[0])
            {
                case NotificationType.GameInfo:
                    OnGameInfo(aBytes);
                    break;
                case NotificationType.GameConfig:
                    OnGameConfiguration(aBytes);
                    break;
                case NotificationType.LobbyEvent:
                    OnLobbyEvent(aBytes);
                    break;
                case NotificationType.Message:
                    OnMessage(aBytes);
                    break;
                case NotificationType.CarIcons:
                    Array.Copy(aBytes, 1, mCarIcons, 0, mCarIcons.Length);
                    foreach (Player lPlayer in Lobby?.Players.Where(p => !p.IsLocal() && p.PlayerSlotId.ToIndex() >= 0) ?? Enumerable.Empty<Player>())
                        lPlayer.AvatarId = mCarIcons[lPlayer.PlayerSlotId.ToIndex()];
                    break;
            }
        }

        /// <summary>
        /// The car's battery is kept on its DeviceInfo. A guest follows the host: the match starts
        /// when the host's does, pauses, resumes and ends with it, and goes back to the lobby with
        /// it; its time is the host's.
        /// </summary>
        private void OnGameInfo(byte[] aBytes)
        {
            var lPacket = new GameInfoNotification_Packet9();
            lPacket.Read(aBytes);
            EMatchState lPrevious = CommunicationModule.LastReceivedGameInfo.State;
            CommunicationModule.Read(lPacket);
            if (DeviceManager.Instance.ConnectedDevice != null)
                DeviceManager.Instance.ConnectedDevice.Battery = lPacket.VehicleBatteryLevel;
            if (Lobby == null || Lobby.MasterPlayer.IsLocal())
                return;
            mMatch?.SetTimeFromGameInfo(lPacket.TimeLeft);
            if (lPacket.State == lPrevious)
                return;
            if (mMatch == null && lPacket.State == EMatchState.Running)
            {
                CreateMatch(false);
                ShowMatch();
            }
            else if (mMatch != null && lPacket.State == EMatchState.Paused)
            {
                Match.Pause();
                Game.Instance.SetPause(true, false);
            }
            else if (mMatch != null && lPacket.State == EMatchState.Running)
            {
                Match.Start();
                Game.Instance.IsPauseLocked = false;
                Game.Instance.SetPause(false, false);
            }
            else if (mMatch != null && lPacket.State == EMatchState.Ended)
            {
                mMatch.End(true);
            }
            else if (mMatch != null && lPacket.State == EMatchState.None)
            {
                ReturnToLobby();
            }
        }

        private void OnGameConfiguration(byte[] aBytes)
        {
            var lConfig = new SGameConfiguration(Lobby?.Configuration ?? CommunicationModule.LastReceivedGameConfiguration);
            lConfig.SetConfigFlags(aBytes[1]);
            CommunicationModule.LastReceivedGameConfiguration = lConfig;
            if (Lobby == null || Lobby.MasterPlayer.IsLocal())
                return;
            Lobby.SetConfiguration(lConfig);
            if (Lobby.CarSpeed != (EControlSpeed)(aBytes[3] - 48))
                Lobby.SetCarSpeed((EControlSpeed)(aBytes[3] - 48));
        }

        /// <summary>
        /// The car's warnings, this player's slot and team, and who is in the room.
        /// </summary>
        private void OnLobbyEvent(byte[] aBytes)
        {
            var lWarnings = (ELobbyWarning)aBytes[1];
            bool lGoalsChanged = ((lWarnings ^ LobbyWarnings) & GOAL_WARNINGS) != 0;
            LobbyWarnings = lWarnings;
            if (aBytes[2] != 0)
            {
                LocalPlayer.PlayerSlotId = (EPlayerSlotId)aBytes[2];
                LocalPlayer.Team = Lobby.TeamOf(LocalPlayer.PlayerSlotId);
            }
            Lobby?.SetSlots((EPlayerSlotId)aBytes[3], LocalPlayer, mCarIcons);
            if (lGoalsChanged)
                EventManager.Instance.Dispatch(EGlobalEvent.OnGoalConnectionStateChanged, !lWarnings.AnyOfFlag(GOAL_WARNINGS));
        }

        private void OnMessage(byte[] aBytes)
        {
            if (Lobby == null)
                return;
            byte[] lMessage = aBytes.Skip(2).ToArray();
            switch ((EMessageType)lMessage[0])
            {
                case EMessageType.PlayerReady:
                    var lReady = new PlayerReadyMessage();
                    lReady.FromBytes(lMessage);
                    Player lPlayer = Lobby.GetPlayer(lReady.ReadyPlayersSlotId);
                    if (lPlayer == null || lPlayer.IsReady)
                        return;
                    lPlayer.IsReady = true;
                    Lobby.PlayerReadyChanged.Invoke(lPlayer, true);
                    DispatchAllPlayerReady();
                    break;
                case EMessageType.MatchOptionChanged:
                    var lOption = new MatchOptionChangedMessage();
                    lOption.FromBytes(lMessage);
                    if (!Lobby.MasterPlayer.IsLocal())
                        Lobby.SetCarSpeed(lOption.CarSpeedOption);
                    break;
            }
        }

        #endregion

        private void Send(RobotCommand aCommand)
        {
            DeviceManager.Instance.ConnectedDevice?.Robot?.SendCommand(aCommand);
        }

        private void SendMessage(GameMessage aMessage)
        {
            Send(new MessageCommand_Packet10 { TargetSlotId = EPlayerSlotId.All, MessageBytes = aMessage.GetBytes() });
        }

        /// <summary>
        /// Scans and lists the cars found. The car picked last connects by itself when found; the
        /// callback gets the address of the car connected to, or null when none was picked. With
        /// Bluetooth off, the player is asked to switch it on, and the scan goes on once it is.
        /// </summary>
        public void ScanForCarToConnect(Action<string> aCallback = null)
        {
            if (DeviceManager.Instance.IsConnectingOrConnected)
                return;
            if (!DeviceManager.Instance.IsBluetoothEnabled())
            {
                DeviceManager.Instance.BluetoothEnabled -= mScanWhenBluetoothEnabled;
                mScanWhenBluetoothEnabled = () =>
                {
                    DeviceManager.Instance.BluetoothEnabled -= mScanWhenBluetoothEnabled;
                    ScanForCarToConnect(aCallback);
                };
                DeviceManager.Instance.BluetoothEnabled += mScanWhenBluetoothEnabled;
                PopupHelper.PromptEnableRequiredFeaturePopup(EPlatformFeature.Bluetooth, () => NativeBridge.Instance.OpenSystemSettings(ESystemSettingsSection.Bluetooth));
                return;
            }
            DeviceManager.Instance.AutoConnectAddress = SaveManager.Instance.GetUserSave().LastCarAddress;
            DeviceManager.Instance.ScanForDevices(SCAN_TIMEOUT);
            OpenDeviceScanResults(true, aCallback);
        }

        /// <summary>
        /// Shows the cars found so far and those found next. The car picked is connected to, and
        /// is the one to connect to by itself when lost, and next time, as the save keeps it.
        /// </summary>
        public void OpenDeviceScanResults(bool aIsNewScan, Action<string> aCallback = null)
        {
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Popup_CarConnectSelection, new CarConnectSelectionPopup.SPopupConfig
            {
                mResultCallback = aAddress =>
                {
                    if (!string.IsNullOrEmpty(aAddress))
                    {
                        if (!DeviceManager.Instance.IsConnectingOrConnected)
                            DeviceManager.Instance.ConnectTo(aAddress);
                        DeviceManager.Instance.AutoConnectAddress = aAddress;
                        SaveManager.Instance.GetUserSave().LastCarAddress = aAddress;
                        SaveManager.Instance.Save();
                    }
                    aCallback?.Invoke(aAddress);
                },
            });
        }
    }
}
