/*
 * Base MonoBehaviour for pooled objects. It holds the owning pool, which Pool sets on creation,
 * and offers empty hooks that Pool calls on entry, exit and release.
 */
using UnityEngine;

namespace Utility.Common.Pool
{
	public abstract class Poolable : MonoBehaviour, IPoolable
	{
		public IPool Pool { get { return mPool; } }

		private IPool mPool;

		public void SetPoolOwner(IPool aPool)
		{
			mPool = aPool;
		}

		public virtual void OnEnterPool() {}
		public virtual void OnExitPool() {}
		public virtual void OnReleasePool() {}
	}
}
