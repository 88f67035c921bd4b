/*
 * Audio category bit flags, so values combine with bitwise OR; None sets no bits.
 */
using System;
using UnityEngine;

namespace GarraRel
{
    //---------------------------------------------------
    [Flags]
    public enum EAudioType
    {
        None = 0x0000,
        Sfx = 0x0001,
        Music = 0x0002,
        VoiceOver = 0x0004,
        Stinger = 0x0008
    };
}
