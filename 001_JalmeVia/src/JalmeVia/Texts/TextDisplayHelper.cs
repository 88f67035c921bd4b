/*
 * Formats a number of seconds as minutes and zero-padded seconds, and splits seconds into hours,
 * minutes and seconds; fractions are dropped in both.
 */
using UnityEngine;

namespace JalmeVia.Texts {

    public class TextDisplayHelper {

        public TextDisplayHelper() { }

        /// <summary>
        /// For example, 125.7 is cut to 125, giving 2 minutes and 5 seconds, so "2:05".
        /// </summary>
        public static string FormatShortTime(float aTime) => SecondsToTime(aTime, COMPACT_SHORT_TIME_FORMAT);
        
        private static string SecondsToTime(float aTime, string aFormat)
        {
            int vMinutes = (int)aTime / 60;
            int vSeconds = (int)aTime % 60;
            // This is the total in milliseconds, not the remainder, and the compact format never
            // uses this third argument.
            int vMillisecond = (int)(aTime * 1000f);
            return string.Format(aFormat, vMinutes, vSeconds, vMillisecond);
        }

        public static void DecomposeSecondsToTimeParts(float aTimeSeconds, out int aHours, out int aMinutes, out int aSeconds)
        {
            aSeconds = (int)aTimeSeconds % 60;
            // For example, 3725 gives 5 seconds, 62 % 60 = 2 minutes and 1 hour.
            aMinutes = (int)aTimeSeconds / 60 % 60;
            aHours = (int)aTimeSeconds / 3600;
        }

        private const string COMPACT_SHORT_TIME_FORMAT = "{0:#0}:{1:00}";
    }
}
