using System.Collections.Generic;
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
    }
}
