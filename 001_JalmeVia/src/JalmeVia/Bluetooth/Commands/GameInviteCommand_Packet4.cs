/*
 * Builds a five-byte invite packet: 'I' followed directly by the four shared drive bytes from
 * DirectDriveCommand, with no other fields, and logs it.
 */
using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class GameInviteCommand_Packet4 : RobotCommand
    {
        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 5);
            aBuffer[0] = (byte)'I';
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 1, 4);

            Debug.LogFormat("GameInvite Command");
            return aBuffer;
        }
    }
}
