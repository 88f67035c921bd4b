/*
 * Builds a six-byte packet: the letter 'X', the accept or reject code, then the four drive bytes
 * last stored by DirectDriveCommand, so the car's current motor state travels with the answer.
 */
using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class AcceptRejectSelectCommand_Packet6 : RobotCommand
    {
        public enum PlayerJoinAccept
        {
            /// <summary>
            /// These values go out as raw bytes, so Accept is sent as 50.
            /// </summary>
            Accept = 50, Reject = 51
        }

        public PlayerJoinAccept PlayerAccept { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 6);
            aBuffer[0] = (byte)'X';
            aBuffer[1] = (byte)PlayerAccept;
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 2, 4);

            Debug.LogFormat("AcceptRejectSelect Command: {0}", PlayerAccept);
            return aBuffer;
        }
    }
}
