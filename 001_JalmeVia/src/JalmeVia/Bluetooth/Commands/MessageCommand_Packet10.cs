/*
 * Builds an eleven-byte 'W' packet: the target slot id written twice, then message bytes copied
 * from offset 3, leaving room for eight of them; a null message skips the copy.
 */
using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class MessageCommand_Packet10 : RobotCommand
    {
        public EPlayerSlotId TargetSlotId { get; set; }
        public byte[] MessageBytes { get; set; } 

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
			Array.Resize(ref aBuffer, 11);
            aBuffer[0] = (byte)'W';
            aBuffer[1] = (byte)TargetSlotId;
            aBuffer[2] = (byte)TargetSlotId;

            if (MessageBytes != null)
			{
				Buffer.BlockCopy(MessageBytes, 0, aBuffer, 3, MessageBytes.Length);
			}
						 
			return aBuffer;
        }
    }
}
