/*
 * Serializable holder for two firmware version strings, one for the car and one for the goal.
 */
namespace GarraRel.BuildInfo
{
    [System.Serializable]
    public struct HardwareVersions
    {
        public string CarFWVersion;
        public string GoalFWVersion;
    }
}
