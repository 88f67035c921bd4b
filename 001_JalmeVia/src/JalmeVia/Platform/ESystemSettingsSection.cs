/*
 * Identifies a system settings section: General is 0, Bluetooth 1 and Location 2.
 */
namespace JalmeVia.Platform
{
    public enum ESystemSettingsSection
    {
        General     = 0,
        Bluetooth   = 1,
        Location    = 2
    }
}
