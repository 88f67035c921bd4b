/*
 * Shows the pre-match screen for a multiplayer configuration passed in at init. Before it appears,
 * it sets the animator's team colour and the mode, option and description labels. It also spawns
 * one avatar per lobby player, putting the local player's team in one container and the other team
 * in the other. After it appears, a coroutine waits m_Timeout seconds and then shows the gameplay
 * screen.
 */
namespace JalmeVia.Screens {
    using System.Collections;
    using System.Collections.Generic;
    using JalmeVia.GameManagement;
    using JalmeVia.GameManagement.Extensions;
    using JalmeVia.ProfileManagement;
    using JalmeVia.Screens.Components;
    using JalmeVia.UI;
    using ToolkitUI.ScreenManagement;
    using UnityEngine;
    using UnityEngine.UI;
    using GarraRel.Utility.Extensions;
    using TMPro;

    /// 
    /// The versus game screen.
    /// 
    public class VersusScreen : BaseAppScreen {
        #region Fields

        /// <summary>
        /// The number of seconds the screen stays up after it is shown, before gameplay starts.
        /// </summary>
        [SerializeField]
        private float m_Timeout;

        [Header("Players Avatars")]
        [SerializeField]
        private AvatarIconController m_AvatarIconPrefab;
        [SerializeField]
        private RectTransform m_PlayerTeamAvatarContainer;
        [SerializeField]
        private RectTransform m_OtherTeamAvatarContainer;

        [Header("Game Configs")]
        [SerializeField]
        private TextMeshProUGUI m_GameModeText;
        [SerializeField]
        private TextMeshProUGUI m_GameOptionText;
        [SerializeField]
        private TextMeshProUGUI m_GameDescriptionText;

        [Header("Layout")]
        [SerializeField]
        private Animator m_ContentAnimator;

        private SMultiplayerConfiguration mMultiplayerConfiguration;

        #endregion

        #region Methods

        protected override void OnInit(object aParameter)
        {
            // Any other parameter type leaves the configuration as it was, which is null if none
            // was ever set.
            if (aParameter is SMultiplayerConfiguration) {
                mMultiplayerConfiguration = (SMultiplayerConfiguration)aParameter;
            }
        }

        protected override void OnBeforeShow()
        {
            Lobby vLobby = GameManager.Instance.Lobby;
            // If the lobby or the configuration is missing, labels and avatars stay untouched, but
            // the timeout still starts in OnAfterShow.
            if (vLobby != null && mMultiplayerConfiguration != null) {
                LocalPlayer vLocalPlayer = GameManager.Instance.LocalPlayer;

                // The team's integer value is compared with TeamState.Blue (0); any other value,
                // unassigned ones included, gives the animator Orange (1).
                m_ContentAnimator.SetInteger("TeamColor", (int)vLocalPlayer.Team == (int)TeamState.Blue
                    ? (int)TeamState.Blue
                    : (int)TeamState.Orange);

                m_GameModeText.text = mMultiplayerConfiguration.GetGameModeLabel();
                m_GameOptionText.text = mMultiplayerConfiguration.GetGameOptionLabel();

                m_GameDescriptionText.text = mMultiplayerConfiguration.GetGameDescriptionLabel();

                // Teams[0] is passed as the blue list and Teams[1] as the orange list, so the
                // lobby's team order decides the colour.
                SetTeamMembers(vLocalPlayer.Team, vLobby.Teams[0].Players, vLobby.Teams[1].Players);
            }

            base.OnBeforeShow();
        }

        protected override void OnAfterShow()
        {
            // The coroutine is bound to this component, so it stops if the object is disabled or
            // destroyed before the timeout.
            StartCoroutine(WaitForTimeout(m_Timeout));

            base.OnAfterShow();
        }

        private void SetTeamMembers(ETeam aPlayerTeam, IList<Player> aBluePlayers, IList<Player> aOrangePlayers)
        {
            // populate the teams based on the player team
            switch (aPlayerTeam) {
                case ETeam.Blue:
                    aBluePlayers.ForEach(aPlayer => {
                        InstantiatePlayerAvatar(aPlayer, m_PlayerTeamAvatarContainer);
                    });
                    aOrangePlayers.ForEach(aPlayer => {
                        InstantiatePlayerAvatar(aPlayer, m_OtherTeamAvatarContainer);
                    });
                    break;

                case ETeam.Orange:
                    aOrangePlayers.ForEach(aPlayer => {
                        InstantiatePlayerAvatar(aPlayer, m_PlayerTeamAvatarContainer);
                    });
                    aBluePlayers.ForEach(aPlayer => {
                        InstantiatePlayerAvatar(aPlayer, m_OtherTeamAvatarContainer);
                    });
                    break;
            }
        }

        private void InstantiatePlayerAvatar(Player aPlayer, RectTransform aContainer)
        {
            AvatarIconController vAvatarIcon = Instantiate(m_AvatarIconPrefab, aContainer);
            vAvatarIcon.SetPlayer(aPlayer);
            // The icon comes from the profile manager's avatar config, looked up by the player's
            // avatar id.
            vAvatarIcon.SetIcon(ProfileManager.Instance.GetAvatarIconConfig(aPlayer.AvatarId).m_Icon);
        }

        private IEnumerator WaitForTimeout(float aTimeout)
        {
            yield return new WaitForSeconds(aTimeout);

            HideAndStartGame();
        }

        private void HideAndStartGame()
        {
            ScreenManager.Instance.Show(EScreen.Gameplay, EScreenHistory.Register);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// These integers match the animator's TeamColor parameter: Blue is 0 and Orange is 1.
        /// </summary>
        private enum TeamState : int {

            Blue,
            Orange,
        }
        
        #endregion
    }
}
