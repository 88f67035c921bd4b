/*
 * Converts between a string of four hex digits and a pair of bytes.
 */
using System;
using System.Globalization;

namespace JalmeVia.GameManagement.Utility
{
    public static class AddressHelper
    {
        public static void GetBytes(string aAddress, out byte aByte0, out byte aByte1)
        {
            // Null becomes four zeros and shorter text is left-padded, so A gives the bytes 0x00
            // and 0x0A. Text longer than four characters has only its first four read, and non-hex
            // text throws.
            aAddress = aAddress ?? "0000";
            aAddress = aAddress.PadLeft(4, '0');
            aByte0 = Byte.Parse(aAddress.Substring(0, 2), NumberStyles.AllowHexSpecifier);
            aByte1 = Byte.Parse(aAddress.Substring(2, 2), NumberStyles.AllowHexSpecifier);
        }

        public static string FromBytes(byte aByte0, byte aByte1)
        {
            // Writes each byte as two uppercase digits, so 0x00 and 0x0A give 000A.
            return aByte0.ToString("X2") + aByte1.ToString("X2");
        }
    }
}
