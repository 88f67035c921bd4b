/*
 * Counts RemainingTime down each frame while started and shows it rounded up. At zero it hides the
 * text, stops, and raises CountdownEnded once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// The seconds before play starts, shown whole; says when they are over.
    /// </summary>
    public class CountdownBehavior : MonoBehaviour
    {
        public UnityEvent CountdownEnded = new UnityEvent();

        [SerializeField] private TMPro.TextMeshProUGUI m_TxtCountdown;

        public bool IsStarted { get; private set; }
        public float RemainingTime { get; private set; }

        private void Update()
        {
            if (!IsStarted)
                return;
            RemainingTime -= Time.deltaTime;
            if (RemainingTime > 0f)
            {
                // Rounded up, so 2.3 seconds left shows 3 and the last second shows 1, never 0.
                m_TxtCountdown.text = ((int)System.Math.Ceiling(RemainingTime)).ToString();
                return;
            }
            // Hiding first clears IsStarted, so the event fires once and listeners can start a new
            // countdown.
            HideCountdown();
            CountdownEnded.Invoke();
        }

        public void StartCountdown(float aTime)
        {
            IsStarted = true;
            m_TxtCountdown.gameObject.SetActive(true);
            SetCountdownTime(aTime);
        }

        /// <summary>
        /// Can change the time of a running countdown without restarting it.
        /// </summary>
        public void SetCountdownTime(float aTime)
        {
            RemainingTime = aTime;
            m_TxtCountdown.text = ((int)System.Math.Ceiling(aTime)).ToString();
        }

        public void HideCountdown()
        {
            IsStarted = false;
            RemainingTime = 0f;
            m_TxtCountdown.gameObject.SetActive(false);
        }
    }
}
