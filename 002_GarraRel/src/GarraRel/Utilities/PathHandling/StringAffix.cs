/*
 * Puts a core string between a prefix and a suffix set in the Unity inspector, and strips them
 * again from a string that carries them.
 */
using UnityEngine;


namespace GarraRel.Utilities.PathHandling
{
    [System.Serializable]
    public class StringAffix
    {
        #region Unity Editor
        [SerializeField]
        private string _Prefix = string.Empty;
        [SerializeField]
        private string _Suffix = string.Empty;
        #endregion

        #region Constructors
        public StringAffix() { }
        #endregion

        #region Properties
        public string Prefix
        {
            get { return _Prefix; }
        }

        public string Suffix
        {
            get { return _Suffix; }
        }
        #endregion

        #region Implementation
        public string Affix(string core)
        {
            // A null core formats as an empty string, so Affix(null) yields just the prefix and
            // the suffix.
            return string.Format("{0}{1}{2}", _Prefix, core, _Suffix);
        }

        public string Remove(string affixedString)
        {
            // Each affix is stripped only if it is present. With prefix "pre_" and suffix ".txt",
            // both "pre_a.txt" and "a.txt" give "a".
            var indexOfCore = string.IsNullOrEmpty(_Prefix) || !affixedString.StartsWith(_Prefix) ? 0 : _Prefix.Length;
            var lengthOfCore = string.IsNullOrEmpty(_Suffix) || !affixedString.EndsWith(_Suffix) ? affixedString.Length - indexOfCore : affixedString.Length - _Suffix.Length - indexOfCore;

            return affixedString.Substring(indexOfCore, lengthOfCore);
        }
        #endregion
    }
}
