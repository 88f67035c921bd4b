
/*
 * Requests and exposes a firmware version and reports whether an update is required.
 */
namespace JalmeVia.Device
{
    public interface IFirmwareVersionValidator
    {
        string Version { get; }
        void RequestVersion();

        void Dispose();

        bool CheckVersionUpdateRequired();
    }
}
