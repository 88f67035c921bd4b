namespace JalmeVia.GameManagement.Extensions
{
    public static class GameConfigurationExtensions
    {
        /// <summary>
        /// The configuration as the car reads it: 0b1 for training, whatever its challenge (the
        /// game nearby reads as a training from that value alone); for multiplayer, bit 1 set for
        /// a best-of, clear for a timed game.
        /// </summary>
        public static byte GetConfigFlags(this SGameConfiguration aConfiguration)
        {
            if (aConfiguration.mMode == EGameMode.Training)
                return 0b1;
            return (byte)(aConfiguration.mMultiplayerConfiguration.mMatchMode == EMatchMode.BestOf ? 0b10 : 0);
        }

        /// <summary>
        /// Takes the mode from the flags the car passed on; times, goals and the training's
        /// challenge stay.
        /// </summary>
        public static void SetConfigFlags(this SGameConfiguration aConfiguration, byte aFlags)
        {
            aConfiguration.mMode = (aFlags & 0b01) != 0 ? EGameMode.Training : EGameMode.Multiplayer;
            if (aConfiguration.mMode == EGameMode.Multiplayer)
                aConfiguration.mMultiplayerConfiguration.mMatchMode = (aFlags & 0b10) != 0 ? EMatchMode.BestOf : EMatchMode.TimedGame;
        }

        public static string GetGameModeLabel(this SMultiplayerConfiguration aConfiguration)
        {
            return I2.Loc.ScriptLocalization.Get(aConfiguration.mMatchMode == EMatchMode.BestOf ? "CONTENT/LOBBY/Options/ModeGoals" : "CONTENT/LOBBY/Options/ModeTime");
        }

        /// <summary>
        /// The minutes of a timed game, the goals to win of a best-of.
        /// </summary>
        public static string GetGameOptionLabel(this SMultiplayerConfiguration aConfiguration)
        {
            return aConfiguration.mMatchMode == EMatchMode.BestOf
                ? string.Format(I2.Loc.ScriptLocalization.Get(Constants.GOALS_TO_REACH_FORMAT_LOCID), aConfiguration.mGoalsToReach)
                : string.Format(I2.Loc.ScriptLocalization.Get(Constants.TIME_LIMIT_MIN_FORMAT_LOCID), (int)aConfiguration.mTimedGameTime / 60);
        }

        public static string GetGameDescriptionLabel(this SMultiplayerConfiguration aConfiguration)
        {
            return aConfiguration.mMatchMode == EMatchMode.BestOf
                ? string.Format(I2.Loc.ScriptLocalization.Get("CONTENT/VERSUS/DescGoals"), aConfiguration.mGoalsToReach)
                : I2.Loc.ScriptLocalization.Get("CONTENT/VERSUS/DescTime");
        }

        public static bool IsTraining(this SGameConfiguration aConfiguration)
        {
            return aConfiguration.mMode == EGameMode.Training;
        }

        public static bool IsMultiplayer(this SGameConfiguration aConfiguration)
        {
            return aConfiguration.mMode == EGameMode.Multiplayer;
        }

        /// <summary>
        /// Training with no time limit.
        /// </summary>
        public static bool IsOpenPlay(this SGameConfiguration aConfiguration)
        {
            return aConfiguration.IsTraining() && aConfiguration.mTrainingConfiguration.mTrainingMode == ETrainingMode.OpenPlay;
        }

        /// <summary>
        /// The warnings that refuse a lobby: another host, no game to join, a full room.
        /// </summary>
        public static bool AnyOfLobbyCreationWarning(this ELobbyWarning aWarnings)
        {
            return (aWarnings & LOBBY_CREATION_WARNINGS) != 0;
        }

        public const ELobbyWarning LOBBY_CREATION_WARNINGS = ELobbyWarning.RoomFull | ELobbyWarning.AlreadyHaveHost | ELobbyWarning.NoGameCreated;

        /// <summary>
        /// Blue1 is 0 to Orange3 5; -1 for no single slot.
        /// </summary>
        public static int ToIndex(this EPlayerSlotId aSlot)
        {
            for (int i = 0; i < 6; ++i)
            {
                if (aSlot == (EPlayerSlotId)(1 << i))
                    return i;
            }
            return -1;
        }
    }
}
