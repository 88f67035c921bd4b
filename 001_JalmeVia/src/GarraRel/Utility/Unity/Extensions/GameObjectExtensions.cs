using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GarraRel.Utility.Unity.Extensions
{
    public static class GameObjectExtensions
    {
        #region Get Or Add Component

        /// <summary>
        /// The Behaviour constraint excludes Transform and other non-Behaviour components.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject aGameObject) where T : Behaviour
        {
            var lTargetComponent = aGameObject.GetComponent<T>();
            if (lTargetComponent == null)
            {
                lTargetComponent = aGameObject.AddComponent<T>();
            }

            return lTargetComponent;
        }

        public static T GetOrAddComponent<T>(this Behaviour aComponent) where T : Behaviour
        {
            var lTargetComponent = aComponent.GetComponent<T>();
            if (lTargetComponent == null)
            {
                lTargetComponent = aComponent.gameObject.AddComponent<T>();
            }

            return lTargetComponent;
        }

        #endregion

        #region Destroy Component

        public static void DestroyComponent<T>(this GameObject aGameObject) where T : Behaviour
        {
            var lTargetComponent = aGameObject.GetComponent<T>();

            if (lTargetComponent != null)
            {
                Object.Destroy(lTargetComponent);
            }
        }

        public static void DestroyComponent<T>(this Behaviour aComponent) where T : Behaviour
        {
            var lTargetComponent = aComponent.GetComponent<T>();

            if (lTargetComponent != null)
            {
                Object.Destroy(lTargetComponent);
            }
        }

        #endregion

        #region Get Children

        /// <summary>
        /// Returns the child transforms of his specific GameObject.
        /// </summary>
        /// <param name="aGameObject"></param>
        /// <param name="aIncludeSelf">Should the returned transforms include this this gameObject's transform.</param>
        /// <param name="aIncludeInactive">Should the returned transforms include inactive gameObjects.</param>
        /// <returns></returns>
        public static IList<Transform> GetChildren(this GameObject aGameObject, bool aIncludeSelf = false, bool aIncludeInactive = false)
        {
            // GetComponentsInChildren searches recursively, so this returns all descendants, not
            // just direct children.
            var lTransformList = new List<Transform>();

            aGameObject.GetComponentsInChildren<Transform>(aIncludeInactive, lTransformList);

            if (!aIncludeSelf)
            {
                // Relies on the object's own transform being first. With aIncludeInactive false
                // and the object itself inactive, the list can be empty, and RemoveAt(0) then
                // throws.
                lTransformList.RemoveAt(0);
            }

            return lTransformList;
        }

        /// <summary>
        /// Returns the child transforms of his specific Transform.
        /// </summary>
        /// <param name="aTransform"></param>
        /// <param name="aIncludeSelf">Should the returned transforms include this this gameObject's transform.</param>
        /// <param name="aIncludeInactive">Should the returned transforms include inactive gameObjects.</param>
        /// <returns></returns>
        public static IList<Transform> GetChildren(this Transform aTransform, bool aIncludeSelf = false, bool aIncludeInactive = false)
        {
            return aTransform.gameObject.GetChildren(aIncludeSelf, aIncludeInactive);
        }

        /// <summary>
        /// Returns the first child of a gameObject.
        /// </summary>
        /// <param name="aGameObject"></param>
        /// <returns></returns>
        public static Transform GetFirstChild(this GameObject aGameObject)
        {
            return aGameObject.transform.GetFirstChild();
        }

        /// <summary>
        /// Returns the first child of a transform.
        /// </summary>
        /// <param name="aTransform"></param>
        /// <returns></returns>
        public static Transform GetFirstChild(this Transform aTransform)
        {
            if (aTransform.childCount > 0)
            {
                return aTransform.GetChild(0);
            }

            return null;
        }

        /// <summary>
        /// Returns the child transform of his specific GameObject that has the specific name.
        /// </summary>
        /// <param name="aGameObject"></param>
        /// <param name="aName">The name of the gameObject this function is searching for.</param>
        /// <returns></returns>
        public static Transform GetFirstChild(this GameObject aGameObject, string aName)
        {
            return aGameObject.transform.GetFirstChild(aName);
        }

        /// <summary>
        /// Recursively searches for a transform that has a specific name
        /// </summary>
        /// <param name="aTransform"></param>
        /// <param name="aName">The name of the gameObject this function is searching for.</param>
        /// <returns></returns>
        public static Transform GetFirstChild(this Transform aTransform, string aName)
        {
            // Depth first: each child's subtree is searched before its next sibling.
            foreach (Transform lTransform in aTransform)
            {
                if (lTransform.gameObject.name == aName)
                {
                    return lTransform;
                }

                Transform lChildTransform = lTransform.GetFirstChild(aName);
                if (lChildTransform != null)
                {
                    return lChildTransform;
                }
            }

            return null;
        }

        #endregion


        #region Destroy Children

        public static void DestroyChildren(this GameObject aGameObject)
        {
            aGameObject.transform.DestroyChildren();
        }

        /// <summary>
        /// Object.Destroy is deferred until the end of the frame, so children are still present and
        /// counted during the loop.
        /// </summary>
        public static void DestroyChildren(this Transform aTransform)
        {
            foreach (Transform lTransform in aTransform)
            {
                Object.Destroy(lTransform.gameObject);
            }
        }

        public static void DestroyChildren<T>(this GameObject aGameObject)
        {
            aGameObject.transform.DestroyChildren<T>();
        }

        public static void DestroyChildren<T>(this Transform aTransform)
        {
            foreach (Transform lTransform in aTransform)
            {
                if (lTransform.GetComponent<T>() != null)
                {
                    Object.Destroy(lTransform.gameObject);
                }
            }
        }

        #endregion


        #region Layers

        public static void SetLayer(this GameObject aGameObject, int aLayer)
        {
            SetLayer(aGameObject.transform, aLayer);
        }

        public static void SetLayer(this Transform aTransform, int aLayer)
        {
            // Includes inactive objects only if GetChildren's default allows it, and that default
            // is false.
            var lChildTransformList = GetChildren(aTransform, true);
            for (int i = 0; i < lChildTransformList.Count; i++)
            {
                lChildTransformList[i].gameObject.layer = aLayer;
            }
        }

        public static void SetSortingLayer(this GameObject aGameObject, int aLayerId)
        {
            aGameObject.transform.SetSortingLayer(aLayerId);
        }

        public static void SetSortingLayer(this Transform aTransform, int aLayerId)
        {
            // Recursive, but skips renderers on inactive objects.
            IList<Renderer> lChildRendererList = aTransform.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < lChildRendererList.Count; i++)
            {
                lChildRendererList[i].sortingLayerID = aLayerId;
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Forces a layout rebuild of the layout group parent of this component.
        /// </summary>
        /// <param name="aGameObject"></param>
        public static void RebuildParentLayout(this GameObject aGameObject)
        {
            // Finds the nearest LayoutGroup on this object or its parents. It throws if none is
            // found.
            var lLayoutGroup = aGameObject.GetComponentInParent<LayoutGroup>();
            LayoutRebuilder.ForceRebuildLayoutImmediate(lLayoutGroup.transform as RectTransform);
        }

        /// <summary>
        /// Forces a layout rebuild of the layout group parent of this component.
        /// </summary>
        /// <param name="aComponent"></param>
        public static void RebuildParentLayout(this Behaviour aComponent)
        {
            aComponent.gameObject.RebuildParentLayout();
        }

        #endregion
    }
}
