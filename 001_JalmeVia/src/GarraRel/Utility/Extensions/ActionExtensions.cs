/*
 * Null-guarded invocation for Action delegates with zero to three arguments, so an unset delegate
 * is skipped instead of called.
 */
using System;

namespace GarraRel.Utility.Extensions
{
	public static class ActionExtensions
	{
		/// <summary>
		/// The delegate arrives as a parameter, so the null check and the call see the same
		/// reference even if the source field changes in between.
		/// </summary>
		public static void SafeInvoke(this Action aAction) {
			if (aAction == null)
				return;
			aAction();
		}
		
		public static void SafeInvoke<T1>(this Action<T1> aAction, T1 aArg1) {
			if (aAction == null)
				return;
			aAction(aArg1);
		}
		
		public static void SafeInvoke<T1, T2>(this Action<T1, T2> aAction, T1 aArg1, T2 aArg2) {
			if (aAction == null)
				return;
			aAction(aArg1, aArg2);
		}
		
		public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> aAction, T1 aArg1, T2 aArg2, T3 aArg3) {
			if (aAction == null)
				return;
			aAction(aArg1, aArg2, aArg3);
		}
	}
}
