/*
 * Holds, in an asset, the avatars a player can pick, each with an id, a name and a sprite.
 */
using System;
using UnityEngine;

namespace JalmeVia.GameManagement
{
    /// <summary>
    /// The avatars a player can pick.
    /// </summary>
    public class SOIconsConfiguration : ScriptableObject
    {
        [Serializable]
        public struct SAvatarIconConfig
        {
            public int m_Id;
            public string m_Name;
            public Sprite m_Icon;
        }

        [SerializeField]
        private SAvatarIconConfig[] m_AvatarIcons = new SAvatarIconConfig[0];

        /// <summary>
        /// Returns the serialized array itself, not a copy, so changes made by callers reach the
        /// asset.
        /// </summary>
        public SAvatarIconConfig[] GetAvatarIcons()
        {
            return m_AvatarIcons;
        }
    }
}
