/*
 * Tracks the vehicle battery level carried in game-info notifications from the device, and checks
 * it against an inspector-set minimum. RequestBatteryLevel only subscribes to notifications, so
 * the level changes only when one arrives. Dispose unsubscribes, and OnDestroy also calls it.
 */
using GarraRel.Bluetooth.Device;
using GarraRel.Bluetooth.Device.Validations;
using JalmeVia.Bluetooth.Notifications;
using JalmeVia.GameManagement.Communications;
using UnityEngine;

namespace JalmeVia.GameManagement.Validations
{
    public class DeviceBatteryValidator : MonoBehaviour, IDeviceBatteryValidator
    {
        private const string TAG = "DeviceBatteryValidator";

        [SerializeField]
        private float m_MinimumLevelForUpdate = 0.5f;

        /// <summary>
        /// Stays 0 until a game-info notification is read, so the check fails before then unless
        /// the minimum is 0 or below.
        /// </summary>
        private float mBatteryLevel;
        private readonly GameInfoNotification_Packet9 mNotificationReader = new GameInfoNotification_Packet9();

        private void OnDestroy()
        {
            Dispose();
        }

        public void RequestBatteryLevel()
        {
            // One subscription whatever the number of calls, so Dispose removes it.
            DeviceManager.Instance.NotificationReceived -= OnNotificationReceived;
            DeviceManager.Instance.NotificationReceived += OnNotificationReceived;
        }

        public bool IsEnoughForOTAUpdate()
        {
            return mBatteryLevel >= m_MinimumLevelForUpdate;
        }

        public void Dispose()
        {
            // Skips unsubscribing when no DeviceManager is instantiated.
            if (DeviceManager.IsInstantiated)
            {
                DeviceManager.Instance.NotificationReceived -= OnNotificationReceived;
            }
        }

        private void OnNotificationReceived(byte[] aBytes)
        {
            // The first byte selects the notification kind, and other kinds are ignored.
            NotificationType notificationType = (NotificationType)aBytes[0];
            if (notificationType == NotificationType.GameInfo)
            {
                mNotificationReader.Read(aBytes);
                mBatteryLevel = mNotificationReader.VehicleBatteryLevel;
            }
        }
    }
}
