/*
 * Copies the caller's config and edits its two scores in place. Each arrow button goes through
 * Step, which applies the change, keeps each score at 0 or above, and redraws both texts. When the
 * popup closes, only an Ok result passes the edited scores to the callback. Any other result drops
 * them.
 */
using System;
using GarraRel.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    /// <summary>
    /// The host's correction of the scores: each team's score stepped up or down (never below 0),
    /// then confirmed to the callback, blue first.
    /// </summary>
    public class EditScorePopup : BasePopup
    {
        /// <summary>
        /// Because this is a struct, OnInit's cast copies it out of the boxed parameter. Stepping
        /// the scores therefore never changes the caller's own value.
        /// </summary>
        public struct SPopupConfig
        {
            public int TeamAScore;
            public int TeamBScore;
            public ETeam PlayerTeam;
            public Action<int, int> ScoreChangedCallback;
        }

        [SerializeField] private TextMeshProUGUI m_TxtBlueScore;
        [SerializeField] private TextMeshProUGUI m_TxtOrangeScore;
        [SerializeField] private Button m_BtnBlueUp;
        [SerializeField] private Button m_BtnBlueDown;
        [SerializeField] private Button m_BtnOrangeUp;
        [SerializeField] private Button m_BtnOrangeDown;
        [SerializeField] private Button m_BtnConfirm;
        [SerializeField] private Button m_BtnCancel;

        private SPopupConfig mConfig;

        protected override void OnInit(object aParameter)
        {
            mConfig = (SPopupConfig)aParameter;
            InitButtons(new SPopupButton { mButton = m_BtnConfirm, mActionResult = EPopupResult.Ok },
                new SPopupButton { mButton = m_BtnCancel, mActionResult = EPopupResult.Cancel });
            m_BtnBlueUp.onClick.AddListener(() => Step(1, 0));
            m_BtnBlueDown.onClick.AddListener(() => Step(-1, 0));
            m_BtnOrangeUp.onClick.AddListener(() => Step(0, 1));
            m_BtnOrangeDown.onClick.AddListener(() => Step(0, -1));
            // Step(0, 0) adds nothing. It still raises a negative starting score to 0 and fills
            // both texts before the first click.
            Step(0, 0);
        }

        private void Step(int aBlue, int aOrange)
        {
            // TeamAScore is the blue score and TeamBScore the orange one. Math.Max keeps each at 0
            // or above, so 0 stepped by -1 stays 0.
            mConfig.TeamAScore = Math.Max(0, mConfig.TeamAScore + aBlue);
            mConfig.TeamBScore = Math.Max(0, mConfig.TeamBScore + aOrange);
            m_TxtBlueScore.text = mConfig.TeamAScore.ToString();
            m_TxtOrangeScore.text = mConfig.TeamBScore.ToString();
        }

        protected override void OnPopupClosed(object aResult)
        {
            // The two scores go to the callback in the order A, then B, matching the blue and
            // orange buttons above.
            if ((EPopupResult)aResult == EPopupResult.Ok)
                mConfig.ScoreChangedCallback?.Invoke(mConfig.TeamAScore, mConfig.TeamBScore);
        }
    }
}
