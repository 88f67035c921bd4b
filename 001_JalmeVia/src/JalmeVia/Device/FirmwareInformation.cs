/*
 * Describes one firmware profile as a set of service and characteristic identifier strings, a
 * public key buffer and a GZ sum flag, with a version fixed at construction. One profile is made
 * shared through SetCurrent, and every static accessor reads its field from that shared instance.
 * SetCurrent must therefore run before any accessor is read; until then the accessors dereference
 * null and throw.
 */
namespace JalmeVia.Device
{
    /// <summary>
    /// Manages Firmware Differences
    /// </summary>
    public class FirmwareInformation
    {
        readonly string mVersion;
        public const string DEFAULT_INFORMATION_SERVICE_UUID = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        public const string DEFAULT_DFU_SERVICE_UUID = "8ec90003-f315-4f60-9fb8-838830daea50";
        public const string SECURE_DFU_SERVICE_UUID = "0000fe59-0000-1000-8000-00805f9b34fb";
        /// <summary>
        /// Shared profile behind all static accessors; null until SetCurrent is called, and
        /// replaced, not merged, by each later call.
        /// </summary>
        static FirmwareInformation current;
        ///
        /// Version
        /// 
        /// <value>The string.</value>
        public string Version { get { return mVersion; } }

        /// <summary>
        /// The only public identifier field, because the lookup in FirmwareVersions compares it
        /// with a service UUID that has been lower-cased and stripped of square brackets; a value
        /// stored here in upper case or with brackets would never match.
        /// </summary>
        public string deviceInformationService_UUID = DEFAULT_INFORMATION_SERVICE_UUID;
        protected string deviceInformationService_DeviceName = "2a00";
        protected string deviceInformationService_Appearance = "2a01";
        protected string deviceInformationService_PeripheralConnectionParams = "2a04";

        protected string mainControlService_UUID = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        protected string mainControlService_Notify = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        protected string mainControlService_Write = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";

        protected string factoryKeyCharacteristic = "6e400004-b5a3-f393-e0a9-e50e24dcca9e";
        protected string sessionKeyCharacteristic = "6e400005-b5a3-f393-e0a9-e50e24dcca9e";

        /// <summary>
        /// Sized to 64 bytes per profile; PublicKey hands out this array reference itself, so a
        /// caller that writes into the returned array changes the key seen by every later reader of
        /// the same profile.
        /// </summary>
        protected byte[] publicKey = new byte[64];
        protected bool supportsGZSum = false;

        /// <summary>
        /// Firmwares the information.
        /// </summary>
        /// <param name="aVersion">A version.</param>
        public FirmwareInformation(string aVersion)
        {
            mVersion = aVersion;
        }

        /// <summary>
        /// Sets the current.
        /// </summary>
        /// <param name="aFirmware">A firmware.</param>
        public static void SetCurrent(FirmwareInformation aFirmware)
        {
            // Passing null is accepted here, but it makes every later accessor read throw a
            // NullReferenceException.
            current = aFirmware;

        }
        //Accessors

        public static string DeviceInformationService_UUID
        {
            get { return current.deviceInformationService_UUID; }
        }
        public static string DeviceInformationService_DeviceName
        {
            get { return current.deviceInformationService_DeviceName; }
        }
        public static string DeviceInformationService_Appearance
        {
            get { return current.deviceInformationService_Appearance; }
        }
        public static string DeviceInformationService_PeripheralConnectionParams
        {
            get { return current.deviceInformationService_PeripheralConnectionParams; }
        }

        public static string MainControlService_UUID
        {
            get { return current.mainControlService_UUID; }
        }

        public static string MainControlService_Notify
        {
            get { return current.mainControlService_Notify; }
        }

        public static string MainControlService_Write
        {
            get { return current.mainControlService_Write; }
        }

        public static string FactoryKey_UUID
        {
            get { return current.factoryKeyCharacteristic; }
        }

        public static string SessionKey_UUID
        {
            get { return current.sessionKeyCharacteristic; }
        }

        public static byte[] PublicKey
        {
            get { return current.publicKey; }
        }

      

        /// <summary>
        /// Supports the GZ sum.
        /// </summary>
        /// <value><c>true</c> if supports GZ sum; otherwise, <c>false</c>.</value>
        public static bool SupportsGZSum
        {
            get { return current.supportsGZSum; }
        }



    }
}
