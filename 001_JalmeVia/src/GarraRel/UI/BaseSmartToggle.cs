using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarraRel.UI
{
    public abstract class BaseSmartToggle<T> : Toggle
    {

        protected override void Awake()
        {
            base.Awake();
            onValueChanged.AddListener(OnValueChanged);
        }

        protected override void OnDestroy()
        {
            onValueChanged.RemoveListener(OnValueChanged);
        }

        /// <summary>
        /// Replaces the Toggle click handling. Only left, active, interactable clicks flip the
        /// value.
        /// </summary>
        public override void OnPointerClick(PointerEventData aEventData)
        {
            if (aEventData.button != PointerEventData.InputButton.Left)
                return;

            if (!IsActive() || !IsInteractable())
                return;

            var lCurrentValue = isOn;

            // Flip before raising the event, to allow the user to chose whether they want to listen to the event or OnValueChanged()
            isOn = !isOn;

            // OnUserValueChanged runs only for clicks; OnValueChanged also runs for changes made
            // in code.
            if (lCurrentValue != isOn)
                OnUserValueChanged(isOn);
        }

        protected virtual void OnUserValueChanged(bool aIsOn)
        {
        }

        protected virtual void OnValueChanged(bool aIsOn)
        {
        }
    }
}
