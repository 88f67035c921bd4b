using UnityEngine;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// The training challenges.
    /// </summary>
    public class SOChallengeConfiguration : ScriptableObject
    {
        public enum EChallenge
        {
            Challenge1,
        }
    }
}
