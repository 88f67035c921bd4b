/*
 * Guides a first run through setup by reacting to screens as they close. Entry subscribes to
 * screen-hide and device-connected events and shows the assembly instructions. Closing the
 * instructions opens avatar selection. Closing avatar selection marks setup complete, saves, and
 * starts a car scan. Closing the information popup starts the scan again. Once a device connects,
 * both subscriptions are removed and the top bar and main menu appear.
 */
using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using GarraRel.Utility.Extensions;
using JalmeVia.GameManagement;
using JalmeVia.ProfileManagement;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;

namespace JalmeVia
{
    public class GameStateSetup : GameState
    {
        #region Private Fields

        private Game mGame;

        #endregion

        #region Public Constructor

        public GameStateSetup(Game aGame) : base("Setup") { mGame = aGame; }

        #endregion

        #region Protected Methods

        override protected void OnEnter()
        {
            ScreenManager.Instance.ScreenHide += OnScreenHide;
            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);

            ScreenManager.Instance.Show(EScreen.Popup_AssemblyInstructions, EScreenHistory.ClearAndRegister);
        }

        #endregion

        #region Private Methods

        private void OnScreenHide(BaseScreen aBaseScreen)
        {
            switch (aBaseScreen.ScreenId)
            {
                case EScreen.Popup_AssemblyInstructions:
                    ProfileManager.Instance.OpenAvatarSelection(true);
                    break;

                case EScreen.AvatarSelection:
                    // The flag is saved before scanning, so a later launch skips setup even if no
                    // car ever connects.
                    SaveManager.Instance.GetUserSave().SetupCompleted = true;
                    SaveManager.Instance.Save();
                    Game.Instance.IsSetupCompleted = true;

                    // The callback gets the chosen address; an empty one reopens the scan results,
                    // which gives a retry loop.
                    GameManager.Instance.ScanForCarToConnect(OnCarSelectionCallback);
                    break;

                case EScreen.Popup_Information:
                    GameManager.Instance.ScanForCarToConnect(OnCarSelectionCallback);
                    break;

                default:
                    break;
            }
        }

        private void OnCarSelectionCallback(string aDeviceAddress)
        {
            if(string.IsNullOrEmpty(aDeviceAddress))
                GameManager.Instance.OpenDeviceScanResults(false, OnCarSelectionCallback);
        }

        private void OnDeviceConnected(DeviceInfo aDevice)
        {
            // A null device leaves both subscriptions in place, so setup keeps waiting.
            if (aDevice != null)
            {
                // Unsubscribing stops later screen closings from starting new scans once the main
                // menu is up.
                EventManager.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnected);
                ScreenManager.Instance.ScreenHide -= OnScreenHide;
                ScreenManager.Instance.Show(EScreen.TopBar, EScreenHistory.None);
                ScreenManager.Instance.Show(EScreen.MainMenu, EScreenHistory.ClearAndRegister);
            }
        }

        #endregion
    }
}
