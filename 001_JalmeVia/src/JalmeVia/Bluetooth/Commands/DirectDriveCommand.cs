/*
 * Turns left and right motor power into a four-byte drive packet and keeps the latest bytes in a
 * shared static array. Most other commands copy that array into their own packets, so whatever
 * this command last encoded rides along with them. UpdateCurrentBytes rebuilds the payload and
 * returns it.
 */
using GarraRel.Bluetooth.Commands;
using System;

namespace JalmeVia.Bluetooth.Commands
{
    public class DirectDriveCommand : RobotCommand
    {
        public const float BROADCAST_INTERVAL_FAST = 0.05f;
        public const float BROADCAST_INTERVAL_SLOW = 0.5f;

        /// <summary>
        /// Starts as a stopped state ('M' and 'N' with zero power) until the first drive payload is
        /// built.
        /// </summary>
        public static readonly byte[] CurrentBytes = new byte[4] { 0x4D, 0, 0x4E, 0 };
        public static bool IsPowerZero
        {
            get
            {
                return CurrentBytes[1] == 0 && CurrentBytes[3] == 0;
            }
        }

        public float LeftPower { get; set; }

        public float RightPower { get; set; }

        public byte[] UpdateCurrentBytes()
        {
            UpdatePayload();
            return Payload;
        }

        protected override byte[] UpdatePayloadInternal(byte[] aBuffer)
        {
            Array.Resize(ref aBuffer, 4);

            // Both powers zero gives the fixed stopped packet, which is also what IsPowerZero
            // checks for.
            if (LeftPower == 0 && RightPower == 0)
            {
                aBuffer[0] = (byte)'M';
                aBuffer[1] = 0;
                aBuffer[2] = (byte)'N';
                aBuffer[3] = 0;
            }
            else
            {
                aBuffer[0] = (byte)(LeftPower >= 0 ? 'M' : 'P');            // LeftPower direction, 'M' = fwd, 'P' = bck
                // Power is read as -1..1 scaled to a percentage, e.g. LeftPower -0.5 gives 'P'
                // then 50.
                aBuffer[1] = (byte)(Math.Abs(LeftPower) * 100F);            //  LeftPower 1 byte int value between 0 and 100

                aBuffer[2] = (byte)(RightPower >= 0 ? 'N' : 'Q');           // RightPower direction, 'N' = fwd, 'Q' = bck
                aBuffer[3] = (byte)(Math.Abs(RightPower) * 100F);           //  RightPower 1 byte int value between 0 and 100
            }

            // Copied into the shared array after building, so IsPowerZero and later packets see
            // this drive state.
            Buffer.BlockCopy(aBuffer, 0, CurrentBytes, 0, 4);
            return aBuffer;
        }
    }
}
