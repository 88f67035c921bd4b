/*
 * Lobby warnings as bit flags, so several can be set together; for example, RoomFull |
 * HostDisconnected is 9.
 */
using System;

namespace JalmeVia
{
    [Flags]
    public enum ELobbyWarning
    {
        None                    = 0,        //0
        RoomFull                = 1 << 0,   //1
        AlreadyHaveHost         = 1 << 1,   //2
        NoGameCreated           = 1 << 2,   //4
        HostDisconnected        = 1 << 3,   //8

        GoalADisconnected       = 1 << 5,   //32
        GoalBDisconnected       = 1 << 6,   //64

    }
}
