/*
 * Graph node that pairs a prefab with an owner type, lists the child and parent types linked to
 * it, and keeps a processed flag. Both lists start null and are created on the first add, and
 * HaveChild and HaveParent treat a null list as empty. Adding a type to one list throws if that
 * type is already in the other list, so a node cannot hold the same type as both parent and child.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Core
{
	public class DependencyNode
	{
        private const string TAG = "DependencyNode";

        #region Private Fields

        private GameObject mPrefab;
        private Type mOwner;
        private List<Type> mChilds;
        private List<Type> mParents;
        private bool mIsProcessed;

        #endregion

        #region Public Constructors

        public DependencyNode(GameObject aPrefab, Type aOwner)
        {
            mPrefab = aPrefab;
            mOwner = aOwner;
            mIsProcessed = false;
        }

        #endregion

        #region Public Properties

        public Type Owner
        {
            get { return mOwner; }
        }

        public bool IsProcessed
        {
            get { return mIsProcessed; }
        }

        public List<Type> Childs
        {
            get { return mChilds; }
        }

        public List<Type> Parents
        {
            get { return mParents; }
        }

        public GameObject Prefab
        {
            get { return mPrefab; }
        }

        public bool HaveParent
        {
            get { return mParents == null ? false : mParents.Count > 0; }
        }

        public bool HaveChild
        {
            get { return mChilds == null ? false : mChilds.Count > 0; }
        }

        #endregion


        #region Public Methods

        public void SetChild(Type aType)
        {
            if (mChilds == null)
                mChilds = new List<Type>();

            // Only the opposite list is checked, so adding the same parent or child twice stores
            // it twice.
            if (mParents != null && mParents.Contains(aType))
                throw new Exception();

            mChilds.Add(aType);
        }

        public void SetParent(Type aType)
        {
            if (mParents == null)
                mParents = new List<Type>();

            if (mChilds != null && mChilds.Contains(aType))
                throw new Exception();

            mParents.Add(aType);
        }

        /// <summary>
        /// The flag can only go from false to true; nothing in this class resets it.
        /// </summary>
        public void SetProcessed() { mIsProcessed = true; }

        #endregion
    }
}
