using UnityEngine.Events;

namespace GarraRel.UI
{
    /// <summary>
    /// A toggle that tells a user's click apart from a change made in code.
    /// </summary>
    public class SmartToggle : BaseSmartToggle<EButtonId>
    {
        public class UserValueChangedEvent : UnityEvent<bool>
        {
        }

        public readonly UserValueChangedEvent onUserValueChanged = new UserValueChangedEvent();

        protected override void OnUserValueChanged(bool aIsOn)
        {
            onUserValueChanged.Invoke(aIsOn);
        }
    }
}
