/*
 * Builds an eight-byte 'X' packet carrying the hosting role as ASCII '0' or '1', a countdown in
 * hundredths of a second, and the shared drive bytes, then logs it.
 */
using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class MasterSlaveSelectCommand_Packet2 : RobotCommand
    {
        public enum HostingType
        {
            Master = (byte)'0', Slave = (byte)'1'
        }

        public HostingType Hosting { get; set; }

        public float GameStartCountdown { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 8);
            aBuffer[0] = (byte)'X';
            aBuffer[1] = (byte)Hosting;
            int countdownHundredths = (int)(GameStartCountdown * 100);
            // Big-endian 16 bits: a 3.5 s countdown gives 350, sent as 0x01 then 0x5E; only the
            // low 16 bits of the value are kept.
            aBuffer[2] = (byte)((countdownHundredths >> 8) & 0xFF);
            aBuffer[3] = (byte)(countdownHundredths & 0xFF);
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 4, 4);

            Debug.LogFormat("MasterSlaverSelect Command: {0}, countdown: {1}", Hosting, GameStartCountdown);
            return aBuffer;
        }
    }
}
