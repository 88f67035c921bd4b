/*
 * Enums for control speed and movement status, each member with a fixed integer value.
 */
namespace JalmeVia.Bluetooth.Controllers
{
    // Sent to client direction.
    public enum EControlSpeed
    {
        /// <summary>
        /// -1 lies outside the 0 to 2 range of the real speeds.
        /// </summary>
        Unknown = -1,
        Slow = 0,
        Normal = 1,
        Fast = 2
    }

    // Sent to client direction.
    public enum EControlStatus
    {
        Stop = 0,
        Forward = 1,
        Backward = 2,
        SpinLeft = 3,
        SpinRight = 4,
        ForwardLeft = 5,
        ForwardRight = 6,
        BackwardLeft = 7,
        BackwardRight = 8
    }
}
