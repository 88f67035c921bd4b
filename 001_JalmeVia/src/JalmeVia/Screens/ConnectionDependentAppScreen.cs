using System;
using GarraRel.Bluetooth.Device;
using JalmeVia.Debugging;
using JalmeVia.GameManagement;
using ToolkitEvent;

namespace JalmeVia.Screens
{
    /// <summary>
    /// A screen whose controls need a car ready to use: it hears of every connection and
    /// disconnection while it shows, and asks for a car before an action that needs one.
    /// </summary>
    public abstract class ConnectionDependentAppScreen : BaseAppScreen
    {
        protected abstract void OnConnectionStateChanged(bool aReadyToUse, DeviceInfo aConnectedDevice);

        protected override void OnAfterShow()
        {
            base.OnAfterShow();
            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnectionChanged);
            EventManager.Instance.AddListener<DeviceInfo>(EGlobalEvent.OnDeviceDisconnected, OnDeviceConnectionChanged);
            RefreshDeviceConnectionState();
        }

        protected override void OnBeforeHide()
        {
            EventManager.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceConnected, OnDeviceConnectionChanged);
            EventManager.Instance.RemoveListener<DeviceInfo>(EGlobalEvent.OnDeviceDisconnected, OnDeviceConnectionChanged);
            base.OnBeforeHide();
        }

        /// <summary>
        /// Runs the action at once with a car ready to use; without one, the car scan opens instead.
        /// </summary>
        protected void EnsureCarReadyToUse(Action aOnReady)
        {
            if (IsCarReadyToUse())
                aOnReady();
            else
                GameManager.Instance.ScanForCarToConnect();
        }

        protected void RefreshDeviceConnectionState()
        {
            OnConnectionStateChanged(IsCarReadyToUse(), DeviceManager.Instance.ConnectedDevice);
        }

        private static bool IsCarReadyToUse()
        {
            return Cheats.ConnectedByCheat || DeviceManager.Instance.IsConnectedAndReady;
        }

        private void OnDeviceConnectionChanged(DeviceInfo aDevice)
        {
            RefreshDeviceConnectionState();
        }
    }
}
