using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using GarraRel.Screens;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.CarMoves;
using JalmeVia.GameManagement;
using ToolkitUI.ScreenManagement;
using UnityEngine;

namespace JalmeVia.ProfileManagement
{
    /// <summary>
    /// The player's profile: the avatar, one of the configured icons, kept in the save and shown
    /// on the car.
    /// </summary>
    public class ProfileManager : MonoSingleton<ProfileManager>
    {
        [SerializeField]
        private SOIconsConfiguration m_IconsConfiguration;

        [SerializeField]
        private SOCarMove[] m_CelebrationMoves = new SOCarMove[0];

        public SOIconsConfiguration.SAvatarIconConfig[] GetAvatarIconConfigs()
        {
            return m_IconsConfiguration.GetAvatarIcons();
        }

        /// <summary>
        /// The avatar of that id; an empty one for an unknown id.
        /// </summary>
        public SOIconsConfiguration.SAvatarIconConfig GetAvatarIconConfig(int aId)
        {
            return System.Array.Find(GetAvatarIconConfigs(), c => c.m_Id == aId);
        }

        public SOCarMove GetCelebrationMove(int aId)
        {
            return System.Array.Find(m_CelebrationMoves, m => m.m_Id == aId);
        }

        /// <summary>
        /// The move the car plays when the player's team scores.
        /// </summary>
        public SOCarMove GetPlayerCelebrationMove()
        {
            return GetCelebrationMove(SaveManager.Instance.GetUserSave().CelebrationMoveId);
        }

        public int AvatarId
        {
            get { return SaveManager.Instance.GetUserSave().AvatarId; }
        }

        /// <summary>
        /// The first time, the choice can't be closed without picking.
        /// </summary>
        public void OpenAvatarSelection(bool aFirstTime)
        {
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.AvatarSelection, new AvatarSelectionPopup.SPopupConfig
            {
                mResultCallback = (aResult, aAvatarId) =>
                {
                    if (aResult == EPopupResult.Ok && aAvatarId != -1)
                        SetPlayerAvatarId(aAvatarId);
                },
                mDisableClose = aFirstTime,
            });
        }

        /// <summary>
        /// Saved, and sent to the car connected.
        /// </summary>
        public void SetPlayerAvatarId(int aAvatarId)
        {
            SaveManager.Instance.GetUserSave().AvatarId = aAvatarId;
            SaveManager.Instance.Save();
            DeviceManager.Instance.ConnectedDevice?.Robot?.SendCommand(new SetIconIdCommand_Packet1 { CarIconId = aAvatarId });
        }
    }
}
