/*
 * Auto-connection choices for a Bluetooth device; None is zero.
 */
namespace GarraRel.Bluetooth.Device
{
    //--------------------------------------------------
    public enum EAutoConnectionMode
    {
        None = 0,
        ConnectToFirst,
        ConnectToUsn,
        ConnectToAddress
    };
}
