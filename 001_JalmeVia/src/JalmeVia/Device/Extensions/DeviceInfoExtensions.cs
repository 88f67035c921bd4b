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
        /// The car authenticates and takes its releases through MCPP: it says so when it
        /// advertises, in bit 0 of the third byte of its manufacturer data.
        /// </summary>
        public static bool IsMcppEnabled(this DeviceInfo aDevice)
        {
            return aDevice.ManufacturerData != null && aDevice.ManufacturerData.Length > 2 && (aDevice.ManufacturerData[2] & 1) != 0;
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
