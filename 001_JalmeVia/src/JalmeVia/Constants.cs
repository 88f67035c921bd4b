/*
 * String ids under CONTENT/LOBBY/Options for the minute, second and goals-to-reach format texts.
 */
namespace JalmeVia
{
    public static class Constants
    {
        public const string TIME_LIMIT_MIN_FORMAT_LOCID = "CONTENT/LOBBY/Options/TimeFormatMin";
        public const string TIME_LIMIT_SEC_FORMAT_LOCID = "CONTENT/LOBBY/Options/TimeFormatSec";
        public const string GOALS_TO_REACH_FORMAT_LOCID = "CONTENT/LOBBY/Options/GoalsFormat";
    }
}
