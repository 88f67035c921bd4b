/*
 * Shows the current control speed as a localized label and steps it on each button press. Setting
 * Value from code only updates the label. The click handler works out the next value, sets it
 * through Value, and then raises onValueChanged with it.
 */
using JalmeVia.Bluetooth.Controllers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// The car's speed, stepped slow, normal, fast and round again by its button; only the
    /// player's choice is reported.
    /// </summary>
    public class SpeedScaleSelector : MonoBehaviour
    {
        public UnityEvent<EControlSpeed> onValueChanged = new UnityEvent<EControlSpeed>();

        [SerializeField] private Button m_BtnSpeed;
        [SerializeField] private TMPro.TextMeshProUGUI m_TxtSpeed;

        private EControlSpeed mValue;

        public EControlSpeed Value
        {
            get { return mValue; }
            set
            {
                mValue = value;
                // Unknown has no label of its own, so it uses Normal's key. The key is the fixed
                // prefix followed by the enum member's name.
                m_TxtSpeed.text = I2.Loc.ScriptLocalization.Get("CONTENT/LOBBY/Options/Speed" + (value == EControlSpeed.Unknown ? EControlSpeed.Normal : value));
            }
        }

        private void Awake()
        {
            m_BtnSpeed.onClick.AddListener(() =>
            {
                // Adding 1 and taking modulo 3 wraps the last step back to 0. For example, from 2
                // it gives 3 % 3 = 0. For any non-negative current value, the result falls in 0 to
                // 2.
                Value = (EControlSpeed)(((int)mValue + 1) % 3);
                onValueChanged.Invoke(mValue);
            });
        }
    }
}
