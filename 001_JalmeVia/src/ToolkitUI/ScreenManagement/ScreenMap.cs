using System;
using System.Collections.Generic;

namespace ToolkitUI.ScreenManagement
{
    /// <summary>
    /// The prefab, layer, background-car visibility and pause flag of each screen. A screen with no
    /// entry reads as default.
    /// </summary>
    [Serializable]
    public class ScreenMap
    {
        [Serializable]
        public struct Entry
        {
            public EScreen m_ScreenId;
            public ScreenData m_Data;
        }

        public List<Entry> m_Entries = new List<Entry>();

        public ScreenData this[EScreen aScreenId]
        {
            get { return m_Entries.Find(e => e.m_ScreenId == aScreenId).m_Data; }
        }
    }

    /// <summary>
    /// How each layer holds its screens. A layer with no entry reads as default.
    /// </summary>
    [Serializable]
    public class ScreenLayerMap
    {
        [Serializable]
        public struct Entry
        {
            public EScreenLayers m_Layer;
            public ScreenLayerData m_Data;
        }

        public List<Entry> m_Entries = new List<Entry>();

        public ScreenLayerData this[EScreenLayers aLayer]
        {
            get { return m_Entries.Find(e => e.m_Layer == aLayer).m_Data; }
        }
    }
}
