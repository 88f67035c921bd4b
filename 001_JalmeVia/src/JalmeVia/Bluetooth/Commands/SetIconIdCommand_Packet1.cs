/*
 * Builds a six-byte 'C' packet carrying the car icon id cast to one byte, followed by the shared
 * drive bytes from DirectDriveCommand, and logs the id.
 */
using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class SetIconIdCommand_Packet1 : RobotCommand
    {
        public int CarIconId { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 6);
            aBuffer[0] = (byte)'C';
            aBuffer[1] = (byte)CarIconId;
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 2, 4);

            Debug.LogFormat("SetId Command : {0}", CarIconId);
            return aBuffer;
        }
    }
}
