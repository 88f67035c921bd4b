using System;
using JalmeVia.Bluetooth.Controllers;
using UnityEngine.Assertions;

namespace JalmeVia.GameManagement.Communications
{
    /// <summary>
    /// Encapulates a message that can be sent to the phone or remote
    /// </summary>
    public abstract class GameMessage
    {
        /// <summary>
        /// Raw byte data
        /// </summary>
        protected readonly byte[] mBytes;

     
        /// <summary>
        /// Returns encapulated data as bytes
        /// </summary>
        /// <returns></returns>
        public abstract byte[] GetBytes();

        /// <summary>
        /// Sets the internal
        /// </summary>
        /// <param name="aBytes"></param>
        public abstract void FromBytes(byte[] aBytes);

        /// <summary>
        /// /constructor
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="aMessageLength"></param>
        protected GameMessage(EMessageType aType, int aMessageLength)
        {
            // aMessageLength must be at least 1, because byte 0 always holds the message type and
            // the payload starts at byte 1.
            mBytes = new byte[aMessageLength];
            mBytes[0] = (byte)aType;

        }

       
    }

    /// <summary>
    /// Signals the speed option has been changed by the user in the options screen
    /// </summary>
    public class MatchOptionChangedMessage : GameMessage
    {
        /// <summary>
        /// Layout is [type, speed].
        /// </summary>
        public MatchOptionChangedMessage() : base(EMessageType.MatchOptionChanged, 2) { }

        public EControlSpeed CarSpeedOption { get; set; }

        /// <summary>
        /// Returns encapulated data as bytes
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            // Offset 48 stores the speed as an ASCII digit, so speed value 2 goes out as byte 50,
            // the character '2'. Values above 207 do not fit in the byte.
            mBytes[1] = (byte)((int)CarSpeedOption+48);
            return mBytes;
        }

        public override void FromBytes(byte[] aBytes)
        {
            // Reverses the +48 offset. aBytes must hold at least two bytes.
            CarSpeedOption = (EControlSpeed)(aBytes[1]-48);
        }
    }

    /// <summary>
    ///Information showed on the phone about player state
    /// </summary>
    public class PlayerLobbyInfoMessage : GameMessage
    {
        /// <summary>
        /// Layout is [type, slot, wins low, wins high, battery percent].
        /// </summary>
        public PlayerLobbyInfoMessage() : base(EMessageType.PlayerLobbyInfo, 5) { }

        public EPlayerSlotId PlayerSlotId { get; set; }

        public Int16 TotalWins { get; set; }

        /// <summary>
        /// Gets or sets the car battery as a normalized value
        /// </summary>
        /// <value>
        /// The car battery.
        /// </value>
        public float CarBattery { get; set; }

        /// <summary>
        /// Returns encapulated data as bytes
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            mBytes[1] = (byte)PlayerSlotId;

            // BitConverter uses the machine's byte order, little-endian on typical targets, so the
            // receiver must decode with the same order.
            var win = BitConverter.GetBytes(TotalWins);
            Array.Copy(win, 0, mBytes, 2, 2);
            //scale car battery to 100
            mBytes[4] = (byte)(CarBattery * 100);
            return mBytes;
        }


        public override void FromBytes(byte[] aBytes)
        {
            PlayerSlotId = (EPlayerSlotId)aBytes[1];
            TotalWins = BitConverter.ToInt16(aBytes,2);
            // Gives back the value at 0.01 resolution, so 0.876 round-trips as 0.87.
            CarBattery = aBytes[4] / 100.0f;
        }
    }

    /// <summary>
    /// Layout is [type, slot of the ready player].
    /// </summary>
    public class PlayerReadyMessage : GameMessage
    {
        public PlayerReadyMessage() : base(EMessageType.PlayerReady, 2) { }

        public EPlayerSlotId ReadyPlayersSlotId { get; set; }

        /// <summary>
        /// Returns encapulated data as bytes
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            mBytes[1] = (byte)ReadyPlayersSlotId;
            return mBytes;
        }

        public override void FromBytes(byte[] aBytes)
        {
            ReadyPlayersSlotId = (EPlayerSlotId)aBytes[1];
        }
    }

   

    /// <summary>
    /// Encapulates Timer messages for Game State Manager
    /// </summary>
    public class SGameTimers {
        public float RemainingTime;
        public float CountdownTime;
    }
}
