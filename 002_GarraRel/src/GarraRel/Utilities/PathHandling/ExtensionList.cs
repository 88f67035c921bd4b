/*
 * Checks a file extension against a list of extensions set in the Unity inspector, and accepts the
 * extension with or without its leading dot.
 */
using System;
using UnityEngine;


namespace GarraRel.Utilities.PathHandling
{
    [Serializable]
    public class ExtensionList
    {
        #region Unity Editor
        [SerializeField]
        private string[] _Extensions = null;
        #endregion

        #region Constructors
        public ExtensionList() { }
        #endregion

        #region Implementation
        public bool Contains(string extension)
        {
            if (!extension.StartsWith("."))
            {
                extension = extension.Insert(0, ".");
            }

            // The input is lowered before an exact match, so stored entries must be lowercase with
            // a dot: "PNG" becomes ".png" and matches only ".png".
            return Array.IndexOf(_Extensions, extension.ToLower()) >= 0;
        }
        #endregion
    }
}
