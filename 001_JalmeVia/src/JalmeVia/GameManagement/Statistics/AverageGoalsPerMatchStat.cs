/*
 * Reports the mean number of goals per match from the totals kept in the user save.
 */
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class AverageGoalsPerMatchStat : PlayerStat
    {
        private UserSave mUserSave;

        public AverageGoalsPerMatchStat()
            : base(EStatValueType.Number, "CONTENT/PlayerStat/AverageGoalsPerMatch")
        {
            // EMPTY
        }

        public override float GetValue()
        {
            // No matches yields 0 rather than a division by zero. Otherwise, 7 goals over 2
            // matches gives 3.5.
            if (mUserSave.Statistics.TotalMatchesPlayed == 0)
            {
                return 0.0f;
            }
            return mUserSave.Statistics.TotalGoalsScored / (float)mUserSave.Statistics.TotalMatchesPlayed;
        }

        protected override void Initialize()
        {
            // Runs from PlayerStat.Register, and GetValue needs it to have run first.
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
        }
    }
}
