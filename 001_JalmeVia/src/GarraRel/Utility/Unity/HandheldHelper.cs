/*
 * Makes the device vibrate once through Unity's Handheld API.
 */
using UnityEngine;

namespace GarraRel.Utility.Unity
{
    public static class HandheldHelper
    {
        public static void Vibrate()
        {
            Handheld.Vibrate();
        }
    }
}
