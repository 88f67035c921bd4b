using UnityEngine;

namespace GarraRel.BuildInfo
{
    /// <summary>
    /// The build the app is: its version, as the player settings give it.
    /// </summary>
    public static class Build
    {
        public static VersionInfo VersionInfo => new VersionInfo { Version = Application.version };
    }

    public struct VersionInfo
    {
        public string Version;
    }
}
