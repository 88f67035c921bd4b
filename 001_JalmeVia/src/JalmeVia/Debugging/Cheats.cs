namespace JalmeVia.Debugging
{
    /// <summary>
    /// Switches the cheats screen sets for testing; all off in a normal run.
    /// </summary>
    public static class Cheats
    {
        /// <summary>
        /// Firmware releases come from the test channel instead of production.
        /// </summary>
        public static bool EnableTestReleaseEnvironment;

        public static bool SkipGoalConnectionCheck;

        public static bool AllowSoloMultiplayerGame;

        /// <summary>
        /// Screens behave as if a car were connected and ready.
        /// </summary>
        public static bool ConnectedByCheat;
    }
}
