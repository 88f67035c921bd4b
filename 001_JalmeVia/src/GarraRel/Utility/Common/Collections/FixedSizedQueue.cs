/*
 * Queue capped at a fixed count. Each Enqueue adds the item under one lock, then drops the oldest
 * items until the count fits.
 */
using System.Collections.Generic;

namespace GarraRel.Utility.Common.Collections
{
	public class FixedSizedQueue<T>
	{
		private readonly int mSize;
		private readonly Queue<T> mQ = new Queue<T>();
		private readonly object	mLockObject = new object();

		public FixedSizedQueue(int aSize)
		{
			mSize = aSize;
		}
		
		public void Enqueue(T aObj)
		{
			lock (mLockObject) {
				mQ.Enqueue(aObj);
				// With size 3, enqueueing a fourth item dequeues and discards the first.
				while (mQ.Count > mSize) { mQ.Dequeue(); }
			}
		}
	}
}
