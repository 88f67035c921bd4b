/*
 * The Bluetooth or Location features, and the Done or Canceled result of a request.
 */
namespace JalmeVia.Platform
{
    public enum EFeatureRequestResult
    {
        Done,
        Canceled,
    }

    public enum EPlatformFeature
    {
        Bluetooth,
        Location
    }
}
