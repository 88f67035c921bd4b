/*
 * Enum helpers: Parse turns a name into a value, with failures giving default(T), and GetValues
 * returns all declared values as a typed array.
 */
using System;
using GarraRel.Utility.Extensions;
using UnityEngine;

namespace GarraRel.Utility.Common
{
	public class EnumUtility
	{
		public static T Parse<T>(string aText)
		{
			// Any exception, such as for null, an unknown name or a non-enum T, is swallowed, and
			// the default value comes back.
			try {
				return (T)Enum.Parse(typeof(T), aText);
			}
			catch (Exception) {}
			return default(T);
		}

		public static T[] GetValues<T>() where T : struct
		{
			// Cast here is the Array extension from ListExtensions, which casts each element into
			// a new T[].
			return Enum.GetValues(typeof(T)).Cast<T>();
		}
	}
}
