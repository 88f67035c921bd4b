/*
 * Builds a six-byte 'D' packet with a game action code and the shared drive bytes from
 * DirectDriveCommand, and logs the action.
 */
using GarraRel.Bluetooth.Commands;
using System;
using UnityEngine;

namespace JalmeVia.Bluetooth.Commands
{
    public class GameActionCommand_Packet7 : RobotCommand
    {
        /// <summary>
        /// Each value is sent as the raw byte, not an ASCII digit, e.g. ScoreBUp goes out as 7, so
        /// renumbering changes the wire code.
        /// </summary>
        public enum GameAction
        {
            Start = 0,

            Stop = 1,

            GoToLobby = 2,

            Pause = 3,

            ScoreAUp = 4,

            ScoreADown = 5,

            Resume = 6,

            ScoreBUp = 7,

            ScoreBDown = 8,

            GoalStartFlashing = 9,

            GoalStopFlashing = 10,
        }

        public GameAction Action { get; set; }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 6);
            aBuffer[0] = (byte)'D';
            aBuffer[1] = (byte)Action;
            Buffer.BlockCopy(DirectDriveCommand.CurrentBytes, 0, aBuffer, 2, 4);

            Debug.LogFormat("GameAction Command: {0}", Action);
            return aBuffer;
        }
    }
}
