/*
 * Bit flags marking which player fields changed; for example, AvatarId | Team combines to 9.
 */
using System;

namespace JalmeVia.GameManagement
{
    [Flags]
    public enum PlayerDirtyFlags
    {
        None                    = 0,
        AvatarId                = 1 << 0,   //1
        Ready                   = 1 << 1,   //2
        Connected               = 1 << 2,   //4

        Team                    = 1 << 3,   //8  

    }
}
