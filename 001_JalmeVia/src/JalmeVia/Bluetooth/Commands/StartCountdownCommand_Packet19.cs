/*
 * Builds a one-byte packet holding only 'U', with no drive bytes or other fields attached.
 */
using GarraRel.Bluetooth.Commands;
using System;

namespace JalmeVia.Bluetooth.Commands
{
    public class StartCountdownCommand_Packet19 : RobotCommand
    {
        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 1);
            aBuffer[0] = (byte)'U';
            return aBuffer;
        }
    }
}
