/*
 * Match enums: a byte bit mask of the six player slots, plus team, goal and match state.
 */
using System;

namespace JalmeVia
{
    #region Enums

    [Flags]
    public enum EPlayerSlotId : byte
    {
        None    = 0x00,
        //Blue
        Blue1   = 1 << 0,
        Blue2   = 1 << 1,
        Blue3   = 1 << 2,
        //Orange
        Orange1 = 1 << 3,
        Orange2 = 1 << 4,
        Orange3 = 1 << 5,

        /// <summary>
        /// 63 is 1+2+4+8+16+32, the union of every Blue and Orange slot.
        /// </summary>
        All = 63,
    }

    public enum ETeam
    {
        /// <summary>
        /// A zeroed ETeam reads as Blue, not None.
        /// </summary>
        None = -1,
        Blue = 0,
        Orange = 1
    }

    //web
    public enum EGoal
    {
        GoalA = 0,
        GoalB
    }

    //web
    public enum EMatchState
    {
        None = 0,
        Ready,
        Starting,
        Running,
        Paused,
        Ended
    }
    #endregion
}
