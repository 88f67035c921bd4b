/*
 * Marks a class with the list of types it depends on. The constructor stores the given array as
 * is, and Dependencies returns that same array.
 */
using System;

namespace Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyAttribute : Attribute
    {
        #region Private Fields

        private readonly Type[] mDependency;
        #endregion

        #region Public Constructor
        public DependencyAttribute(params Type[] aDependencyList) { mDependency = aDependencyList; }
        #endregion

        #region Public Properties
        public Type[] Dependencies
        {
            get { return mDependency; }
        }
        #endregion
    }
}
