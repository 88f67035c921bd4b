/*
 * Selects one of three input controller layouts: DualWheel, DualAxis or Single.
 */
using UnityEngine;

namespace JalmeVia.Bluetooth.Controllers
{
    public enum InputControllerLayoutMode
    { 
        DualWheel,
        DualAxis,
        Single
    }
}
