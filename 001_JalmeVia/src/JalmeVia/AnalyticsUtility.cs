using System.Collections.Generic;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using UnityEngine;

namespace JalmeVia
{
    /// <summary>
    /// What the analytics events measure: durations, each kept under the key that started it, an
    /// event or a control speed.
    /// </summary>
    public static class AnalyticsUtility
    {
        private static readonly Dictionary<object, float> mStartTimes = new Dictionary<object, float>();

        public static void TrackDuration(object aKey)
        {
            mStartTimes[aKey] = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Seconds since the key's tracking started; 0 if it never did.
        /// </summary>
        public static float GetTrackedDuration(object aKey)
        {
            return mStartTimes.TryGetValue(aKey, out float lStart) ? Time.realtimeSinceStartup - lStart : 0f;
        }

        /// <summary>
        /// GAME_START with the game's configuration and teams; the game's duration starts.
        /// </summary>
        public static void TrackGameStarted(LocalPlayer aPlayer, Match aMatch)
        {
            TrackDuration(aMatch);
            TD.TDAnalytics.AddEvent(TDEvents.GAME_START, GameFields(aPlayer, aMatch));
        }

        /// <summary>
        /// GAME_END with the same fields, the final scores, whether the scores were edited, how
        /// long the game lasted and whether it was left before its end.
        /// </summary>
        public static void TrackGamePlayed(LocalPlayer aPlayer, Match aMatch, GameResult aResult, bool aCanceled = false)
        {
            List<KeyValuePair<string, object>> lFields = GameFields(aPlayer, aMatch);
            lFields.Add(TD.EventParam.Of(TDEventFields.END_BLUE_TEAM_SCORE, aMatch.BlueScore));
            lFields.Add(TD.EventParam.Of(TDEventFields.END_ORANGE_TEAM_SCORE, aMatch.OrangeScore));
            lFields.Add(TD.EventParam.Of(TDEventFields.SCORES_EDITED, aMatch.ScoresEdited));
            lFields.Add(TD.EventParam.Of(TDEventFields.TIME_SPENT, GetTrackedDuration(aMatch)));
            lFields.Add(TD.EventParam.Of(TDEventFields.GAME_WAS_CANCELED, aCanceled));
            TD.TDAnalytics.AddEvent(TDEvents.GAME_END, lFields);
        }

        private static List<KeyValuePair<string, object>> GameFields(LocalPlayer aPlayer, Match aMatch)
        {
            SGameConfiguration lConfig = aMatch.Lobby.Configuration;
            return new List<KeyValuePair<string, object>>
            {
                TD.EventParam.Of(TDEventFields.GAME_MODE, lConfig.IsOpenPlay() ? ETrainingMode.OpenPlay.ToString() : lConfig.mMode.ToString()),
                TD.EventParam.Of(TDEventFields.GAME_CONFIG_TIME, lConfig.IsTraining() ? lConfig.mTrainingConfiguration.mTrainingTime : lConfig.mMultiplayerConfiguration.mTimedGameTime),
                TD.EventParam.Of(TDEventFields.GAME_CONFIG_GOALS, lConfig.mMultiplayerConfiguration.mGoalsToReach),
                TD.EventParam.Of(TDEventFields.GAME_CONFIG_SPEED, aMatch.Lobby.CarSpeed.ToString()),
                TD.EventParam.Of(TDEventFields.PLAYER_TEAM, aPlayer.Team.ToString()),
                TD.EventParam.Of(TDEventFields.BLUE_PLAYER_COUNT, aMatch.Lobby.Teams[0].Players.Count),
                TD.EventParam.Of(TDEventFields.ORANGE_PLAYER_COUNT, aMatch.Lobby.Teams[1].Players.Count),
            };
        }
    }
}
