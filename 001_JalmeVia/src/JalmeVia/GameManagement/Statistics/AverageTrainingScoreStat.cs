/*
 * Reports the average training score for the challenge and time limit last set on the shared
 * training listener, and stays out of the profile stats.
 */
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class AverageTrainingScoreStat : PlayerStat
    {
        private UserSave mUserSave;

        public AverageTrainingScoreStat()
            : base(EStatValueType.Number, "CONTENT/PlayerStat/AverageTrainingScore", false)
        {
            // EMPTY
        }

        public override float GetValue()
        {
            // Changing the listener's current challenge changes this result without any update
            // call.
            return mUserSave.Statistics.GetAverageTrainingScore(TrainingScoreStatListener.Default.CurrentChallengeId, TrainingScoreStatListener.Default.CurrentTimeLimit);
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            // The listener guards its own setup, so every training stat calling this shares one
            // event subscription.
            TrainingScoreStatListener.Default.Initialize();
        }
    }
}
