/*
 * Cinematic ids covering connection, match enter, each team scoring, and winning or losing.
 */
namespace JalmeVia
{
    public enum EGameCinematic
    {
        Connection = 0,
        MatchEnter,
        BlueTeamScored,
        OrangeTeamScored,
        WinMatch,
        LoseMatch,
    }
}
