/*
 * Declares requesting a battery level, checking it for OTA updates, and disposal.
 */
namespace GarraRel.Bluetooth.Device.Validations
{
    public interface IDeviceBatteryValidator
    {
        void RequestBatteryLevel();
        bool IsEnoughForOTAUpdate();
        void Dispose();
    }
}
