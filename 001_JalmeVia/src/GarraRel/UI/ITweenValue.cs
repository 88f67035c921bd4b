/*
 * Contract for a value that a tween drives by completion percentage, with a duration, time-scale
 * handling and target validation.
 */
using UnityEngine;

namespace GarraRel.UI
{
    public interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale
        {
            get;
        }

        float duration
        {
            get;
        }

        // for validating values
        bool ValidTarget();
    }
}
