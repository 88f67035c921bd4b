using System;
using GarraRel.Bluetooth.Device;
using GarraRel.Save;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.Platform;
using JalmeVia.Screens;
using ToolkitUI.ScreenManagement;
using UnityEngine;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// Runs the game sessions with the connected car: the car to connect to, the default
    /// configurations, the car's game link.
    /// </summary>
    public class GameManager : MonoSingleton<GameManager>
    {
        private const byte SCAN_TIMEOUT = 10;

        [SerializeField]
        private SODefaultGameConfiguration[] m_DefaultGameConfigurations = new SODefaultGameConfiguration[0];

        private bool mGameCommunicationsEnabled;

        /// <summary>
        /// The car's 2.4 GHz link to the goals and the other cars; setting it tells the car.
        /// </summary>
        public bool GameCommunicationsEnabled
        {
            get { return mGameCommunicationsEnabled; }
            set
            {
                mGameCommunicationsEnabled = value;
                DeviceManager.Instance.ConnectedDevice?.Robot?.SendCommand(new EnableRadioCommCommand_Packet14 { EnableRadioSystem = value });
            }
        }

        public SODefaultGameConfiguration GetDefaultGameConfiguration(EGameMode aMode)
        {
            return Array.Find(m_DefaultGameConfigurations, c => c.Config.mMode == aMode);
        }

        /// <summary>
        /// Scans and lists the cars found. The car picked last connects by itself when found; the
        /// callback gets the address of the car connected to, or null when none was picked. With
        /// Bluetooth off, the player is asked to switch it on instead.
        /// </summary>
        public void ScanForCarToConnect(Action<string> aCallback = null)
        {
            if (DeviceManager.Instance.IsConnectingOrConnected)
                return;
            if (!DeviceManager.Instance.IsBluetoothEnabled())
            {
                PopupHelper.PromptEnableRequiredFeaturePopup(EPlatformFeature.Bluetooth, () => NativeBridge.Instance.OpenSystemSettings(ESystemSettingsSection.Bluetooth));
                return;
            }
            DeviceManager.Instance.AutoConnectAddress = SaveManager.Instance.GetUserSave().LastCarAddress;
            DeviceManager.Instance.ScanForDevices(SCAN_TIMEOUT);
            OpenDeviceScanResults(true, aCallback);
        }

        /// <summary>
        /// Shows the cars found so far and those found next. The car picked is connected to, and
        /// is the one to connect to by itself when lost, and next time, as the save keeps it.
        /// </summary>
        public void OpenDeviceScanResults(bool aIsNewScan, Action<string> aCallback = null)
        {
            ScreenManager.Instance.ShowPopupWithParameter(EScreen.Popup_CarConnectSelection, new CarConnectSelectionPopup.SPopupConfig
            {
                mResultCallback = aAddress =>
                {
                    if (!string.IsNullOrEmpty(aAddress))
                    {
                        if (!DeviceManager.Instance.IsConnectingOrConnected)
                            DeviceManager.Instance.ConnectTo(aAddress);
                        DeviceManager.Instance.AutoConnectAddress = aAddress;
                        SaveManager.Instance.GetUserSave().LastCarAddress = aAddress;
                        SaveManager.Instance.Save();
                    }
                    aCallback?.Invoke(aAddress);
                },
            });
        }
    }
}
