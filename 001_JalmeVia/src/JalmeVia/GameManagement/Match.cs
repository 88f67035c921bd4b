using System;
using JalmeVia.GameManagement.Communications;
using JalmeVia.GameManagement.Extensions;
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// How a game is played: its mode and the options of that mode. A class, copied with its
    /// copy constructor.
    /// </summary>
    [Serializable]
    public class SGameConfiguration
    {
        public EGameMode mMode;
        public SMultiplayerConfiguration mMultiplayerConfiguration = new SMultiplayerConfiguration();
        public STrainingConfiguration mTrainingConfiguration = new STrainingConfiguration();

        public SGameConfiguration()
        {
        }

        public SGameConfiguration(SGameConfiguration aOther)
        {
            mMode = aOther.mMode;
            mMultiplayerConfiguration = new SMultiplayerConfiguration
            {
                mMatchMode = aOther.mMultiplayerConfiguration.mMatchMode,
                mTimedGameTime = aOther.mMultiplayerConfiguration.mTimedGameTime,
                mGoalsToReach = aOther.mMultiplayerConfiguration.mGoalsToReach,
            };
            mTrainingConfiguration = new STrainingConfiguration
            {
                mTrainingMode = aOther.mTrainingConfiguration.mTrainingMode,
                mTrainingTime = aOther.mTrainingConfiguration.mTrainingTime,
            };
        }
    }

    [Serializable]
    public class SMultiplayerConfiguration
    {
        public EMatchMode mMatchMode;

        /// <summary>
        /// In seconds, for a timed game.
        /// </summary>
        public float mTimedGameTime;

        /// <summary>
        /// For a best-of game.
        /// </summary>
        public int mGoalsToReach;
    }

    [Serializable]
    public class STrainingConfiguration
    {
        public ETrainingMode mTrainingMode;

        /// <summary>
        /// In seconds; 0 for no time limit.
        /// </summary>
        public float mTrainingTime;
    }

    /// <summary>
    /// The configuration a mode starts with.
    /// </summary>
    public class SODefaultGameConfiguration : ScriptableObject
    {
        public SGameConfiguration Config = new SGameConfiguration();
    }

    /// <summary>
    /// One game played by a lobby: None, Ready, Starting, Running and Paused in turn, then Ended.
    /// The scores and, for a guest, the timers come from the car's game info.
    /// </summary>
    public class Match
    {
        private EMatchState mState;
        private bool mTimersUpdated;

        public Lobby Lobby { get; private set; }
        public SGameTimers GameTimers { get; private set; } = new SGameTimers();

        /// <summary>
        /// Blue scores into goal B, orange into goal A.
        /// </summary>
        public int BlueScore { get; private set; }
        public int OrangeScore { get; private set; }
        public bool InOvertime { get; internal set; }
        public bool IsGameplayReady { get; set; }
        public bool ScoresEdited { get; set; }

        /// <summary>
        /// Ready to play; without a lobby, the None state of no match.
        /// </summary>
        public Match(Lobby aLobby)
        {
            Lobby = aLobby;
            mState = aLobby == null ? EMatchState.None : EMatchState.Ready;
        }

        public EMatchState GetState()
        {
            return mState;
        }

        internal void SetStarting()
        {
            mState = EMatchState.Starting;
        }

        public void Start()
        {
            if (mState == EMatchState.Ended)
                return;
            if (mState != EMatchState.Paused)
                EventManager.Instance.Dispatch(EGlobalEvent.OnGameStarted);
            mState = EMatchState.Running;
        }

        public void Pause()
        {
            if (mState != EMatchState.Ended)
                mState = EMatchState.Paused;
        }

        /// <summary>
        /// Ends once, finished or left, and says so with OnGameEnding.
        /// </summary>
        public void End(bool aFinished)
        {
            if (mState == EMatchState.Ended)
                return;
            mState = EMatchState.Ended;
            EventManager.Instance.Dispatch(EGlobalEvent.OnGameEnding, this, aFinished);
        }

        public void UpdateFromGameInfo()
        {
            GameInfo lInfo = GameManager.Instance.CommunicationModule.LastReceivedGameInfo;
            BlueScore = lInfo.ScoreB;
            OrangeScore = lInfo.ScoreA;
        }

        /// <summary>
        /// A guest takes the host's time from the car's game info.
        /// </summary>
        internal void SetTimeFromGameInfo(int aSeconds)
        {
            GameTimers.RemainingTime = aSeconds;
            mTimersUpdated = true;
        }

        /// <summary>
        /// True once after each time received.
        /// </summary>
        public bool ShouldSynchronizeGameTimers()
        {
            bool lUpdated = mTimersUpdated;
            mTimersUpdated = false;
            return lUpdated;
        }

        public bool AnyTeamHasReachedGoalsToWin()
        {
            SMultiplayerConfiguration lConfig = Lobby.Configuration.mMultiplayerConfiguration;
            return Lobby.Configuration.IsMultiplayer() && lConfig.mMatchMode == EMatchMode.BestOf && Math.Max(BlueScore, OrangeScore) >= lConfig.mGoalsToReach;
        }

        public GameResult ToGameResult()
        {
            ETeam lTeam = GameManager.Instance.LocalPlayer.Team;
            int lScore = lTeam == ETeam.Orange ? OrangeScore : BlueScore;
            if (Lobby.Configuration.IsTraining())
                return new TrainingResult { Goals = lScore, PlayerScore = lScore, GameConfiguration = Lobby.Configuration };
            ETeam lWinner = BlueScore > OrangeScore ? ETeam.Blue : OrangeScore > BlueScore ? ETeam.Orange : ETeam.None;
            return new MatchResult { PlayerScore = lScore, BlueScore = BlueScore, OrangeScore = OrangeScore, PlayerTeam = lTeam, WinnerTeam = lWinner, IsWinner = lWinner == lTeam, GameConfiguration = Lobby.Configuration };
        }
    }

    /// <summary>
    /// How a game ended for the local player.
    /// </summary>
    public class GameResult
    {
        public int PlayerScore { get; set; }
        public SGameConfiguration GameConfiguration { get; set; }
    }

    public class MatchResult : GameResult
    {
        public ETeam PlayerTeam { get; set; }
        public ETeam WinnerTeam { get; set; } = ETeam.None;
        public int BlueScore { get; set; }
        public int OrangeScore { get; set; }
        public bool IsWinner { get; set; }
    }

    public class TrainingResult : GameResult
    {
        public int Goals { get; set; }
    }
}
