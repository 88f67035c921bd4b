/*
 * Groups screens under one parent transform, where child order is stacking order and the last
 * child is the top screen. Adding a screen reparents it, gives its canvas the layer's sorting
 * layer name and plane distance, and then renumbers the sorting order of every canvas in the
 * layer. Screens are read top to bottom by walking the children from the last index down, passing
 * over children that carry no BaseScreen or whose screen is marked destroyed. Init must run before
 * AddScreen or enumeration, because it sets the layer data and builds the collection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ToolkitUI.ScreenManagement
{
    public class ScreenLayer : MonoBehaviour
    {
        #region ScreenEnumerators

        private class TopToBottomScreenCollection : IEnumerable<BaseScreen>
        {
            private readonly Transform mParent = null;

            public TopToBottomScreenCollection(Transform aParent)
            {
                this.mParent = aParent;
            }

            /// <summary>
            /// One enumerator a walk, so a walk inside another (a screen hidden in a loop asks for
            /// its layer's screens) leaves the outer one where it was.
            /// </summary>
            public IEnumerator<BaseScreen> GetEnumerator()
            {
                return new TopToBottomScreenEnumerator(this.mParent);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        /// <summary>
        /// The start index is read at construction, so children added after a walk begins are not
        /// seen; Reset reads the child count again.
        /// </summary>
        private class TopToBottomScreenEnumerator : IEnumerator<BaseScreen>
        {
            private readonly Transform mParent = null;
            private BaseScreen mCurrent = null;
            private int mCurrentIndex = -1;

            internal TopToBottomScreenEnumerator(Transform aParent)
            {
                this.mParent = aParent;
                this.mCurrentIndex = this.mParent.childCount - 1;
            }

            public object Current { get { return this.mCurrent; } }

            public bool MoveNext()
            {
                if (this.mCurrentIndex >= 0)
                {
                    // The index is decremented before the child is checked, so each child is
                    // looked at once, even when it is skipped.
                    BaseScreen candidateCurrent = this.mParent.GetChild(this.mCurrentIndex--).GetComponent<BaseScreen>();
                    this.mCurrent = candidateCurrent != null && !((IBaseScreen)candidateCurrent).IsDestroyed ? candidateCurrent : null;
                    // A child that is no screen, or a destroyed one, is passed over.
                    if (this.mCurrent == null)
                    {
                        // Recurses to the next lower child. With children A, a plain object and B
                        // from first to last, the walk yields B, skips the object, and then yields
                        // A.
                        return this.MoveNext();
                    }
                }
                else
                {
                    this.mCurrent = null;
                }

                return this.mCurrent != null;
            }

            public void Reset()
            {
                this.mCurrentIndex = this.mParent.childCount - 1;
            }

            BaseScreen IEnumerator<BaseScreen>.Current { get { return this.mCurrent;} }

            public void Dispose()
            {
                this.mCurrent = null;
            }
        }

        #endregion

        private const string TAG = "ScreenLayer";
        private ScreenLayerData mLayerData;
        private EScreenLayers mLayerId;
        private TopToBottomScreenCollection mTopToBottomScreenCollection;

        public ScreenLayerData LayerData { get { return this.mLayerData; } }
        public EScreenLayers LayerId { get { return this.mLayerId; } }

        /// <summary>
        /// This overload leaves the layer id at its default value, and ConfigureScreenCanvas uses
        /// that value as the sorting layer name.
        /// </summary>
        public void Init(GameObject aRootLayer, ScreenLayerData aLayerData)
        {
            this.transform.SetParent(aRootLayer.transform);
            this.mLayerData = aLayerData;
            this.mTopToBottomScreenCollection = new TopToBottomScreenCollection(this.transform);
        }

        public void Init(EScreenLayers aLayerId, GameObject aRootLayer, ScreenLayerData aLayerData)
        {
            this.transform.SetParent(aRootLayer.transform);
            this.mLayerData = aLayerData;
            this.mLayerId = aLayerId;
            this.mTopToBottomScreenCollection = new TopToBottomScreenCollection(this.transform);
        }

        public void AddScreen(BaseScreen aScreen)
        {
            this.AddScreen((Component)aScreen);
        }

        public void AddScreen(Component aScreen)
        {
            // Reparenting appends the screen as the last child, which makes it the top screen for
            // GetTopScreen and for the enumerator.
            aScreen.transform.SetParent(this.transform);
            this.ConfigureScreenCanvas(aScreen);

            // Sorting order is reassigned after every add, so the canvas of the newly added screen
            // gets the highest number in the layer.
            this.SetScreenOrder();
        }

        public BaseScreen GetTopScreen()
        {
            if (this.HaveScreen())
            {
                int index = this.transform.childCount - 1;
                BaseScreen topScreen = null;

                // Scans down from the last child until it finds a screen that is initialized and
                // not destroyed; it returns null when no child qualifies.
                while (index > -1 && topScreen == null)
                {
                    topScreen = this.transform.GetChild(index--).GetComponent<BaseScreen>();

                    //Zaten kapatılmıs olabilir, bir sonraki uygun olanı bulmaya calıs.
                    if (topScreen != null)
                    {
                        if (!((IBaseScreen)topScreen).IsInitialized || ((IBaseScreen)topScreen).IsDestroyed)
                        {
                            topScreen = null;
                        }
                    }
                }

                return topScreen;
            }

            return null;
        }

        public bool IsEmpty()
        {
            // Counts every child, including destroyed screens still waiting for removal, unlike
            // HaveScreen.
            return this.transform.childCount == 0;
        }

        /// <summary>
        /// A hidden screen that waits to be destroyed at the end of the frame does not count.
        /// </summary>
        public bool HaveScreen()
        {
            for (int i = 0; i < this.transform.childCount; i++)
            {
                BaseScreen screen = this.transform.GetChild(i).GetComponent<BaseScreen>();
                // A child with no BaseScreen counts as a screen here, so only a layer whose
                // children are all destroyed screens returns false.
                if (screen == null || !((IBaseScreen)screen).IsDestroyed)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Top to Bottom one by one screen enumerator.
        /// </summary>
        public System.Collections.IEnumerable EnumerateScreensTopToBottom()
        {
            return this.mTopToBottomScreenCollection;
        }

        private bool ConfigureScreenCanvas(Component aScreen)
        {
            // Looks on the screen object first and then in its children, and configures only the
            // first canvas found; it returns false when there is none.
            Canvas canvas = aScreen.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = aScreen.GetComponentInChildren<Canvas>();
            }

            if (canvas != null)
            {
                canvas.sortingLayerName = this.mLayerId.ToString();
                canvas.planeDistance = this.mLayerData.m_PlaneDistance;
                return true;
            }

            return false;
        }

        private void SetScreenOrder()
        {
            // Numbers canvases from zero in hierarchy order, nested ones included. With two
            // screens holding one and two canvases, the canvases get 0, then 1 and 2.
            var canvases = this.GetComponentsInChildren<Canvas>();

            for (int i = 0; i < canvases.Length; i++)
            {
                canvases[i].sortingOrder = i;
            }
        }
    }
}
