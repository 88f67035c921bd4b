/*
 * Defines a fixed set of analytics events as named instances, each carrying the string sent as
 * event_name and a flag that decides whether TDAnalytics records it. The private constructor keeps
 * the set closed to these static fields.
 */
namespace JalmeVia
{
    public class TDEvents
    {
        /// <summary>
        /// Tracking defaults to on; passing false makes the TDEvents overloads of
        /// TDAnalytics.AddEvent drop the event.
        /// </summary>
        private TDEvents(string aName, bool aTrackingEnabled = true)
        {
            Name = aName;
            TrackingEnabled = aTrackingEnabled;
        }

        public readonly string Name;
        public readonly bool TrackingEnabled;

        public static readonly TDEvents NAVIGATION = new TDEvents("navigation");

        //Standardized events
        public static readonly TDEvents ASSEMBLY_VIDEO_VIEW = new TDEvents("assembly_video_view");

        /// <summary>
        /// These selection and score events have tracking off, so the TDEvents overloads never send
        /// them, though a caller can still send the same name as a plain string.
        /// </summary>
        public static readonly TDEvents FIRST_AVATAR_SELECTED = new TDEvents("first_avatar_selected", false);
        public static readonly TDEvents AVATAR_SELECTED = new TDEvents("avatar_selected", false);

        public static readonly TDEvents CAR_SELECTED = new TDEvents("car_selected", false);

        public static readonly TDEvents CELEBRATION_MOVE_SELECTED = new TDEvents("celebration_move_selected", false);

        public static readonly TDEvents CONTROLS_SELECTED = new TDEvents("controls_selected", false);

        public static readonly TDEvents CAR_SPEED_PLAYED = new TDEvents("car_speed_played", false);

        public static readonly TDEvents GAME_START = new TDEvents("game_start");
        public static readonly TDEvents GAME_END = new TDEvents("game_end");
        public static readonly TDEvents SCORES_EDITED = new TDEvents("scores_edited", false);

        //Day-Zero OTA
        public static readonly TDEvents DAY_ZERO_OTA_STARTED = new TDEvents("day_zero_ota_started");
        public static readonly TDEvents DAY_ZERO_OTA_COMPLETED = new TDEvents("day_zero_ota_completed");
        public static readonly TDEvents DAY_ZERO_OTA_FAILED = new TDEvents("day_zero_ota_failed");

    }
}
