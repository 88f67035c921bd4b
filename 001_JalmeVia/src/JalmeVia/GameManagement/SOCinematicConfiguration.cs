/*
 * Holds, in an asset, the video clip of each game cinematic, looked up by a linear search.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// The video of each game cinematic.
    /// </summary>
    public class SOCinematicConfiguration : ScriptableObject
    {
        [Serializable]
        public struct SCinematic
        {
            public EGameCinematic m_Cinematic;
            public VideoClip m_Clip;
        }

        public SCinematic[] m_Cinematics = new SCinematic[0];

        public VideoClip GetCinematicVideo(EGameCinematic aCinematic)
        {
            // With no entry for the cinematic, Find returns a default struct and the clip is null;
            // with duplicates, the first wins.
            return Array.Find(m_Cinematics, c => c.m_Cinematic == aCinematic).m_Clip;
        }
    }
}
