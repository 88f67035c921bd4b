/*
 * Serializable pair of float bounds. Unity serializes the private fields, and code reads them
 * through the Min and Max properties.
 */
using System;
using UnityEngine;

namespace GarraRel.Utility.Common
{
	[Serializable]
	public struct FloatRange
	{
		public float Min		{ get { return m_Min; } }
		public float Max		{ get { return m_Max; } }

		[SerializeField]
		private float m_Min;
		[SerializeField]
		private float m_Max;

		public FloatRange(float aMin, float aMax)
		{
			m_Min = aMin;
			m_Max = aMax;
		}

		/// <summary>
		/// Scales both ends without reordering them. A negative multiplier gives Min above Max,
		/// e.g. (1, 2) * -1 = (-1, -2).
		/// </summary>
		public static FloatRange operator*(FloatRange aRange, float aMultiplier)
		{
			return new FloatRange(aRange.Min * aMultiplier, aRange.Max * aMultiplier);
		}

		/// <summary>
		/// Because FloatRange is a struct, this overwrites only the instance it is called on, not
		/// copies held elsewhere.
		/// </summary>
		public void CopyFrom(FloatRange aRange)
		{
			m_Min = aRange.Min;
			m_Max = aRange.Max;
		}
	}
}
