/*
 * Builds an eight-byte 'G' packet: the flags byte from the game configuration, room id and car
 * speed as ASCII digits, then the shared drive bytes, and logs the flags byte.
 */
using GarraRel.Bluetooth.Commands;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.GameManagement;
using JalmeVia.GameManagement.Extensions;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class SetGameConfigurationCommand_Packet3 : RobotCommand
    {
        public SGameConfiguration Configuration { get; set; }
        public byte RoomId { get; set; }
        public EControlSpeed CarSpeed { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 8);
            aBuffer[0] = (byte)'G';
            aBuffer[1] = Configuration.GetConfigFlags();
            // Adding 48 turns 0–9 into the characters '0'–'9', e.g. room 3 is sent as '3' (51);
            // the same is done for the speed value.
            aBuffer[2] = (byte)(RoomId+48);
            aBuffer[3] = (byte)(CarSpeed + 48);
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 4, 4);

            Debug.LogFormat("SetGameConfiguration Command : {0}", aBuffer[1]);
            return aBuffer;
        }
    }
}
