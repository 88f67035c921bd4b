/*
 * Screen that lists past match results from the user save. Each time it is about to be shown, it
 * creates one MatchResultController per record under the scroll content, or shows an empty-list
 * panel when there are no records.
 */
using JalmeVia.GameManagement;
using JalmeVia.Screens.Components;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility.Unity;

namespace JalmeVia.Screens
{
    public class GameHistoryScreen : BaseAppScreen
    {
        [SerializeField]
        private RectTransform m_ViewportContent;
        [SerializeField]
        private MatchResultController m_MatchResultPrefab;
        [SerializeField]
        private RectTransform m_EmptyListPanel;

        protected override void Awake()
        {
            UnityUtils.ValidateMissingLink(m_ViewportContent);
            UnityUtils.ValidateMissingLink(m_MatchResultPrefab);
        }

        protected override void OnBeforeShow()
        {
            // Results are requested with a count of 20 and loaded before the base show logic runs.
            LoadMatchResults(GarraRel.Save.SaveManager.Instance.GetUserSave().MatchHistory.GetMatchResults(20));
            base.OnBeforeShow();
        }

        private void LoadMatchResults(IList<MatchResult> aMatchResults)
        {
            if(aMatchResults.Count == 0)
            {
                m_EmptyListPanel.gameObject.SetActive(true);
                return;
            }

            m_EmptyListPanel.gameObject.SetActive(false);
            // The order is inverted before instantiation, because each new row is appended after
            // the previous one; e.g. records [m1, m2, m3] become rows m3, m2, m1.
            aMatchResults = aMatchResults.Reverse().ToList();
            foreach (var record in aMatchResults)
            {
                MatchResultController newMatchResultController = GameObject.Instantiate<MatchResultController>(m_MatchResultPrefab, m_ViewportContent);
                newMatchResultController.SetMatchResult(record);
            }
        }
    }
}
