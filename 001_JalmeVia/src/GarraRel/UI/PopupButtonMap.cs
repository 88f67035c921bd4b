/*
 * Looks up a standard popup button's configuration by scanning a serializable list of
 * button-to-config entries.
 */
using System;
using System.Collections.Generic;

namespace GarraRel.UI
{
    /// <summary>
    /// The look and result of each standard popup button.
    /// </summary>
    [Serializable]
    public class PopupButtonMap
    {
        [Serializable]
        public struct Entry
        {
            public ECustomPopupButton m_Button;
            public PopupGeneric.CustomPopupButtonConfig m_Config;
        }

        public List<Entry> m_Entries = new List<Entry>();

        public PopupGeneric.CustomPopupButtonConfig this[ECustomPopupButton aButton]
        {
            // When no entry matches, Find returns a default Entry, so the result is the config of
            // that default Entry.
            get { return m_Entries.Find(e => e.m_Button == aButton).m_Config; }
        }
    }
}
