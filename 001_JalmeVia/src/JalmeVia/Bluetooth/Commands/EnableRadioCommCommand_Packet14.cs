/*
 * Builds a six-byte packet: 'E', then ASCII '1' or '0' for whether the radio system is enabled,
 * then the four shared drive bytes from DirectDriveCommand.
 */
using GarraRel.Bluetooth.Commands;
using System;

namespace JalmeVia.Bluetooth.Commands
{
    public class EnableRadioCommCommand_Packet14 : RobotCommand
    {
        public bool EnableRadioSystem { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 6);
            aBuffer[0] = (byte)'E';
            aBuffer[1] = (byte)(EnableRadioSystem ? '1' : '0');
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 2, 4);
            return aBuffer;
        }
    }
}
