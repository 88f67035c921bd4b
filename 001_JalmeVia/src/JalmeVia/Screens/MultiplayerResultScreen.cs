/*
 * Shows the end-of-match results and offers a new match or quitting. OnInit acts only on a
 * MatchResult parameter. It instantiates a result view and shows New Match only to the local lobby
 * master. It passes the winning team to the animator, plays a win or lose sound and switches the
 * menu music sequence. Button listeners are added in OnAfterShow and removed in OnBeforeHide. New
 * Match sends everyone back to the lobby. Quit leaves the lobby, destroys the match and returns to
 * the Multiplayer screen.
 */
using System;
using JalmeVia.Bluetooth.Debugging;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using JalmeVia.Screens.Components;
using ToolkitUI.ScreenManagement;
using Utility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens
{
    public class MultiplayerResultScreen : BaseAppScreen
    {
        #region Exposed Fields
        [Header("Configuration")]
        [SerializeField]
        private Animator m_ContentAnimator;
        [SerializeField]
        private RectTransform m_MatchResultContainer;
        [SerializeField]
        private MatchResultController m_MatchResultPrefab;
        [Header("Buttons")]
        [SerializeField]
        private Button m_BtnNewMatch;
        [SerializeField]
        private Button m_BtnQuit;
        #endregion

        #region Native Methods
        protected override void Awake()
        {
            // Check Links
            UnityUtils.ValidateMissingLink(m_ContentAnimator);
            UnityUtils.ValidateMissingLink(m_MatchResultContainer);
            UnityUtils.ValidateMissingLink(m_MatchResultPrefab);
            UnityUtils.ValidateMissingLink(m_BtnNewMatch);
            UnityUtils.ValidateMissingLink(m_BtnQuit);
            base.Awake();
        }
        #endregion
        #region Overrides
        protected override void OnInit(object aParameter)
        {
            // Any other parameter type is ignored, and the screen keeps whatever content it
            // already has.
            if (aParameter is MatchResult)
            {
                MatchResult results = (MatchResult)aParameter;
                // Each call instantiates a new result view under the container.
                MatchResultController matchResultController = Instantiate(m_MatchResultPrefab, m_MatchResultContainer);
                matchResultController.SetMatchResult(results);
                // Update UI
                m_BtnNewMatch.gameObject.SetActive(MonoSingleton<GameManager>.Instance.Lobby.MasterPlayer.IsLocal());
                // The team enum is cast to its integer value to drive the animator's "Winner"
                // parameter.
                m_ContentAnimator.SetInteger("Winner", (int)results.WinnerTeam);
                // Update Audio
                MonoSingleton<ToolkitAudio.SoundManager>.Instance.Play(results.IsWinner ? ToolkitAudio.Sound.RL_UI_StatEvent_GameWin_ForCalvirel : ToolkitAudio.Sound.RL_UI_StatEvent_GameLose_ForCalvirel);
                MonoSingleton<ToolkitAudio.MainMenuMusicManager>.Instance.ToggleSequence("MusicOn", 4f);
            }
        }
        protected override void OnAfterShow()
        {
            m_BtnNewMatch.onClick.AddListener(OnBtnClickNewMatch);
            m_BtnQuit.onClick.AddListener(OnBtnClickQuit);
            base.OnAfterShow();
        }
        protected override void OnBeforeHide()
        {
            m_BtnNewMatch.onClick.RemoveListener(OnBtnClickNewMatch);
            m_BtnQuit.onClick.RemoveListener(OnBtnClickQuit);
            base.OnBeforeHide();
        }
        /// <summary>
        /// Always reports true to the base screen's application-back handling.
        /// </summary>
        protected override bool OnApplicationBack()
        {
            return true;
        }
        #endregion
        #region Callbacks
        private void OnBtnClickNewMatch()
        {
            // The master check is repeated here because the button's visibility is set only once,
            // in OnInit.
            if (MonoSingleton<GameManager>.Instance.Lobby.MasterPlayer.IsLocal())
            {
                DeviceMonitor.LogToFile("Action", "Bringing back Players to Lobby");
                MonoSingleton<GameManager>.Instance.BroadcastGoToLobby();
            }
        }
        private void OnBtnClickQuit()
        {
            DeviceMonitor.LogToFile("Action", "Leaving Game from End Screen");
            MonoSingleton<GameManager>.Instance.BroadcastLeaveLobby();
            MonoSingleton<GameManager>.Instance.DestroyMatch();
            // History is unwound down to the Multiplayer screen, which is then shown with
            // EScreenHistory.None rather than Register.
            MonoSingleton<ScreenManager>.Instance.PopHistoryUntil(EScreen.Multiplayer);
            MonoSingleton<ScreenManager>.Instance.Show(EScreen.Multiplayer, EScreenHistory.None);
        }
        #endregion
    }
}
