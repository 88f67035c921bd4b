/*
 * Counts its timers in Update: while active only the active time drains, otherwise the cooldown
 * drains. The button is interactable only when both are at zero. Pressing sets the active time,
 * and Deactivate then starts the full cooldown.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// The boost: usable after its initial cooldown, active for its time to empty once pressed,
    /// then cooling down again. It only counts, and can only be pressed, while enabled.
    /// </summary>
    public class BoostCooldownButton : MonoBehaviour
    {
        public float m_InitialCooldown;
        public float m_Cooldown;
        public float m_TimeToEmpty;

        public UnityEvent onActivated = new UnityEvent();
        public UnityEvent onDeactivated = new UnityEvent();

        [SerializeField] private Button m_Button;

        private bool mStarted;
        private float mCooldownLeft;
        private float mActiveLeft;

        private void Awake()
        {
            m_Button.onClick.AddListener(Activate);
        }

        private void Update()
        {
            // The initial cooldown is loaded on the first Update rather than in Awake.
            if (!mStarted)
            {
                mStarted = true;
                mCooldownLeft = m_InitialCooldown;
            }
            if (mActiveLeft > 0f)
            {
                mActiveLeft -= Time.deltaTime;
                if (mActiveLeft <= 0f)
                    Deactivate();
            }
            else if (mCooldownLeft > 0f)
            {
                mCooldownLeft -= Time.deltaTime;
            }
            m_Button.interactable = mActiveLeft <= 0f && mCooldownLeft <= 0f;
        }

        private void Activate()
        {
            // The click listener fires even when this component is disabled, so the enabled check
            // is what blocks presses then.
            if (!enabled || mActiveLeft > 0f || mCooldownLeft > 0f)
                return;
            mActiveLeft = m_TimeToEmpty;
            m_Button.interactable = false;
            onActivated.Invoke();
        }

        private void Deactivate()
        {
            mActiveLeft = 0f;
            // Example: with m_TimeToEmpty 3 and m_Cooldown 10, a press leaves the button unusable
            // for about 13 seconds.
            mCooldownLeft = m_Cooldown;
            onDeactivated.Invoke();
        }
    }
}
