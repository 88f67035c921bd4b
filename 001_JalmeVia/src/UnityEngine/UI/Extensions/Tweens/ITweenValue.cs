namespace UnityEngine.UI.Extensions.Tweens
{
    /// <summary>
    /// Same members as GarraRel.UI.ITweenValue plus Finished; the two are unrelated types.
    /// </summary>
    interface ITweenValue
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

        void Finished();
    }
}
