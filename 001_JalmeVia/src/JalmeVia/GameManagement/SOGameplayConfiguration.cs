using System;
using UnityEngine;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// The tuning of a game: how long to wait for the car's answers, the countdowns and pauses,
    /// the boost and the smallest joystick movement that drives.
    /// </summary>
    public class SOGameplayConfiguration : ScriptableObject
    {
        [Serializable]
        public class SNetworkConfig
        {
            /// <summary>
            /// Seconds to wait for a lobby warning before the lobby counts as created or joined.
            /// </summary>
            public float m_MaximumLobbyResponseTime;
        }

        [Serializable]
        public class STrainingGameConfig
        {
            public float m_DefaultStartCountdown;
            public float m_TimeToWaitOnGoalScore;
        }

        [Serializable]
        public class SMultiplayerGameConfig
        {
            public float m_TimeToWaitOnGoalScore;
            public int m_MaximumGoalScore;
        }

        [Serializable]
        public class SBoostConfig
        {
            public float m_SpeedScaleFactor;
        }

        [Serializable]
        public struct SCooldownConfig
        {
            public float m_InitialCooldownTime;
            public float m_CooldownTime;
            public float m_TimeToEmpty;
        }

        public SNetworkConfig NetworkConfig = new SNetworkConfig();
        public STrainingGameConfig TrainingGameConfig = new STrainingGameConfig();
        public SMultiplayerGameConfig MultiplayerGameConfig = new SMultiplayerGameConfig();
        public SBoostConfig BoostConfig = new SBoostConfig();
        public SCooldownConfig BoostCooldown;
        public float MinimumMovementValue;
    }
}
