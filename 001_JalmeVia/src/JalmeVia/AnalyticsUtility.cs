using System.Collections.Generic;
using UnityEngine;

namespace JalmeVia
{
    /// <summary>
    /// What the analytics events measure: durations, each kept under the key that started it.
    /// </summary>
    public static class AnalyticsUtility
    {
        private static readonly Dictionary<object, float> mStartTimes = new Dictionary<object, float>();

        public static void TrackDuration(TDEvents aEvent)
        {
            mStartTimes[aEvent] = Time.realtimeSinceStartup;
        }

        public static void TrackDuration(Bluetooth.Controllers.EControlSpeed aSpeed)
        {
            mStartTimes[aSpeed] = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Seconds since the key's tracking started; 0 if it never did.
        /// </summary>
        public static float GetTrackedDuration(TDEvents aEvent)
        {
            return Elapsed(aEvent);
        }

        public static float GetTrackedDuration(Bluetooth.Controllers.EControlSpeed aSpeed)
        {
            return Elapsed(aSpeed);
        }

        private static float Elapsed(object aKey)
        {
            return mStartTimes.TryGetValue(aKey, out float lStart) ? Time.realtimeSinceStartup - lStart : 0f;
        }
    }
}
