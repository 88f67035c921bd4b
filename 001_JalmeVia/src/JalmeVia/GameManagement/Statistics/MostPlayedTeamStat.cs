/*
 * Counts which team the player was on in each finished multiplayer game and reports the team used
 * more often. The counts live in the user save, which Initialize fetches while subscribing to the
 * game-ended event.
 */
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.GameManagement.Statistics
{
    public class MostPlayedTeamStat : PlayerStat
    {
        private UserSave mUserSave;

        public MostPlayedTeamStat()
            : base(EStatValueType.Team, "CONTENT/PlayerStat/MostPlayedTeam")
        {
            // EMPTY
        }

        /// <summary>
        /// Returns the team as its value: None when no team has been used yet, Orange when orange
        /// leads, and Blue when blue leads or the counts are tied.
        /// </summary>
        public override float GetValue()
        {
            if(mUserSave.Statistics.TotalOrangeTeamUseCount + mUserSave.Statistics.TotalBlueTeamUseCount == 0)
            {
                return (float)ETeam.None;
            }
            else if(mUserSave.Statistics.TotalOrangeTeamUseCount > mUserSave.Statistics.TotalBlueTeamUseCount)
            {
                return (float)ETeam.Orange;
            }
            return (float)ETeam.Blue;
        }

        protected override void Initialize()
        {
            mUserSave = GarraRel.Save.SaveManager.Instance.GetUserSave();
            // This subscribes only once per stat type, because Register only initializes a type
            // that is not already registered.
            EventManager.Instance.AddListener<bool, Match, GameResult>(EGlobalEvent.OnGameEnded, OnGameEnded);
        }

        private void OnGameEnded(bool aFinished, Match aMatch, GameResult aResult)
        {
            // Unfinished games, and any mode other than multiplayer, leave the counts unchanged.
            if(!aFinished || aMatch.Lobby.Configuration.mMode != EGameMode.Multiplayer)
            {
                return;
            }
            // In multiplayer the result is treated as a MatchResult, and the cast throws if it is
            // some other result type.
            MatchResult matchResult = (MatchResult)aResult;
            // Teams other than Blue and Orange are not counted.
            switch (matchResult.PlayerTeam)
            {
                case ETeam.Blue:
                    mUserSave.Statistics.TotalBlueTeamUseCount++;
                    break;
                case ETeam.Orange:
                    mUserSave.Statistics.TotalOrangeTeamUseCount++;
                    break;
            }
        }
    }
}
