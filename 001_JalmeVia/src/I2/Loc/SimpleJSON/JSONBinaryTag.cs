/*
 * Node kind tags that start at Array = 1, so FloatValue is 7.
 */
using UnityEngine;
using System;

namespace I2.Loc.SimpleJSON
{
	#region Types
	public enum JSONBinaryTag 
	{
		Array = 1,
		Class,
		Value,
		IntValue,
		DoubleValue,
		BoolValue,
		FloatValue,
	}
	#endregion
}
