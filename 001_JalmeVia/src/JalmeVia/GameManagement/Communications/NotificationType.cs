
/*
 * Byte notification codes, each equal to the ASCII code of a capital letter; for example, 'G'
 * casts to 71 for GameConfig.
 */
namespace JalmeVia.GameManagement.Communications
{
    public enum NotificationType : byte
    {
        GameConfig          = (byte)'G',    //71
        VehicleInfo         = (byte)'E',    //69
        Message             = (byte)'W',    //87
        GameInfo            = (byte)'A',    //65
        FirmwareVersion     = (byte)'T',    //84
        CarIcons            = (byte)'H',    //72
        LobbyEvent          = (byte)'K',    //75
        Invitation          = (byte)'I',    //73
    }
}
