/*
 * String helpers: exact matching against a list, a default for null or empty text, and truncation
 * to a maximum length.
 */
using System.Collections.Generic;

namespace GarraRel.Utility.Extensions
{
	public static class StringExtensions
	{
		public static bool ContainsAnyOf(this string aText, IList<string> aMatchList)
		{
			if (aText == null)
				return false;
			if (aMatchList == null || aMatchList.Count == 0)
				return false;
			for (int i = 0; i < aMatchList.Count; ++i) {
				// Exact, case-sensitive equality with an entry, not a substring search: "ab"
				// matches ["ab"] but not ["abc"].
				if (aText.Equals(aMatchList[i]))
					return true;
			}
			return false;
		}

		public static string OrDefault(this string aText, string aDefault)
		{
			if (string.IsNullOrEmpty(aText))
				return aDefault;
			return aText;
		}

		public static string MaxLength(this string aString, int aLength)
		{
			// Null and empty input both give string.Empty, never null.
			if (string.IsNullOrEmpty(aString))
				return string.Empty;
			// A negative aLength leaves the text whole; "abcdef" with 3 gives "abc".
			if (aLength >= 0 && aString.Length > aLength)
				return aString.Substring(0, aLength);
			return aString;
		}
	}
}
