using System.Collections;
using System.IO;
using UnityEngine;

namespace Utility.Unity
{
    public static class UnityUtils
    {
        /// <summary>
        /// Only logs a link that the prefab or scene left empty.
        /// </summary>
        public static void ValidateMissingLink(this Object aLink)
        {
            if (aLink == null)
                Debug.LogError("Missing link");
        }

        public static void ValidateMissingLink(this Component aOwner, Object aLink)
        {
            if (aLink == null)
                Debug.LogError("Missing link in " + aOwner.name);
        }

        /// <summary>
        /// The path of a bundled file: the copy in the data folder if it holds one, else the one
        /// in the streaming assets.
        /// </summary>
        public static string GetFilePathFromStreamingAssets(string aFileName)
        {
            string lDataPath = Path.Combine(Application.persistentDataPath, aFileName);
            return File.Exists(lDataPath) ? lDataPath : Path.Combine(Application.streamingAssetsPath, aFileName);
        }
    }

    /// <summary>
    /// Runs a coroutine on its owner and keeps the last value of type T that it yielded.
    /// </summary>
    public class CoroutineWithData<T>
    {
        private readonly IEnumerator mTarget;

        public T result;

        public Coroutine Coroutine { get; private set; }

        public CoroutineWithData(MonoBehaviour aOwner, IEnumerator aTarget)
        {
            mTarget = aTarget;
            Coroutine = aOwner.StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            while (mTarget.MoveNext())
            {
                if (mTarget.Current is T lValue)
                    result = lValue;
                yield return mTarget.Current;
            }
        }
    }
}
