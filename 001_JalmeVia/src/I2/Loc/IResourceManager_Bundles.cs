/*
 * Contract for loading a Unity object of type T by path from a bundle.
 */
using UnityEngine;

namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
		T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
	}
}
