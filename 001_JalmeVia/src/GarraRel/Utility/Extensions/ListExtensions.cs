/*
 * List and array helpers that mirror common LINQ operations on IList. Most guard a null list:
 * query methods return a new empty list, boolean checks return false, and ToArray and ToList
 * return null. Results come back as new lists, so the source list is left as it was, except for
 * Clear, Initialize and PopIfExists, which change it in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GarraRel.Utility.Extensions
{
	public static class ListExtensions
	{
		public static void Clear(this IList aList)
		{
			if (aList == null)
				return;
			// Array elements are reset to default in place, e.g. an int[3] becomes {0, 0, 0};
			// other lists lose their items.
			if (aList is Array)
				Array.Clear(aList as Array, 0, aList.Count);
			else
				aList.Clear();
		}
		
		public static void Initialize<T>(this IList<T> aList, T aDefaultValue)
		{
			// Refills to the list's current length, so an empty list stays empty.
			aList.Initialize(aList.Count, aDefaultValue);
		}
		
		public static void Initialize<T>(this IList<T> aList, int aSize, T aDefaultValue)
		{
			if (aList == null)
				return;
			// Arrays can't change length, so the caller's array is filled in place up to its own
			// length.
			if (aList is Array) {
				for (int i = 0; i < Math.Min(aSize, aList.Count); ++i)
					aList[i] = aDefaultValue;
			}
			else {
				// Non-array lists are emptied and then get aSize entries of the value; for a
				// reference type every entry is the same object, and a negative aSize leaves the
				// list empty.
				aList.Clear();
				for (int i = 0; i < aSize; ++i)
					aList.Add(aDefaultValue);
			}
		}
		
		public static IList<T> NonNulls<T>(this IList<T> aList)
		{
			var returnList = new List<T>();
			if (aList == null)
				return returnList;
			for (int i = 0; i < aList.Count; ++i) {
				// For non-nullable value types this test is always true, so every element is kept.
				if (aList[i] != null)
					returnList.Add(aList[i]);
			}
			return returnList;
		}
		
		public static IList<T> Where<T>(this IList<T> aList, Predicate<T> aPredicate)
		{
			var returnList = new List<T>();
			if (aList == null || aPredicate == null)
				return returnList;
			for (int i = 0; i < aList.Count; ++i) {
				if (aPredicate(aList[i]))
					returnList.Add(aList[i]);
			}
			return returnList;
		}
		
		public static T Find<T>(this ICollection<T> aList, Predicate<T> aPredicate)
		{
			if (aList == null || aPredicate == null)
				return default(T);
			// Returns the first match in enumeration order; a miss and a genuine default-valued
			// match look the same to the caller.
			foreach (var element in aList) {
				if (aPredicate(element))
					return element;
			}
			return default(T);
		}
		
		public static bool Any<T>(this IList<T> aList, Predicate<T> aPredicate)
		{
			if (aList == null || aPredicate == null)
				return false;
			for (int i = 0; i < aList.Count; ++i) {
				if (aPredicate(aList[i]))
					return true;
			}
			return false;
		}
		
		public static bool All<T>(this IList<T> aList, Predicate<T> aPredicate)
		{
			// A null list or predicate gives false, but an empty list gives true because no
			// element fails.
			if (aList == null || aPredicate == null)
				return false;
			for (int i = 0; i < aList.Count; ++i) {
				if (!aPredicate(aList[i]))
					return false;
			}
			return true;
		}
		
		public static void ForEach <T>(this IList<T> aList, Action<T> aAction)
		{
			if (aList == null || aAction == null)
				return;
			for (int i = 0; i < aList.Count; ++i) {
				aAction(aList[i]);
			}
		}
		
		public static IList<TResult> SelectNonNulls<T, TResult>(this IList<T> aList, Func<T, TResult> aSelector)
		{
			var returnList = new List<TResult>();
			if (aList == null || aSelector == null)
				return returnList;
			for (int i = 0; i < aList.Count; ++i) {
				var item = aSelector(aList[i]);
				// Null results from the selector are dropped, so the output can be shorter than
				// the input.
				if (item != null)
					returnList.Add(item);
			}
			return returnList;
		}
		
		public static IList<TResult> Select<T, TResult>(this IList<T> aList, Func<T, TResult> aSelector)
		{
			var returnList = new List<TResult>();
			if (aList == null || aSelector == null)
				return returnList;
			for (int i = 0; i < aList.Count; ++i) {
				returnList.Add(aSelector(aList[i]));
			}
			return returnList;
		}
		
		public static int WrapIndex<T>(this IList<T> aList, int aIndex)
		{
			if (aList == null)
				return -1;
			// Negatives get Count added once before the remainder is taken: with 5 items, -1 gives
			// 4 and 7 gives 2.
			if (aIndex < 0) aIndex = aList.Count + aIndex;
			return aIndex % aList.Count;
		}
		
		public static int CountOfType<T, TResult>(this IList<T> aList)
		{
			if (aList == null)
				return 0;
			var count = 0;
			for (int i = 0; i < aList.Count; ++i) {
				// Counts elements whose runtime type is TResult or derives from or implements it;
				// null elements never count.
				if (aList[i] is TResult)
					++count;
			}
			return count;
		}
		
		public static T FirstOrDefault<T>(this IList<T> aList, T aDefault)
		{
			if (aList == null)
				return aDefault;
			return (aList.Count > 0) ? aList[0] : aDefault;
		}

		public static T FirstOrDefault<T>(this IList<T> aList, Func<T> aDefaultCreator)
		{
			// The creator runs only when a fallback is needed, and a null creator yields
			// default(T).
			if (aList == null)
				return aDefaultCreator != null ? aDefaultCreator() : default(T);
			return (aList.Count > 0) ? aList[0] : (aDefaultCreator != null ? aDefaultCreator() : default(T));
		}
		
		public static T ElementAt<T>(this IList<T> aList, int aIndex)
		{
			return aList.ElementAt(aIndex, default(T));
		}
		
		public static T ElementAt<T>(this IList<T> aList, int aIndex, T aDefault)
		{
			if (aList == null)
				return aDefault;
			if (aIndex < 0 || aIndex >= aList.Count)
				return aDefault;
			return aList[aIndex];
		}
		
		public static T ElementAt<T>(this IList<T> aList, int aIndex, Func<T> aDefaultCreator)
		{
			if (aList == null)
				return aDefaultCreator();
			if (aIndex < 0 || aIndex >= aList.Count)
				return aDefaultCreator();
			return aList[aIndex];
		}
		
		public static bool IsNullOrEmpty(this IList aList)
		{
			return aList == null || aList.Count == 0;
		}
		
		public static T PopIfExists<T>(this IList<T> aList, Predicate<T> aPredicate)
		{
			if (aList == null)
				return default(T);
			for (int i = 0; i < aList.Count; ++i)
			{
				// Removes and returns only the first match; later matches stay, and a miss returns
				// default(T) with the list unchanged.
				if (aPredicate(aList[i]))
				{
					var value = aList[i];
					aList.RemoveAt(i);
					return value;
				}
			}
			return default(T);
		}
		
		public static T[] ToArray<T>(this IList<T> aList)
		{
			// A null list gives null here, whereas the Cast overloads give an empty result.
			if (aList == null)
				return null;
			var array = new T[aList.Count];
			for (int i = 0; i < aList.Count; ++i)
			{
				array[i] = aList[i];
			}
			return array;
		}
		
		public static List<T> ToList<T>(this IList<T> aList)
		{
			if (aList == null)
				return null;
			return new List<T>(aList);
		}
		
		public static T[] Cast<T>(this Array aList)
		{
			if (aList == null)
				return new T[] {};
			var length = aList.Length;
			var returnList = new T[length];
			for (int i = 0; i < length; ++i)
			{
				// Each element is cast to T, so an element of another type throws
				// InvalidCastException.
				returnList[i] = (T)aList.GetValue(i);
			}
			return returnList;
		}
		
		public static List<T> Cast<T>(this IList aList)
		{
			if (aList == null)
				return new List<T>();
			var length = aList.Count;
			var returnList = new List<T>();
			for (int i = 0; i < length; ++i)
			{
				returnList.Add((T)aList[i]);
			}
			return returnList;
		}
		
		public static string ToLiteralString(this IList aList)
		{
			if (aList == null || aList.Count == 0)
				return string.Empty;
			// Concatenating onto string.Empty turns a null first element into "" rather than
			// throwing; [1, 2, 3] gives "1, 2, 3".
			var literalString = string.Empty + aList[0];
			for (int i = 1; i < aList.Count; ++i)
			{
				literalString += ", " + aList[i];
			}
			return literalString;
		}
		
		public static string ToLiteralString(this IList aList, string aFormat)
		{
			if (aList == null || aList.Count == 0)
				return string.Empty;
			// aFormat is applied with each element as argument {0}: with "#{0}", [1, 2] gives "#1,
			// #2".
			var literalString = string.Format(aFormat, aList[0]);
			for (int i = 1; i < aList.Count; ++i)
			{
				literalString += ", " + string.Format(aFormat, aList[i]);
			}
			return literalString;
		}
	}
}
