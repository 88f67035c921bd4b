namespace JalmeVia.GameManagement.Extensions
{
    public static class GameConfigurationExtensions
    {
        /// <summary>
        /// The configuration as the car reads it: bit 0 set for training, clear for multiplayer;
        /// bit 1 set for a game played for goals (most goals in time in training, best-of in
        /// multiplayer), clear for open play or a timed game.
        /// </summary>
        public static byte GetConfigFlags(this SGameConfiguration aConfiguration)
        {
            if (aConfiguration.mMode == EGameMode.Training)
                return (byte)(0b01 | (aConfiguration.mTrainingConfiguration.mTrainingMode == ETrainingMode.MostGoalsInTime ? 0b10 : 0));
            return (byte)(aConfiguration.mMultiplayerConfiguration.mMatchMode == EMatchMode.BestOf ? 0b10 : 0);
        }
    }
}
