/*
 * Pool contract: take a Poolable out, put one back, or release the pool.
 */
namespace Utility.Common.Pool
{
	public interface IPool
	{
		Poolable GetFromPool();
		void SetInPool( Poolable aPoolableObj );
		void Release();
	}
}
