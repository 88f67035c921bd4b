/*
 * Records the goals of each finished training game under the challenge and time limit last passed
 * to SetCurrentChallenge, then saves the user data. The training score stats read the same
 * challenge and time limit from the shared Default instance to pick which saved results to report.
 */
using ToolkitEvent;

namespace JalmeVia.GameManagement.Statistics
{
    public class TrainingScoreStatListener
    {
        public static readonly TrainingScoreStatListener Default = new TrainingScoreStatListener();

        /// <summary>
        /// The flag is static, so the guard applies across all instances: only the first Initialize
        /// call subscribes to the game-ended event.
        /// </summary>
        private static bool mIsInitialized;

        public SOChallengeConfiguration.EChallenge CurrentChallengeId
        {
            get
            {
                return mCurrentChallengeId;
            }
        }

        public float CurrentTimeLimit
        {
            get
            {
                return mCurrentTimeLimit;
            }
        }

        private SOChallengeConfiguration.EChallenge mCurrentChallengeId;
        private float mCurrentTimeLimit;
        private UserSave mUserSave;
        
        public void Initialize()
        {
            if(mIsInitialized)
            {
                return;
            }
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
            mIsInitialized = true;
        }

        /// <summary>
        /// Call this before a training game ends, or its result is filed under the previous
        /// challenge and time limit.
        /// </summary>
        public void SetCurrentChallenge(SOChallengeConfiguration.EChallenge aChallengeId, float aTimeLimit)
        {
            mCurrentChallengeId = aChallengeId;
            mCurrentTimeLimit = aTimeLimit;
        }

        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // Unfinished games and any mode other than training are ignored.
            if(!aFinished || aMatch.Lobby.Configuration.mMode != EGameMode.Training)
            {
                return;
            }
            mUserSave.Statistics.AddTrainingResult(mCurrentChallengeId, mCurrentTimeLimit, ((TrainingResult)aResult).Goals);
            // The user data is saved straight after each training result is added.
            GarraRel.Save.SaveManager.Instance.Save();
        }
    }
}
