using System;
using UnityEngine;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// The training challenges: each one's mode, texts, time limits in seconds (none for open
    /// play) and pictures.
    /// </summary>
    public class SOChallengeConfiguration : ScriptableObject
    {
        public enum EChallenge
        {
            Challenge1,
            Challenge2,
        }

        [Serializable]
        public struct SChallengeConfig
        {
            public EChallenge id;
            public ETrainingMode mode;
            public string nameLocId;
            public string descLocId;
            public float[] timeLimits;
            public Sprite imageBlueCar;
            public Sprite imageOrangeCar;
        }

        /// <summary>
        /// The challenge started last, reselected when the training screen opens again.
        /// </summary>
        public static SChallengeConfig? CurrentChallengeInfo { get; set; }

        [SerializeField]
        private SChallengeConfig[] m_Challenges = new SChallengeConfig[0];

        public SChallengeConfig[] GetChallengeConfigs()
        {
            return m_Challenges;
        }
    }
}
