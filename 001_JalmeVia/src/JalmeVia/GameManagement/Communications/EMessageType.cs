
/*
 * Byte-sized message type codes with the values 0x00, 0x02 and 0x03.
 */
namespace JalmeVia.GameManagement.Communications
{
    public enum EMessageType : byte
    {
        PlayerReady         = 0x00,
        MatchOptionChanged  = 0x02,
        PlayerLobbyInfo     = 0x03
   }
}
