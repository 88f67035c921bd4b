/*
 * Counts finished multiplayer games in the user save and reports the count. It has an empty name
 * id and is hidden from the profile stats. The average-goals, wins and winning-ratio stats read
 * the saved count it increments.
 */
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class TotalMatchesPlayedStat : PlayerStat
    {
        private UserSave mUserSave;

        public TotalMatchesPlayedStat()
            : base(EStatValueType.Number, string.Empty, false)
        {
            // EMPTY
        }

        public override float GetValue()
        {
            return mUserSave.Statistics.TotalMatchesPlayed;
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
        }

        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // Abandoned games and non-multiplayer modes leave the count alone.
            if(!aFinished || aMatch.Lobby.Configuration.mMode != EGameMode.Multiplayer)
            {
                return;
            }
            mUserSave.Statistics.TotalMatchesPlayed++;
        }
    }
}
