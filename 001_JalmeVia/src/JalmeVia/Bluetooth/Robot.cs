using System;
using GarraRel.Bluetooth;
using GarraRel.Bluetooth.Commands;
using JalmeVia.Device;

namespace JalmeVia.Bluetooth
{
    /// <summary>
    /// A connected car: its packets go to the main control service, its notifications are switched
    /// on or off, its signal strength is read on demand.
    /// </summary>
    public class Robot
    {
        private readonly string mAddress;
        private readonly BLE mBLE;

        public event Action<int> RssiChanged;
        public event Action<byte[]> CommandBytesSent;

        public int RemoteRssi { get; private set; }
        public bool NotificationsEnabled { get; private set; }
        public bool TogglingNotifications { get; private set; }

        public Robot(string aAddress, BLE aBLE)
        {
            mAddress = aAddress;
            mBLE = aBLE;
            mBLE.NotificationsSet += OnNotificationsSet;
            mBLE.RssiRead += OnRssiRead;
        }

        /// <summary>
        /// The car is ready to use once its notifications are on.
        /// </summary>
        public void Configure()
        {
            EnableNotifications(true);
        }

        public void EnableNotifications(bool aEnable)
        {
            TogglingNotifications = true;
            mBLE.SetNotifications(mAddress, FirmwareInformation.MainControlService_Notify, aEnable);
        }

        public void ReadRemoteRssi()
        {
            mBLE.ReadRemoteRssi(mAddress);
        }

        public void SendCommand(RobotCommand aCommand)
        {
            aCommand.UpdatePayload();
            SendCommand(aCommand.Payload, null);
        }

        /// <summary>
        /// aSent runs once the bytes are handed to the bridge.
        /// </summary>
        public void SendCommand(byte[] aBytes, Action aSent)
        {
            mBLE.WriteCharacteristic(mAddress, FirmwareInformation.MainControlService_Write, aBytes);
            CommandBytesSent?.Invoke(aBytes);
            aSent?.Invoke();
        }

        public void Dispose()
        {
            mBLE.NotificationsSet -= OnNotificationsSet;
            mBLE.RssiRead -= OnRssiRead;
        }

        private void OnNotificationsSet(string aAddress, string aUuid, bool aEnabled)
        {
            if (aAddress != mAddress)
                return;
            TogglingNotifications = false;
            NotificationsEnabled = aEnabled;
        }

        private void OnRssiRead(string aAddress, int aRssi)
        {
            if (aAddress != mAddress || aRssi == RemoteRssi)
                return;
            RemoteRssi = aRssi;
            RssiChanged?.Invoke(aRssi);
        }
    }
}
