/*
 * Holds the string keys used as field names for event parameters, grouped by comment into car,
 * game config, avatar, controls, navigation, time spent, team, score edits and errors. Every value
 * is its constant's name in lower case; for example, CAR_ID is "car_id". Because these are const,
 * their values are compiled into each caller, so changing a value requires rebuilding the callers.
 */
namespace JalmeVia
{
    public static class TDEventFields
    {

        #region Parameters
        // Car
        public const string CAR_ID                          = "car_id";
        public const string BATTERY_LEVEL                   = "battery_level";
        public const string ASSEMBLY_VIDEO_VIEW_SKIP        = "assembly_video_view_skip";

        // Game config
        public const string GAME_MODE                       = "game_mode";
        /// <summary>
        /// Keys for the time, goal count and speed settings of a configured game.
        /// </summary>
        public const string GAME_CONFIG_TIME                = "game_config_time";
        public const string GAME_CONFIG_GOALS               = "game_config_goals";
        public const string GAME_CONFIG_SPEED               = "game_config_speed";
        public const string BLUE_PLAYER_COUNT               = "blue_player_count";
        public const string ORANGE_PLAYER_COUNT             = "orange_player_count";        
        /// <summary>
        /// Final score per team, alongside the two player counts above.
        /// </summary>
        public const string END_BLUE_TEAM_SCORE             = "end_blue_team_score";
        public const string END_ORANGE_TEAM_SCORE           = "end_orange_team_score";
        public const string GAME_WAS_CANCELED               = "game_was_canceled";
        
        // Avatar
        public const string AVATAR_ID                       = "avatar_id";
        public const string CELEBRATION_MOVE_ID             = "celebration_move_id";

        // Controls
        public const string CONTROLS_ID                     = "controls_id";

        // Navigation
        public const string NAVIGATE_TO                     = "navigate_to";
        /// <summary>
        /// Pairs with NAVIGATE_TO to give both ends of a navigation.
        /// </summary>
        public const string NAVIGATE_FROM                   = "navigate_from";

        // Time spent
        public const string TIME_SPENT                      = "time_spent";

        // Player Team
        public const string PLAYER_TEAM                     = "player_team";
                
        //scores edited
        public const string SCORES_EDITED                   = "scores_edited";
        /// <summary>
        /// Original and new scores have separate keys per team, so one edit can carry before and
        /// after values for both teams.
        /// </summary>
        public const string EDIT_ORIGINAL_SCORE_BLUE        = "edit_original_score_blue";
        public const string EDIT_ORIGINAL_SCORE_ORANGE      = "edit_original_score_orange";
        public const string EDIT_NEW_SCORE_BLUE             = "edit_new_score_blue";
        public const string EDIT_NEW_SCORE_ORANGE           = "edit_new_score_orange";

        /// <summary>
        /// A single error key with no group of its own.
        /// </summary>
        public const string ERROR_CODE                      = "error_code";

        #endregion
    }
}
