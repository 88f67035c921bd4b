/*
 * Reports whether a type is one of eleven built-in numeric types. char, bool, enums and nullable
 * forms such as int? return false.
 */
using System;

namespace GarraRel.Utility.Extensions
{
	public static class TypeExtensions
	{
		public static bool IsNumeric(this Type aType)
		{
			return  aType == typeof(sbyte)	||
					aType == typeof(byte)	||
					aType == typeof(short)	||
					aType == typeof(ushort)	||
					aType == typeof(int)	||
					aType == typeof(uint)	||
					aType == typeof(long)	||
					aType == typeof(ulong)	||
					aType == typeof(float)	||
					aType == typeof(double)	||
					aType == typeof(decimal);
		}
	}
}
