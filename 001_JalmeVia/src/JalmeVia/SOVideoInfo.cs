using System;
using I2.Loc;
using UnityEngine;

namespace JalmeVia
{
    /// <summary>
    /// The steps of an instructions video: where each starts and ends in the clip, and its text.
    /// Index selects the step the getters speak of.
    /// </summary>
    public class SOVideoInfo : ScriptableObject
    {
        [Serializable]
        public struct SStep
        {
            public float m_StartTime;
            public float m_EndTime;
            public string m_DescriptionLocId;
        }

        [SerializeField]
        private SStep[] m_Steps = new SStep[0];

        public int StepCount
        {
            get { return m_Steps.Length; }
        }

        public int Index { private get; set; }

        public string GetDescription()
        {
            return ScriptLocalization.Get(m_Steps[Index].m_DescriptionLocId);
        }

        public long GetStartFrame(float aFrameRate)
        {
            return (long)(m_Steps[Index].m_StartTime * aFrameRate);
        }

        public float GetEndFrame(float aFrameRate)
        {
            return m_Steps[Index].m_EndTime * aFrameRate;
        }
    }
}
