namespace JalmeVia.GameManagement
{
    /// <summary>
    /// How a game is played: its mode and options.
    /// </summary>
    public class SGameConfiguration
    {
        public EGameMode mMode;
    }

    /// <summary>
    /// The players gathered for a game and the configuration they play.
    /// </summary>
    public class Lobby
    {
        public SGameConfiguration Configuration { get; private set; }

        public Lobby(SGameConfiguration aConfiguration)
        {
            Configuration = aConfiguration;
        }
    }

    /// <summary>
    /// One game played by a lobby.
    /// </summary>
    public class Match
    {
        public Lobby Lobby { get; private set; }

        public Match(Lobby aLobby)
        {
            Lobby = aLobby;
        }
    }

    /// <summary>
    /// How a game ended for the local player.
    /// </summary>
    public class GameResult
    {
        public int PlayerScore { get; set; }
    }

    public class MatchResult : GameResult
    {
        public ETeam PlayerTeam { get; set; }
        public bool IsWinner { get; set; }
    }

    public class TrainingResult : GameResult
    {
        public int Goals { get; set; }
    }
}
