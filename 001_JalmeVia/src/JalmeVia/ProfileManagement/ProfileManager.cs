using System.Collections.Generic;
using System.Linq;
using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using GarraRel.Screens;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.CarMoves;
using JalmeVia.GameManagement;
using ToolkitEvent;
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

        /// <summary>
        /// A car connected shows the player's avatar.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, aDevice => SendAvatarId());
        }

        private void SendAvatarId()
        {
            DeviceManager.Instance.ConnectedDevice?.Robot?.SendCommand(new SetIconIdCommand_Packet1 { CarIconId = AvatarId });
        }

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
        /// The moves, in their id order when asked.
        /// </summary>
        public IList<SOCarMove> GetCelebrationMoves(bool aSortedById)
        {
            return aSortedById ? m_CelebrationMoves.OrderBy(m => m.m_Id).ToList() : m_CelebrationMoves;
        }

        public int CelebrationMoveId => SaveManager.Instance.GetUserSave().CelebrationMoveId;

        public int GetPlayerCelebrationMoveId()
        {
            return CelebrationMoveId;
        }

        /// <summary>
        /// The move the car plays when the player's team scores.
        /// </summary>
        public SOCarMove GetPlayerCelebrationMove()
        {
            return GetCelebrationMove(CelebrationMoveId);
        }

        public void SetPlayerCelebrationMoveId(int aMoveId)
        {
            SaveManager.Instance.GetUserSave().CelebrationMoveId = aMoveId;
            SaveManager.Instance.Save();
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
            SendAvatarId();
        }
    }
}
