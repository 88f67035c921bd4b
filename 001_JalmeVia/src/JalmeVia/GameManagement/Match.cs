using System;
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
    /// The players gathered for a game and the configuration they play.
    /// </summary>
    public class Lobby
    {
        public SGameConfiguration Configuration { get; private set; }

        public Lobby(SGameConfiguration aConfiguration)
        {
            Configuration = aConfiguration;
        }
    }

    /// <summary>
    /// One game played by a lobby.
    /// </summary>
    public class Match
    {
        public Lobby Lobby { get; private set; }

        public Match(Lobby aLobby)
        {
            Lobby = aLobby;
        }
    }

    /// <summary>
    /// How a game ended for the local player.
    /// </summary>
    public class GameResult
    {
        public int PlayerScore { get; set; }
    }

    public class MatchResult : GameResult
    {
        public ETeam PlayerTeam { get; set; }
        public bool IsWinner { get; set; }
    }

    public class TrainingResult : GameResult
    {
        public int Goals { get; set; }
    }
}
