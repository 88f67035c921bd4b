using System.Linq;
using GarraRel.Bluetooth.Device;

namespace JalmeVia.Device.Extensions
{
    public static class DeviceInfoExtensions
    {
        /// <summary>
        /// The car waits in its bootloader for a firmware: it advertises the bootloader's name or a
        /// firmware update service.
        /// </summary>
        public static bool IsDfuPending(this DeviceInfo aDevice)
        {
            return aDevice.Name == DeviceInfo.DFU_BOOTLOADER_DEVICE_NAME
                || aDevice.Services.Select(s => s.ToLower().Trim('[', ']')).Any(s => s == FirmwareInformation.DEFAULT_DFU_SERVICE_UUID || s == FirmwareInformation.SECURE_DFU_SERVICE_UUID);
        }

        /// <summary>
        /// The car authenticates and takes its releases through MCPP: it has the factory key.
        /// </summary>
        public static bool IsMcppEnabled(this DeviceInfo aDevice)
        {
            return aDevice.Characteristics.Contains(FirmwareInformation.FactoryKey_UUID);
        }

        /// <summary>
        /// The version the car reported, as release versions are written; null before it reports.
        /// </summary>
        public static string GetComparableVersion(this DeviceInfo aDevice)
        {
            return aDevice.Version;
        }
    }
}
