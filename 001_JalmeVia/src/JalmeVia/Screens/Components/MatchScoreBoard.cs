/*
 * Shows the current match's blue and orange scores, refreshed from the match on each goal event
 * rather than from the event's values. Its clock is moved by Update down toward zero or up from it
 * while running. SetupTimer picks the direction and start, StartTimer and StopTimer or PauseTimer
 * run and halt it, and SetTime shows a new value at once.
 */
using JalmeVia.GameManagement;
using ToolkitEvent;
using UnityEngine;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// The match's scores and clock: a countdown of the time left, or a timer counting up (best-of
    /// and overtime). The scores follow the goals as they are scored; the player's team colours it.
    /// </summary>
    public class MatchScoreBoard : MonoBehaviour
    {
        public enum TimerType
        {
            Countdown,
            Timer
        }

        [SerializeField] private TMPro.TextMeshProUGUI m_TxtTime;
        [SerializeField] private TMPro.TextMeshProUGUI m_TxtBlueScore;
        [SerializeField] private TMPro.TextMeshProUGUI m_TxtOrangeScore;
        [SerializeField] private GameObject m_Overtime;
        [SerializeField] private Animator m_Animator;

        private TimerType mTimerType;
        private float mTime;
        private bool mRunning;

        public float RemainingTime => mTime;

        private void Awake()
        {
            EventManager.Instance.AddListener<EGoal, int, bool>(EGlobalEvent.OnGoalScored, OnGoalScored);
        }

        private void Start()
        {
            // Called with placeholder arguments, which OnGoalScored ignores, to show the match's
            // score before any goal.
            OnGoalScored(EGoal.GoalA, 0, false);
        }

        private void OnDestroy()
        {
            // Removal is skipped when no event manager instance exists any more.
            if (EventManager.IsInstantiated)
                EventManager.Instance.RemoveListener<EGoal, int, bool>(EGlobalEvent.OnGoalScored, OnGoalScored);
        }

        private void Update()
        {
            if (!mRunning)
                return;
            // A countdown is clamped so it stops at 0 and never shows a negative time.
            mTime = mTimerType == TimerType.Countdown ? Mathf.Max(0f, mTime - Time.deltaTime) : mTime + Time.deltaTime;
            ShowTime();
        }

        public void SetPlayerTeam(ETeam aTeam)
        {
            // The team's enum value is passed as the animator's TeamColor integer.
            m_Animator.SetInteger("TeamColor", (int)aTeam);
        }

        public void SetTime(float aTime)
        {
            mTime = aTime;
            ShowTime();
        }

        public void SetScore(int aBlueScore, int aOrangeScore)
        {
            m_TxtBlueScore.text = aBlueScore.ToString();
            m_TxtOrangeScore.text = aOrangeScore.ToString();
        }

        /// <summary>
        /// A countdown starts from the value; a timer from 0 (the value is its unreachable end).
        /// </summary>
        public void SetupTimer(float aValue, TimerType aTimerType)
        {
            mTimerType = aTimerType;
            SetTime(aTimerType == TimerType.Countdown ? aValue : 0f);
        }

        public void StartTimer()
        {
            mRunning = true;
        }

        public void StopTimer()
        {
            mRunning = false;
        }

        public void PauseTimer()
        {
            // Same as StopTimer; the time is kept, so StartTimer resumes from it.
            mRunning = false;
        }

        public void SetOvertimeMode(bool aInOvertime)
        {
            m_Overtime.SetActive(aInOvertime);
        }

        private void ShowTime()
        {
            // Rounded up to whole seconds: 65.2 shows "1:06" and 0.4 shows "0:01".
            int lSeconds = (int)System.Math.Ceiling(mTime);
            m_TxtTime.text = string.Format("{0}:{1:00}", lSeconds / 60, lSeconds % 60);
        }

        private void OnGoalScored(EGoal aGoal, int aScore, bool aPlayerTeamScored)
        {
            Match lMatch = GameManager.Instance.Match;
            // Without a match the scores stay as they were.
            if (lMatch != null)
                SetScore(lMatch.BlueScore, lMatch.OrangeScore);
        }
    }
}
