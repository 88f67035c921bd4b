/*
 * Reports the best saved training score for the challenge and time limit currently set on the
 * shared training listener, and is hidden from the profile stats.
 */
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class BestTrainingScoreStat : PlayerStat
    {
        private UserSave mUserSave;
        
        public BestTrainingScoreStat()
            : base(EStatValueType.Number, "CONTENT/PlayerStat/BestTrainingScore", false)
        {
            // EMPTY
        }

        public override float GetValue()
        {
            // The value follows the listener's current challenge and time limit, so it changes as
            // soon as SetCurrentChallenge is called.
            return mUserSave.Statistics.GetBestTrainingScore(TrainingScoreStatListener.Default.CurrentChallengeId, TrainingScoreStatListener.Default.CurrentTimeLimit);
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            TrainingScoreStatListener.Default.Initialize();
        }
    }
}
