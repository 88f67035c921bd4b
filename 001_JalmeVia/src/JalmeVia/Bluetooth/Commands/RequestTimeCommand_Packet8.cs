using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    /// <summary>
    /// Packet 'T' of 5 bytes: the letter, then the time left in minutes and seconds.
    /// </summary>
    public class RequestTimeCommand_Packet8 : RobotCommand
    {
        public int TotalSeconds { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 5);
            aBuffer[0] = (byte)'T';
            aBuffer[1] = (byte)(TotalSeconds / 60);
            aBuffer[2] = (byte)(TotalSeconds % 60);

			Debug.LogFormat("SetTime Command: {0:00}:{1:00}", aBuffer[1], aBuffer[2]);
            return aBuffer;
        }
    }
}
