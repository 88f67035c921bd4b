using System.Collections.Generic;

namespace JalmeVia.Device
{
    /// <summary>
    /// Holds the table of known firmware profiles and matches advertised service UUIDs against each
    /// profile's information service UUID.
    /// </summary>
    public static class FirmwareVersions
    {
        /// <summary>
        /// Finds a supported Device firmware profile based on the device or DFU service UUID
        /// </summary>
        /// <returns>The target support profile.</returns>
        public static FirmwareInformation FindByService(IEnumerable<string> aServiceUuids)
        {
            // The first profile that matches wins, so the order of the input decides which profile
            // comes back when several IDs match.
            foreach (string serviceUuid in aServiceUuids)
            {
                var profile = FindByService(serviceUuid);
                if (profile != null)
                    return profile;
            }
            return null;
        }

        /// <summary>
        /// Finds a supported Device firmware profile based on the device or DFU service UUID
        /// </summary>
        /// <returns>The target support profile.</returns>
        public static FirmwareInformation FindByService(string aServiceUuid)
        {
            // Normalizes the input before the exact compare. For example, "[6E400001-...]" becomes
            // "6e400001-...". Only brackets at the ends are trimmed, so whitespace or braces still
            // cause a miss. A null argument throws here.
            aServiceUuid = aServiceUuid.ToLower();
            aServiceUuid = aServiceUuid.Trim(new char[] { '[', ']' });
            // Linear scan, so when two profiles share a UUID the earlier entry in the table wins.
            for (int i = 0; i < versionConstants.Length; i++)
            {
                if (versionConstants[i].deviceInformationService_UUID == aServiceUuid)
                {
                    return versionConstants[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Determines whether aServiceUuids contains a profile matching any of the supported list
        /// </summary>
        /// <returns><c>true</c> if is supported device service the specified aServiceUuids; otherwise, <c>false</c>.</returns>
        /// <param name="aServiceUuids"></param>
        public static bool IsSupportedDeviceService(IEnumerable<string> aServiceUuids)
        {
            foreach (string serviceUuid in aServiceUuids)
            {
                if (IsSupportedDeviceService(serviceUuid))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Determines whether aServiceUuid is in our known profile list.
        /// </summary>
        /// <returns><c>true</c> if is supported device service the specified aServiceUuid; otherwise, <c>false</c>.</returns>
        /// <param name="aServiceUuid"></param>
        public static bool IsSupportedDeviceService(string aServiceUuid)
        {
            // Uses the same normalization as FindByService, so the two methods always agree about
            // which IDs are supported.
            aServiceUuid = aServiceUuid.ToLower();
            aServiceUuid = aServiceUuid.Trim(new char[] { '[', ']' });
            for (int i = 0; i < versionConstants.Length; i++)
            {

                if (versionConstants[i].deviceInformationService_UUID == aServiceUuid)
                    return true;

            }
            return false;

        }

        /// <summary>
        /// Each entry relies on the default information service UUID unless a subclass overrides
        /// it. Adding a profile here makes its UUID recognized.
        /// </summary>
        static readonly FirmwareInformation[] versionConstants = new FirmwareInformation[]{
			new FirmwareInformation ("1.0.0"),

		};
    }
}
