/*
 * Object pool for Poolable components. Idle instances wait inactive in a queue under a container
 * GameObject named "Pool[name]". GetFromPool hands one out, creating a new one when the queue is
 * empty, and SetInPool takes one back. New instances are cloned from the prefab when one is given,
 * otherwise built as a bare GameObject with T added, and each one is told its owning pool. Release
 * destroys whatever is queued at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility.Common.Pool
{
	public class Pool<T> : IPool where T : Poolable
	{
		public  string Name { get { return mName; } }
		/// <summary>
		/// Counts only idle queued instances, not ones handed out.
		/// </summary>
		public  int    Size { get { return mPoolQueue.Count; } }

		private Queue<Poolable>	mPoolQueue;
		private GameObject		mPoolContainer;
		private T				mPrefab;
		private string			mName;

		public Pool(string aName, int aSize, Transform aParent = null)
		{
			Init(aName, aSize, null, aParent);
		}

		public Pool(string aName, int aSize, T aPrefab, Transform aParent = null)
		{
			Init(aName, aSize, aPrefab, aParent);
		}

		private void Init(string aName, int aSize, T aPrefab, Transform aParent = null)
		{
			mPoolQueue		= new Queue<Poolable>();
			mPoolContainer	= new GameObject("Pool[" + aName + "]");

			mName			= aName;
			mPrefab			= aPrefab;

			// Unity's bool conversion treats a null or destroyed Transform as false, which leaves
			// the container at the scene root.
			if (aParent)
				mPoolContainer.transform.SetParent(aParent);

			// Prefills the pool so that aSize idle instances exist before first use.
			ExpandTo(aSize);
		}

		public void ExpandTo(int aSize)
		{
			// Only grows: it creates instances until the idle queue reaches aSize and never
			// removes any.
			if (aSize < 0) aSize = 0;

			while (mPoolQueue.Count < aSize) {
				var newPoolable = CreateNew();
				SetInPool(newPoolable);
			}
		}

		public Poolable GetFromPool()
		{
			Poolable poolable;
			if (mPoolQueue.Count > 0)
				poolable = mPoolQueue.Dequeue();
			else
				poolable = CreateNew();

			// Detaching from the container moves the instance to the scene root before its hook
			// runs.
			poolable.transform.SetParent(null);

			// OnExitPool runs while the object is still inactive, before SetActive(true) brings it
			// back.
			poolable.OnExitPool();
			poolable.gameObject.SetActive(true);

			return poolable;
		}

		public void SetInPool(Poolable aPoolableObj)
		{
			// OnEnterPool runs before the object is reparented under the container and
			// deactivated.
			aPoolableObj.OnEnterPool();

			aPoolableObj.transform.SetParent(mPoolContainer.transform);
			aPoolableObj.gameObject.SetActive(false);

			mPoolQueue.Enqueue(aPoolableObj);
		}

		public void Release()
		{
			// Only instances waiting in the queue are destroyed; handed-out ones are not tracked
			// and stay alive. Object.Destroy takes effect at the end of the frame.
			while (mPoolQueue.Count > 0) {
				var poolableObj = mPoolQueue.Dequeue();
				// Entries already destroyed (with their GameObject) are skipped without the
				// release hook.
				if (poolableObj != null) {
					poolableObj.OnReleasePool();
					Object.Destroy(poolableObj.gameObject);
				}
			}

			mPoolQueue.Clear();
		}

		private Poolable CreateNew()
		{
			GameObject poolableObj;
			T poolable;
			// The prefab must carry a T component, since GetComponent<T> on the clone supplies the
			// Poolable.
			if (mPrefab) {
				poolableObj = Object.Instantiate(mPrefab.gameObject);
				poolable = poolableObj.GetComponent<T>();
			}
			else {
				// Without a prefab, a bare GameObject named after the pool gets a new T.
				poolableObj = new GameObject(mName);
				poolable = poolableObj.AddComponent<T>();
			}

			// This back-reference lets each instance reach its owning pool through Poolable.Pool.
			poolable.SetPoolOwner(this);

			return poolable;
		}
	}
}
