/*
 * Dictionary helpers: a "{key: value, ...}" text dump and a lookup that falls back to a
 * caller-given value.
 */
using System.Collections.Generic;
using System.Text;

namespace GarraRel.Utility.Extensions
{
	public static class DictionaryExtensions
	{
		public static string ToValueString<TKey, TValue>(this Dictionary<TKey, TValue> aDictionary)
		{
			if (aDictionary == null)
				return null;
			var builder = new StringBuilder();
			builder.Append("{");
			foreach (var pair in aDictionary) {
				// Each pair is followed by ", ", so {a:1, b:2} first builds "{a: 1, b: 2, ".
				builder.AppendFormat("{0}: {1}, ", pair.Key, pair.Value);
			}
			// Removes the trailing ", " left by the last pair; an empty dictionary has none,
			// giving "{}".
			if (aDictionary.Count > 0)
				builder.Remove(builder.Length - 2, 2);
			builder.Append("}");
			return builder.ToString();
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> aDictionary, TKey aKey, TValue aDefault)
		{
			TValue value;
			// The fallback is used only when the key is absent; a stored null or default value is
			// returned as stored.
			if (!aDictionary.TryGetValue(aKey, out value))
				value = aDefault;
			return value;
		}
	}
}
