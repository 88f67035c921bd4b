/*
 * Hooks an object receives when it enters or leaves a pool, or when the pool is released.
 */
using UnityEngine;

namespace Utility.Common.Pool
{
	public interface IPoolable 
	{
		void OnEnterPool();
		void OnExitPool();
		void OnReleasePool();
	}
}
