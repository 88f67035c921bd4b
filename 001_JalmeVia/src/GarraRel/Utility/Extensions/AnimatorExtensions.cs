/*
 * Answers whether an Animator has a parameter name. Each animator's name set is built once and
 * kept in a static cache keyed by the Animator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarraRel.Utility.Extensions
{
	public static class AnimatorExtensions
	{
		private static readonly Dictionary<Animator, HashSet<string>>	s_AnimatorTriggerNames = new Dictionary<Animator, HashSet<string>>();
		
		public static bool HasTrigger(this Animator aAnimator, string aName)
		{
			// A null animator reports false without touching the cache.
			if (aAnimator == null)
				return false;
			HashSet<string> triggerParameterNames;
			// The first query for an animator reads its parameters; later queries reuse the cached
			// set, so parameters added afterwards are not seen.
			if (!s_AnimatorTriggerNames.TryGetValue(aAnimator, out triggerParameterNames)) {
				triggerParameterNames = new HashSet<string>();
				for (int i = 0; i < aAnimator.parameterCount; ++i) {
					triggerParameterNames.Add(aAnimator.GetParameter(i).name);
				}
				s_AnimatorTriggerNames.Add(aAnimator, triggerParameterNames);
			}
			// Lookup is case-sensitive, following the HashSet's default string comparer.
			return triggerParameterNames.Contains(aName);
		}
	}
}
