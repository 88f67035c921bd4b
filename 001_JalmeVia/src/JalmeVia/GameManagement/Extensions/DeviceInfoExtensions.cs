using GarraRel.Bluetooth.Device;

namespace JalmeVia.GameManagement.Extensions
{
    public static class DeviceInfoExtensions
    {
        /// <summary>
        /// Each car model advertises its name.
        /// </summary>
        public static ECarModel GetCarModel(this DeviceInfo aDevice)
        {
            if (aDevice?.Name == null)
                return ECarModel.Unknown;
            if (aDevice.Name.Contains(ECarModel.Dominus.ToString()))
                return ECarModel.Dominus;
            return aDevice.Name.Contains(ECarModel.Octane.ToString()) ? ECarModel.Octane : ECarModel.Unknown;
        }

        /// <summary>
        /// The firmware version the car reported, null before it does.
        /// </summary>
        public static string GetVersion(this DeviceInfo aDevice)
        {
            return aDevice?.Version;
        }
    }
}
