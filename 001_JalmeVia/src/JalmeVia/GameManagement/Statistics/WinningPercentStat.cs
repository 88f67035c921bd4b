/*
 * Reports the fraction of saved matches that were won. It has an empty name id and is hidden from
 * the profile stats.
 */
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class WinningPercentStat : PlayerStat
    {
        private UserSave mUserSave;

        public WinningPercentStat() : base(EStatValueType.Number, string.Empty, false)
        {
            // EMPTY
        }

        public override float GetValue()
        {
            if(mUserSave.Statistics.TotalMatchesPlayed == 0)
            {
                return 0.0f;
            }
            // This is a ratio, not a percentage: 3 wins in 4 matches gives 0.75, and no matches
            // gives 0.
            return mUserSave.Statistics.TotalMatchesWon / (float)mUserSave.Statistics.TotalMatchesPlayed;
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
        }
    }
}
