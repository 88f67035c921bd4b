/*
 * Adds the player's score from each finished multiplayer game to the saved goal total, and reports
 * that total.
 */
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class TotalGoalsScoredStat : PlayerStat
    {
        private UserSave mUserSave;

        public TotalGoalsScoredStat()
            : base(EStatValueType.Number, "CONTENT/PlayerStat/TotalGoals")
        {
            // EMPTY
        }

        public override float GetValue()
        {
            return mUserSave.Statistics.TotalGoalsScored;
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
        }

        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // Unfinished games and other modes add nothing.
            if(!aFinished || aMatch.Lobby.Configuration.mMode != EGameMode.Multiplayer)
            {
                return;
            }
            // Each counted game adds its PlayerScore, so a result of 3 raises a total of 10 to 13.
            mUserSave.Statistics.TotalGoalsScored += aResult.PlayerScore;
        }
    }
}
