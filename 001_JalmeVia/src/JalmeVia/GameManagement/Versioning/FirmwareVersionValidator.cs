/*
 * Asks the connected device for its firmware version and stores the reply, also copying it onto
 * the device object. It then compares that version with a target version set in the inspector.
 * RequestVersion subscribes to device notifications and sends the command, and the handler records
 * the version when a firmware notification arrives. The subscription stays until Dispose, which
 * OnDestroy also calls.
 */
using GarraRel.Bluetooth.Device;
using JalmeVia.Bluetooth.Commands;
using JalmeVia.Bluetooth.Notifications;
using JalmeVia.Device;
using JalmeVia.GameManagement.Communications;
using System;
using UnityEngine;

namespace JalmeVia.GameManagement.Versioning
{
    public class FirmwareVersionValidator : MonoBehaviour, IFirmwareVersionValidator
    {
        private const string TAG = "FirmwareVersionValidator";

        [Header("Version")]
        [SerializeField]
        private string m_TargetVersion;

        public string Version
        {
            get
            {
                return mVersion;
            }
        }

        private bool mRequesting;
        /// <summary>
        /// Null from the start of a request until its reply arrives, so CheckVersionUpdateRequired
        /// reports that an update is needed in the meantime.
        /// </summary>
        private string mVersion;
        private readonly FirmwareVersionNotification_Packet mNotificationReader = new FirmwareVersionNotification_Packet();

        private void OnDestroy()
        {
            Dispose();
        }

        public void RequestVersion()
        {
            // Only one request at a time; Dispose ends a request whose reply was lost.
            if (mRequesting)
            {
                return;
            }
            // With no device connected, nothing is sent and no request is marked as pending.
            if(!DeviceManager.Instance.IsConnectedToDevice)
            {
                return;
            }
            mRequesting = true;
            mVersion = null;

            // Removing the handler before adding it keeps a single subscription however many
            // requests are made.
            DeviceManager.Instance.NotificationReceived -= OnNotificationReceived;
            DeviceManager.Instance.NotificationReceived += OnNotificationReceived;
            DeviceManager.Instance.ConnectedDevice.Robot.SendCommand(new GetFirmwareCommand());
        }

        public void Dispose()
        {
            mRequesting = false;
            if (DeviceManager.IsInstantiated)
            {
                DeviceManager.Instance.NotificationReceived -= OnNotificationReceived;
            }
        }

        /// <summary>
        /// The target is parsed with the Version constructor, which throws on an empty or badly
        /// formed target. Missing parts compare lower, so 1.2 is below 1.2.0.
        /// </summary>
        public bool CheckVersionUpdateRequired()
        {
            // Versions compare by their numbers: "10.0" is above "9.0". A null or unreadable
            // version requires an update.
            return !System.Version.TryParse(mVersion, out System.Version lVersion) || lVersion < new System.Version(m_TargetVersion);
        }

        private void OnNotificationReceived(byte[] aBytes)
        {
            NotificationType notificationType = (NotificationType)aBytes[0];
            if (notificationType == NotificationType.FirmwareVersion)
            {
                mNotificationReader.Read(aBytes);
                mVersion = mNotificationReader.FirmwareVersion;
                // The reply ends the request, but the handler stays subscribed, so a later
                // firmware notification also updates the stored version.
                mRequesting = false;
                if (DeviceManager.Instance.ConnectedDevice != null)
                {
                    DeviceManager.Instance.ConnectedDevice.Version = mVersion;
                }
            }
        }
    }
}
