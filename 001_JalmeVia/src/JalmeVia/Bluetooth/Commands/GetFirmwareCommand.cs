/*
 * Builds a one-byte packet holding just 'T'; UpdateCurrentBytes rebuilds the payload and returns
 * it, like DirectDriveCommand's method of the same name.
 */
using GarraRel.Bluetooth.Commands;
using System;

namespace JalmeVia.Bluetooth.Commands
{
    public class GetFirmwareCommand : RobotCommand
    {
        public byte[] UpdateCurrentBytes()
        {
            UpdatePayload();
            return Payload;
        }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 1);
            aBuffer[0] = (byte)'T';
            return aBuffer;
        }
    }
}
