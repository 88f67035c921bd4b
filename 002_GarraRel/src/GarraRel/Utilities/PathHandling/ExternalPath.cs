/*
 * Wraps a file-system path that Unity can serialize. The path uses the platform's separator, can
 * be checked for existence as a file or a folder, and can be extended with further steps.
 */
using System.IO;
using UnityEngine;


namespace GarraRel.Utilities.PathHandling
{
    [System.Serializable]
    public class ExternalPath
    {
        #region Unity Editor
        [SerializeField]
        private string _Path = null;
        #endregion

        #region Constructors
        public ExternalPath(string path)
        {
            // Forward slashes become the platform separator, so on Windows "a/b" is stored with a
            // backslash.
            _Path = path.Replace('/', Path.DirectorySeparatorChar);
        }
        #endregion

        #region Object Overrides
        public override string ToString()
        {
            return _Path;
        }
        #endregion

        #region Implementation
        public bool Exists
        {
            get
            {
                return System.IO.Directory.Exists(_Path) || System.IO.File.Exists(_Path);
            }
        }

        public static ExternalPath Combine(ExternalPath path, params string[] subPathSteps)
        {
            // The steps are first joined into one sub-path, so Combine(root, "x", "y") appends x
            // and then y. Path.Combine returns the sub-path alone if it is rooted.
            string subPath = string.Join(Path.DirectorySeparatorChar.ToString(), subPathSteps);
            string combinedPath = System.IO.Path.Combine(path._Path, subPath);

            return new ExternalPath(combinedPath);
        }
        #endregion
    }
}
