using System.Text;

namespace JalmeVia.Bluetooth.Notifications
{
    /// <summary>
    /// 'A': goals A and B, the time left in seconds (big-endian), the game state, the game
    /// configuration byte, then the car's battery from 0 to 100.
    /// </summary>
    public class GameInfoNotification_Packet9
    {
        public int GoalsA { get; private set; }
        public int GoalsB { get; private set; }
        public int TimeLeft { get; private set; }
        public EMatchState State { get; private set; }
        public byte GameConfigurationByte { get; private set; }
        public float VehicleBatteryLevel { get; private set; }

        public void Read(byte[] aBytes)
        {
            GoalsA = aBytes[1];
            GoalsB = aBytes[2];
            TimeLeft = (aBytes[3] << 8) | aBytes[4];
            State = (EMatchState)aBytes[5];
            GameConfigurationByte = aBytes[6];
            VehicleBatteryLevel = aBytes[7] / 100f;
        }
    }

    /// <summary>
    /// 'T' followed by the firmware version in ASCII.
    /// </summary>
    public class FirmwareVersionNotification_Packet
    {
        public string FirmwareVersion { get; private set; }

        public void Read(byte[] aBytes)
        {
            FirmwareVersion = Encoding.ASCII.GetString(aBytes, 1, aBytes.Length - 1);
        }
    }
}
