/*
 * Counts wins in finished multiplayer games in the user save, and reports them.
 */
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class TotalWinsStat : PlayerStat
    {
        private UserSave mUserSave;

        public TotalWinsStat()
            : base(EStatValueType.Number, "CONTENT/PlayerStat/Wins")
        {
            // EMPTY
        }

        public override float GetValue()
        {
            // Reports 0 until a match has been counted, and after that the saved win count.
            if(mUserSave.Statistics.TotalMatchesPlayed == 0)
            {
                return 0.0f;
            }
            return mUserSave.Statistics.TotalMatchesWon;
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
        }

        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // Unfinished games and other modes add no win.
            if(!aFinished || aMatch.Lobby.Configuration.mMode != EGameMode.Multiplayer)
            {
                return;
            }
            // The result is cast to MatchResult, and only a result flagged as the winner adds a
            // win.
            if (((MatchResult)aResult).IsWinner)
            {
                mUserSave.Statistics.TotalMatchesWon++;
            }
        }
    }
}
