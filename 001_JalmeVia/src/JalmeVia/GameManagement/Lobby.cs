using System;
using System.Collections.Generic;
using System.Linq;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.GameManagement.Extensions;
using UnityEngine.Events;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// What a player's car can play with; only All is asked for so far.
    /// </summary>
    [Flags]
    public enum EPlayerCharacteristicsCompat
    {
        None = 0,
        All = ~0,
    }

    /// <summary>
    /// A player in a lobby, on the slot the car's radio gave it.
    /// </summary>
    public class Player
    {
        public ETeam Team { get; internal set; }
        public int AvatarId { get; set; }
        public bool IsReady { get; set; }
        public EPlayerSlotId PlayerSlotId { get; internal set; }

        public Player(ETeam aTeam)
        {
            Team = aTeam;
        }

        public bool IsLocal()
        {
            return this is LocalPlayer;
        }

        /// <summary>
        /// Blue scores into goal B, orange into goal A.
        /// </summary>
        public EGoal GetTeamScoringGoal()
        {
            return Team == ETeam.Orange ? EGoal.GoalA : EGoal.GoalB;
        }
    }

    /// <summary>
    /// The player on this phone.
    /// </summary>
    public class LocalPlayer : Player
    {
        public LocalPlayer() : base(ETeam.Blue)
        {
        }
    }

    public class Team
    {
        public IList<Player> Players { get; internal set; }
    }

    /// <summary>
    /// The players gathered for a game and the configuration they play. The host's changes are
    /// sent to the others; theirs arrive through the same setters, which raise the events.
    /// </summary>
    public class Lobby
    {
        public readonly UnityEvent<SGameConfiguration> ConfigurationChanged = new UnityEvent<SGameConfiguration>();
        public readonly UnityEvent<EControlSpeed> CarSpeedChanged = new UnityEvent<EControlSpeed>();
        public readonly UnityEvent<Player> PlayerJoined = new UnityEvent<Player>();
        public readonly UnityEvent<Player> PlayerLeft = new UnityEvent<Player>();
        public readonly UnityEvent<Player, bool> PlayerReadyChanged = new UnityEvent<Player, bool>();

        private readonly List<Player> mPlayers = new List<Player>();

        public SGameConfiguration Configuration { get; private set; }
        public EControlSpeed CarSpeed { get; private set; }
        public Player MasterPlayer { get; private set; }
        public IList<Player> Players => mPlayers;

        /// <summary>
        /// Blue, then orange.
        /// </summary>
        public Team[] Teams
        {
            get
            {
                return new[] { ETeam.Blue, ETeam.Orange }.Select(t => new Team { Players = mPlayers.Where(p => p.Team == t).ToList() }).ToArray();
            }
        }

        public Lobby(SGameConfiguration aConfiguration, EControlSpeed aCarSpeed, Player aMasterPlayer)
        {
            Configuration = aConfiguration;
            CarSpeed = aCarSpeed;
            MasterPlayer = aMasterPlayer;
            mPlayers.Add(aMasterPlayer);
        }

        public void SetConfiguration(SGameConfiguration aConfiguration)
        {
            Configuration = aConfiguration;
            ConfigurationChanged.Invoke(aConfiguration);
        }

        public void SetCarSpeed(EControlSpeed aCarSpeed)
        {
            CarSpeed = aCarSpeed;
            CarSpeedChanged.Invoke(aCarSpeed);
        }

        public static ETeam TeamOf(EPlayerSlotId aSlot)
        {
            return aSlot < EPlayerSlotId.Orange1 ? ETeam.Blue : ETeam.Orange;
        }

        public Player GetPlayer(EPlayerSlotId aSlot)
        {
            return mPlayers.Find(p => p.PlayerSlotId == aSlot);
        }

        /// <summary>
        /// Takes in the players of the slots set, the local one on its own slot, the others with
        /// their slot's avatar, and lets go of the rest; the master stays.
        /// </summary>
        internal void SetSlots(EPlayerSlotId aSlots, LocalPlayer aLocalPlayer, byte[] aAvatarIds)
        {
            foreach (Player lPlayer in mPlayers.Where(p => p != MasterPlayer && p.PlayerSlotId != EPlayerSlotId.None && (aSlots & p.PlayerSlotId) == 0).ToList())
            {
                mPlayers.Remove(lPlayer);
                PlayerLeft.Invoke(lPlayer);
            }
            for (var lSlot = EPlayerSlotId.Blue1; lSlot <= EPlayerSlotId.Orange3; lSlot = (EPlayerSlotId)((int)lSlot << 1))
            {
                if ((aSlots & lSlot) == 0 || GetPlayer(lSlot) != null)
                    continue;
                Player lPlayer = lSlot == aLocalPlayer.PlayerSlotId ? aLocalPlayer : new Player(TeamOf(lSlot)) { PlayerSlotId = lSlot, AvatarId = aAvatarIds[lSlot.ToIndex()] };
                mPlayers.Add(lPlayer);
                PlayerJoined.Invoke(lPlayer);
            }
        }
    }
}
