/*
 * Flags for throttle and steering; both together give 3.
 */
using JalmeVia.Bluetooth.Controllers;
using System;

namespace JalmeVia.RemoteControl.Controls
{
    [Flags]
    public enum EInputControlAction
    {
        None        = 0,
        Throttle    = 1,
        Steering    = 2,
    }
}
