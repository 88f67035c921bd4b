/*
 * Enum comparisons: name text, equality against a list of values (any, all, none), and bit-flag
 * tests that read both sides as int.
 */
using System;

namespace GarraRel.Utility.Extensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// The value's name, as analytics record it.
		/// </summary>
		public static string GetName(this Enum aEnum)
		{
			return aEnum.ToString();
		}

		public static bool AnyOf<T>(this Enum aEnum, params T[] aValues)
		{
			for (int i = 0; i < aValues.Length; ++i)
			{
				// object.Equals on boxed values matches only when aValues[i] has the same enum
				// type and value as aEnum.
				if (object.Equals(aEnum, aValues[i]))
					return true;
			}
			return false;
		}

		public static bool AllOf<T>(this Enum aEnum, params T[] aValues)
		{
			for (int i = 0; i < aValues.Length; ++i)
			{
				if (!object.Equals(aEnum, aValues[i]))
					return false;
			}
			// An empty value list yields true here, while AnyOf yields false and NoneOf true.
			return true;
		}

		public static bool NoneOf<T>(this Enum aEnum, params T[] aValues)
		{
			return !aEnum.AnyOf(aValues);
		}

		public static bool AnyOfFlag<T>(this Enum aEnum, params T[] aValues)
		{
			for (int i = 0; i < aValues.Length; ++i)
			{
				if (HasFlag(aEnum, aValues[i]))
					return true;
			}
			return false;
		}

		public static bool HasFlag<T>(this Enum aEnum, T aValue)
		{
			// Unboxing to int requires both arguments to be enums with an int underlying type, or
			// ints; other types throw InvalidCastException.
			var validationBits = (int)(object)aEnum;
			var valueBits = (int)(object)aValue;
			// True when every bit of aValue is set: 0b0110 against 0b0010 is true, against 0b1010
			// false, and a zero value is always true.
			return (validationBits & valueBits) == valueBits;
		}
	}
}
