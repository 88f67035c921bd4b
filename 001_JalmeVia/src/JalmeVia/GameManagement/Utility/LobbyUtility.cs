/*
 * Copies lists of lobby players and clears the ready flags of a lobby's players.
 */
using GarraRel.Utility.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeVia.GameManagement.Utility
{
    public static class LobbyUtility
    {
        public static Player[] DuplicatePlayers(IList<Player> aPlayers)
        {
            if (aPlayers == null)
            {
                // Null input gives an empty array, and null entries stay null in the copy.
                return new Player[0];
            }

            int length = aPlayers.Count;
            Player[] returnValue = new Player[length];
            for (int i = 0; i < length; ++i)
            {
                returnValue[i] = DuplicatePlayer(aPlayers[i]);
            }
            return returnValue;
        }

        public static Player DuplicatePlayer(Player aPlayer)
        {
            if (aPlayer == null)
            {
                return null;
            }
            // Only the team, passed through the constructor, and AvatarId are carried over to the
            // new Player.
            return new Player(aPlayer.Team)
            {
                AvatarId = aPlayer.AvatarId
            };
        }

        public static void ResetPlayersReadyState(Lobby aLobby)
        {
            // ForEach comes from the toolkit extensions, and the lobby and its player list must
            // not be null.
            aLobby.Players.ForEach((Player aPlayer) =>
            {
                aPlayer.IsReady = false;
            });
        }
    }
}
