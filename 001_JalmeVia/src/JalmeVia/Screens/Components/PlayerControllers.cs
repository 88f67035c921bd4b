/*
 * Three small views fill their texts from a Player or a MatchResult. The avatar's icon and name
 * come from ProfileManager's configured avatars, looked up by id, and the local player's name is
 * replaced by the localized "you" text.
 */
using I2.Loc;
using JalmeVia.GameManagement;
using JalmeVia.ProfileManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeVia.Screens.Components
{
    /// <summary>
    /// A player's place in the lobby: avatar, name ("you" for the local player) and ready state.
    /// </summary>
    public class LobbyPlayerController : MonoBehaviour
    {
        [SerializeField] private Image m_Avatar;
        [SerializeField] private TextMeshProUGUI m_TxtName;
        [SerializeField] private TextMeshProUGUI m_TxtReady;

        private Player mPlayer;

        public void SetPlayer(Player aPlayer)
        {
            mPlayer = aPlayer;
            // UpdateState reads mPlayer, so SetPlayer must come first; UpdateState can be called
            // again later to refresh the ready text.
            UpdateState();
        }

        public void UpdateState()
        {
            // An unknown avatar id gives the default config, so the sprite and name come out null.
            SOIconsConfiguration.SAvatarIconConfig lAvatar = ProfileManager.Instance.GetAvatarIconConfig(mPlayer.AvatarId);
            m_Avatar.sprite = lAvatar.m_Icon;
            m_TxtName.text = mPlayer.IsLocal() ? ScriptLocalization.Get("CONTENT/LOBBY/You") : lAvatar.m_Name;
            m_TxtReady.text = mPlayer.IsReady ? ScriptLocalization.Get("CONTENT/LOBBY/Ready") : ScriptLocalization.Get("CONTENT/LOBBY/NotReady");
        }
    }

    /// <summary>
    /// A player's avatar in a team.
    /// </summary>
    public class AvatarIconController : MonoBehaviour
    {
        [SerializeField] private Image m_Icon;
        [SerializeField] private TextMeshProUGUI m_TxtName;

        public void SetPlayer(Player aPlayer)
        {
            // Only the name is set here; the icon comes through SetIcon.
            m_TxtName.text = aPlayer.IsLocal() ? ScriptLocalization.Get("CONTENT/LOBBY/You") : ProfileManager.Instance.GetAvatarIconConfig(aPlayer.AvatarId).m_Name;
        }

        public void SetIcon(Sprite aIcon)
        {
            m_Icon.sprite = aIcon;
        }
    }

    /// <summary>
    /// A match's outcome for the player and its score, blue first.
    /// </summary>
    public class MatchResultController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_TxtOutcome;
        [SerializeField] private TextMeshProUGUI m_TxtScore;

        public void SetMatchResult(MatchResult aResult)
        {
            // Win is checked first, then a draw when no team won, otherwise a loss. Example:
            // IsWinner false with WinnerTeam Blue and scores 2 and 1 shows the lose text and "2 -
            // 1".
            m_TxtOutcome.text = ScriptLocalization.Get(aResult.IsWinner ? "CONTENT/RESULT/Win" : aResult.WinnerTeam == ETeam.None ? "CONTENT/RESULT/Draw" : "CONTENT/RESULT/Lose");
            m_TxtScore.text = aResult.BlueScore + " - " + aResult.OrangeScore;
        }
    }
}
