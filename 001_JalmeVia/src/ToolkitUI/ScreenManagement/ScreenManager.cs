/*
 * Creates, shows, hides and tracks UI screens, keeping one live instance per screen id, placed in
 * stacked layers. A show call first checks the target layer. It then starts a coroutine that
 * instantiates the prefab from the screen map, registers it on its layer and camera, initializes
 * it, and hands a Show command to ScreenCommandControl. Update pumps that control every frame, and
 * it calls back OnCommandShow and OnCommandHide. Between BeginScreenGroup and EndScreenGroup, show
 * and hide commands are held as pending and sent together. A history records shown screens, so
 * Back can hide the current screen and reshow the previous one with its parameters; layers that
 * block input make screens in lower layers non-interactable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ToolkitUI.ScreenManagement
{
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        #region TopToBottomLayerScreenCollection

        /// <summary>
        /// Reverses the layers it is given, so when they arrive in ascending layer order the top
        /// layer is walked first, and screens come out from the top layer down, each layer's
        /// screens top to bottom.
        /// </summary>
        private class TopToBottomLayerScreenCollection : IEnumerable<BaseScreen>
        {
            private readonly List<ScreenLayer> mScreenLayers = null;

            public TopToBottomLayerScreenCollection(IEnumerable<ScreenLayer> aScreenLayers)
            {
                this.mScreenLayers = new List<ScreenLayer>(aScreenLayers);
                this.mScreenLayers.Reverse();
            }

            /// <summary>
            /// Excludes screens in the specified layer.
            /// </summary>
            public TopToBottomLayerScreenCollection Under(EScreenLayers aLayerId)
            {
                // Keeps the tail of the reversed list, which holds the layers below the given one.
                // If ids run 0 to 4, Under(2) starts at 5 - 2 = 3 and keeps ids 1 and 0.
                int aboveStartIndex = this.mScreenLayers.Count - (int)aLayerId;
                var aboveScreenLayers = this.mScreenLayers.GetRange(aboveStartIndex, this.mScreenLayers.Count - aboveStartIndex);
                return new TopToBottomLayerScreenCollection(aboveScreenLayers);
            }

            /// <summary>
            /// Excludes screens in the specified layer.
            /// </summary>
            public TopToBottomLayerScreenCollection Above(EScreenLayers aLayerId)
            {
                // Keeps the head of the reversed list, which holds the layers above the given one.
                // If ids run 0 to 4, Above(2) takes 3 - 1 = 2 entries, ids 4 and 3, while Above(4)
                // takes none.
                int underEndIndex = this.mScreenLayers.Count - (int)aLayerId;
                var underScreenLayers = this.mScreenLayers.GetRange(0, underEndIndex - 1);
                return new TopToBottomLayerScreenCollection(underScreenLayers);
            }

            /// <summary>
            /// Returns null if not found.
            /// </summary>
            public ScreenLayer GetTopMostUsedLayer()
            {
                // Layers are checked from the top, so the first layer with a live screen is the
                // highest layer in use.
                foreach (var layer in this.mScreenLayers)
                {
                    if (layer.HaveScreen())
                    {
                        return layer;
                    }
                }

                return null;
            }

            public IEnumerator<BaseScreen> GetEnumerator()
            {
                // Lazily chains each layer's own top-to-bottom walk, so screens are read as the
                // caller advances rather than copied up front.
                foreach (var layer in this.mScreenLayers)
                {
                    foreach(BaseScreen screen in layer.EnumerateScreensTopToBottom())
                    {
                        yield return screen;
                    }
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        #endregion

        private const string TAG = "ScreenManager";

        #region Editor Settings

        [SerializeField]
        private Camera m_ScreenCamera = null;
        [SerializeField]
        private ScreenLayerMap m_LayerMap = null;
        [SerializeField]
        private ScreenMap m_ScreenMap = null;

        #endregion

        private List<EScreenLayers> mLayerEnums = null;
        /// <summary>
        /// Maps each screen id to its live instance. An entry is added only when a create coroutine
        /// finishes, and it is removed when the screen is hidden.
        /// </summary>
        private Dictionary<EScreen, BaseScreen> mScreenList = null;
        /// <summary>
        /// Marks ids as present from the moment a show starts, before the instance exists, so
        /// HaveScreen answers true while a screen is still being created.
        /// </summary>
        private HashSet<EScreen> mExistingScreens = null;
        private Dictionary<EScreenLayers, ScreenLayer> mLayerList = null;
        private TopToBottomLayerScreenCollection mTopToBottomScreenCollection = null;
        private ScreenCommandControl mCommandControl = null;
        private ScreenHistory mHistory = null;
        private GameObject mRootLayers = null;

        public event Action<BaseScreen> ScreenInstantiated;
        public event Action<BaseScreen> ScreenShow;
        public event Action<BaseScreen> ScreenHide;
        public event Action<BaseScreen> ScreenHideComplete;

        public Camera Camera { get { return this.m_ScreenCamera; } }
        public bool InTransition { get { return this.mCommandControl != null && this.mCommandControl.InTransition; } }
        public ScreenMap ScreenMap { get { return this.m_ScreenMap; } }

        protected override void Init()
        {
            this.mScreenList = new Dictionary<EScreen, BaseScreen>();
            this.mExistingScreens = new HashSet<EScreen>();
            this.mLayerList = new Dictionary<EScreenLayers, ScreenLayer>();

            this.mHistory = new ScreenHistory();

            this.mCommandControl = new ScreenCommandControl();
            this.mCommandControl.OnCommandShow += this.OnCommandShow;
            this.mCommandControl.OnCommandHide += this.OnCommandHide;

            // Layers must exist before the top-to-bottom collection is built, because the
            // collection copies the layer list once.
            this.CreateLayers();
            this.ValidateScreens();

            this.mTopToBottomScreenCollection = new TopToBottomLayerScreenCollection(this.mLayerList.Values);
        }

        private void Update()
        {
            // Commands are processed before input is checked, so the transition state read next
            // reflects this frame.
            this.mCommandControl.ProcessCommand();

            // The Escape key is ignored while a command transition is running.
            if (!this.InTransition)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    this.NotifyBackPressed();
                }
            }
        }

        private void OnCommandShow(BaseScreen aScreen)
        {
            IBaseScreen baseScreen = aScreen;

            // Records the screen with its parameters before showing it, and Back later replays
            // these parameters.
            this.mHistory.Register(baseScreen, baseScreen.Parameters);

            baseScreen.Show();

            if (this.ScreenShow != null)
            {
                this.ScreenShow(aScreen);
            }
        }

        private void OnCommandHide(BaseScreen aScreen)
        {
            ((IBaseScreen)aScreen).Hide();

            if (this.ScreenHide != null)
            {
                this.ScreenHide(aScreen);
            }
        }

        public bool Back()
        {
            // Reads the newest entry, asks that screen whether it accepts going back, and hides
            // it. Only after both steps succeed is the entry dropped; if the screen refuses either
            // step, history is left as it was and false is returned.
            if (this.mHistory.HaveHistory())
            {
                ScreenHistory.SScreenInfo screenInfo = this.mHistory.Back();

                //Bildir.
                if (!this.RequestBack(screenInfo.mScreenId))
                {
                    return false;
                }


                //Kapat.
                if (!this.Hide(screenInfo.mScreenId))
                {
                    return false;
                }

                this.mHistory.Unregister();

                // The entry now at the top is shown again with its saved parameters; with history
                // A, B, going back from B hides B and reshows A.
                if (this.mHistory.HaveHistory())
                {
                    screenInfo = this.mHistory.Back();
                    this.ShowWithParameter(screenInfo.mScreenId, screenInfo.mScreenParameters);
                }
            }

            // Also returns true when there is no history, so true does not mean that a screen was
            // closed.
            return true;
        }

        public void PopHistoryUntil(EScreen aScreenId)
        {
            if (this.mHistory.HaveHistory())
            {
                this.mHistory.PopUntil(aScreenId);
            }
        }

        /// <summary>
        /// Returns false only when the layer check refuses. Otherwise creation runs in a coroutine
        /// and may finish after this call returns.
        /// </summary>
        public bool Show(EScreen aScreenId, EScreenHistory aScreenHistory = EScreenHistory.None)
        {
            if (!this.ValidateBeforeShow(aScreenId))
            {
                return false;
            }

            // The grouping state is read when the call is made, so a show started inside a group
            // is treated as grouped even if the group ends before creation finishes.
            this.StartCoroutine(this.InternalShow(aScreenId, null, aScreenHistory, this.mCommandControl.IsGrouping));
            return true;
        }

        public bool ShowInstant(EScreen aScreenId, EScreenHistory aScreenHistory = EScreenHistory.None)
        {
            if (!this.ValidateBeforeShow(aScreenId))
            {
                return false;
            }

            // The instant path bypasses the command queue and shows the screen as soon as it has
            // been created.
            this.StartCoroutine(this.InternalShowInstant(aScreenId, null, aScreenHistory));
            return true;
        }

        public bool ShowWithParameter(EScreen aScreenId, object aParam, EScreenHistory aScreenHistory = EScreenHistory.None)
        {
            if (!this.ValidateBeforeShow(aScreenId))
            {
                return false;
            }

            this.StartCoroutine(this.InternalShow(aScreenId, aParam, aScreenHistory, this.mCommandControl.IsGrouping));
            return true;
        }

        public bool ShowInstantWithParameter(EScreen aScreenId, object aParam, EScreenHistory aScreenHistory = EScreenHistory.None)
        {
            if (!this.ValidateBeforeShow(aScreenId))
            {
                return false;
            }

            this.StartCoroutine(this.InternalShowInstant(aScreenId, aParam, aScreenHistory));
            return true;
        }

        public bool ShowPopupWithParameter(EScreen aScreenId, object aParam)
        {
            return this.ShowWithParameter(aScreenId, aParam, EScreenHistory.None);
        }

        public bool ShowInstantPopupWithParameter(EScreen aScreenId, object aParam)
        {
            return this.ShowInstantWithParameter(aScreenId, aParam, EScreenHistory.None);
        }

        public bool Hide(EScreen aScreenId)
        {
            BaseScreen screen;
            // An id with no live instance counts as already hidden, so this returns true.
            if (!this.mScreenList.TryGetValue(aScreenId, out screen) || screen == null)
            {
                return true;
            }

            // The screen may refuse to close, in which case nothing changes and false is returned.
            if (((IBaseScreen)screen).HideRequested())
            {
                ((GarraRel.Utility.Interfaces.IActivatable)screen).PreDeactivate();

                if (this.mCommandControl.IsGrouping)
                {
                    this.mCommandControl.PendingCommand(ScreenCommand.EScreenCommand.Hide, aScreenId, screen);
                }
                else
                {
                    this.mCommandControl.SendCommand(ScreenCommand.EScreenCommand.Hide, screen);
                }


                // The id is forgotten at once while the visual hide is still queued; the object
                // itself is destroyed later, when it reports that it is no longer visible.
                this.mExistingScreens.Remove(aScreenId);
                this.mScreenList.Remove(aScreenId);

                return true;
            }

            return false;
        }

        public bool HideInstant(EScreen aScreenId)
        {
            BaseScreen screen;
            if (!this.mScreenList.TryGetValue(aScreenId, out screen) || screen == null)
            {
                return true;
            }

            if (((IBaseScreen)screen).HideRequested())
            {
                // Calls the hide callback directly instead of queuing a command, and does not call
                // the PreDeactivate step that Hide performs.
                this.OnCommandHide(screen);
                this.mExistingScreens.Remove(aScreenId);
                this.mScreenList.Remove(aScreenId);
                return true;
            }

            return false;
        }

        public bool HideInstantAllScreenFromLayer(EScreenLayers aLayerId)
        {
            ScreenLayer layer = this.FindLayer(aLayerId);
            // Stops at the first screen that refuses to hide, which leaves the screens below it in
            // the layer shown.
            foreach (BaseScreen screen in layer.EnumerateScreensTopToBottom())
            {
                if (!this.HideInstant(screen.ScreenId))
                {
                    return false;
                }
            }

            return true;
        }

        public bool HaveScreen(EScreen aScreenId)
        {
            return this.mExistingScreens.Contains(aScreenId);
        }

        public bool HaveAnyScreen(params EScreen[] aScreenIds)
        {
            // Returns true if any one of the ids is present, and false when no ids are given.
            return aScreenIds.Any(id => this.mExistingScreens.Contains(id));
        }

        public T GetScreen<T>(EScreen aScreenId) where T : BaseScreen
        {
            // A screen still being created is not in the list yet.
            if (this.HaveScreen(aScreenId) && this.mScreenList.ContainsKey(aScreenId))
            {
                return this.mScreenList[aScreenId] as T;
            }

            return null;
        }

        public List<BaseScreen> GetAllScreenFromLayer(EScreenLayers aLayerId)
        {
            ScreenLayer layer = this.FindLayer(aLayerId);

            List<BaseScreen> screens = new List<BaseScreen>();

            foreach (BaseScreen screen in layer.EnumerateScreensTopToBottom())
            {
                screens.Add(screen);
            }

            return screens;
        }

        public BaseScreen GetTopScreenByLayer(EScreenLayers aLayerId)
        {
            return this.GetTopScreenByLayer<BaseScreen>(aLayerId);
        }

        public T GetTopScreenByLayer<T>(EScreenLayers aLayerId) where T : BaseScreen
        {
            ScreenLayer layer = this.FindLayer(aLayerId);

            if (layer.HaveScreen())
            {
                // GetTopScreen can still return null when every child is uninitialized or
                // destroyed, and a screen of another type also gives null through the as cast.
                return layer.GetTopScreen() as T;
            }

            return null;
        }

        public void BeginScreenGroup()
        {
            this.mCommandControl.BeginGroup();
        }

        public void EndScreenGroup()
        {
            this.mCommandControl.EndGroup();
            // Ending the group runs the pending commands in a coroutine, so grouped shows and
            // hides are sent after this call.
            this.StartCoroutine(this.mCommandControl.SendPending());
        }

        public void RegisterScreen(Component aScreenObject, EScreenLayers aLayerId)
        {
            if (aScreenObject == null)
            {
                return;
            }

            this.SetLayer(aScreenObject, aLayerId);
            this.SetCamera(aScreenObject);
        }

        private bool RequestBack(EScreen aScreenId)
        {
            BaseScreen screen;
            if (!this.mScreenList.TryGetValue(aScreenId, out screen) || screen == null)
            {
                return true;
            }

            return ((IBaseScreen)screen).BackRequested();
        }

        private bool ValidateBeforeShow(EScreen aScreenId)
        {
            ScreenData screenData = this.m_ScreenMap[aScreenId];
            ScreenLayer layer = this.mLayerList[screenData.m_DefaultLayer];

            // A layer that allows only one screen at a time first hides its current top screen,
            // and if that screen refuses, the new one is not shown. For example, on a
            // single-screen layer holding A, showing B hides A first.
            if (!layer.LayerData.m_MultipleScreens && layer.HaveScreen())
            {
                BaseScreen currentScreen = layer.GetTopScreen();

                if (currentScreen != null && !this.Hide(currentScreen.ScreenId))
                {
                    return false;
                }
            }

            if (this.mCommandControl.IsGrouping)
            {
                // Inside a group, a pending Show slot is reserved here without a screen, and
                // InternalShow fills it once the instance exists.
                this.mCommandControl.PendingCommand(ScreenCommand.EScreenCommand.Show, aScreenId, null);
            }

            return true;
        }

        private IEnumerator InternalShow(EScreen aScreenId, object aParam, EScreenHistory aScreenHistory, bool aIsGrouped)
        {
            // The id is marked present before creation, so checks made while the coroutine runs
            // see the screen as shown.
            this.mExistingScreens.Add(aScreenId);

            var coroutine = new Utility.Unity.CoroutineWithData<BaseScreen>(this, this.CreateScreen(aScreenId));
            yield return coroutine.Coroutine;

            BaseScreen screen = coroutine.result;

            ScreenData data = this.m_ScreenMap[aScreenId];
            screen.Init(aScreenId, aScreenHistory, data.m_DefaultLayer, aParam);

            if (aIsGrouped)
            {
                this.mCommandControl.FillPendingCommand(ScreenCommand.EScreenCommand.Show, screen);
            }
            else
            {
                this.mCommandControl.SendCommand(ScreenCommand.EScreenCommand.Show, screen);
            }

            // Showing an id that already has an instance replaces that instance. The old one is
            // marked destroyed so layer walks skip it, then it is destroyed, and the new one takes
            // the map entry.
            BaseScreen existingScreen;
            if (this.mScreenList.TryGetValue(aScreenId, out existingScreen))
            {
                ((IBaseScreen)existingScreen).SetDestroyed();
                UnityEngine.Object.Destroy(existingScreen.gameObject);
            }

            this.mScreenList[aScreenId] = screen;
        }

        private IEnumerator InternalShowInstant(EScreen aScreenId, object aParam, EScreenHistory aScreenHistory)
        {
            this.mExistingScreens.Add(aScreenId);

            var coroutine = new Utility.Unity.CoroutineWithData<BaseScreen>(this, this.CreateScreen(aScreenId));
            yield return coroutine.Coroutine;

            BaseScreen screen = coroutine.result;

            ScreenData data = this.m_ScreenMap[aScreenId];
            screen.Init(aScreenId, aScreenHistory, data.m_DefaultLayer, aParam);
            OnCommandShow(screen);

            if (this.mScreenList.ContainsKey(aScreenId))
            {
                //ScreenManager tarafından otomatik kapatılacaksa buraya düşecek.
                ((IBaseScreen)this.mScreenList[aScreenId]).SetDestroyed();
                UnityEngine.Object.Destroy(this.mScreenList[aScreenId].gameObject);
            }

            this.mScreenList[aScreenId] = screen;
        }

        private IEnumerator CreateScreen(EScreen aScreenId)
        {
            ScreenData screenData = this.m_ScreenMap[aScreenId];

            // A fresh instance is made from the mapped prefab on every show, and it is parented to
            // its layer before the listeners and PreActivate run.
            BaseScreen screen = UnityEngine.Object.Instantiate(screenData.m_Screen);
            this.RegisterScreen(screen, screenData.m_DefaultLayer);

            // The handlers capture this instance, so a visibility report arrives with the right
            // screen even after the id maps to a newer one.
            screen.ActivatedStateChanged += (isActivated) => { this.OnScreenActivatedStateChanged(screen, isActivated); };
            screen.VisibleStateChanged += (isVisible) => { this.OnScreenVisibleStateChanged(screen, isVisible);} ;

            if (this.ScreenInstantiated != null)
            {
                this.ScreenInstantiated(screen);
            }

            ((GarraRel.Utility.Interfaces.IActivatable)screen).PreActivate();
            yield return screen;
        }

        private void ValidateScreens()
        {
            HashSet<BaseScreen> screenTable = new HashSet<BaseScreen>();
            foreach (EScreen screenId in Enum.GetValues(typeof (EScreen)))
            {
                var data = this.m_ScreenMap[screenId];
                BaseScreen screen = data.m_Screen;

                if (!ReferenceEquals(screen, null))
                {
                    if (!screenTable.Contains(screen))
                    {
                        screenTable.Add(screen);
                    }
                }
            }
        }

        private void SetLayer(Component aScreen, EScreenLayers aLayerId)
        {
            ScreenLayer layer = this.FindLayer(aLayerId);
            if (layer == null)
            {
                return;
            }

            // A new screen starts non-interactable when any screen in a higher layer sits on an
            // input-blocking layer.
            bool blockedByAbove = AreInputsBlockedByAboveLayers(aLayerId);
            layer.AddScreen(aScreen);

            var screen = aScreen as IBaseScreen;
            if (screen != null)
            {
                screen.SetInteractable(!blockedByAbove);

                // Next, if the highest layer in use blocks input, every screen below that layer is
                // made non-interactable, including screens added earlier.
                ScreenLayer topLayer = this.mTopToBottomScreenCollection.GetTopMostUsedLayer();
                if (topLayer != null)
                {
                    if (topLayer.LayerData.m_BlockInput)
                    {
                        SetScreensBelowInteractable(topLayer.LayerId, false);
                    }
                }
            }
        }

        private void SetCamera(Component aScreen)
        {
            Canvas canvas = aScreen.GetComponent<Canvas>();

            if (canvas == null)
            {
                canvas = aScreen.GetComponentInChildren<Canvas>();
            }

            canvas.worldCamera = this.m_ScreenCamera;

            // Any camera inside the prefab is destroyed, which leaves the manager's camera as the
            // only one assigned to the screen's canvas.
            var cam = aScreen.GetComponentInChildren<Camera>();
            if (cam)
                Destroy(cam);
        }

        private void NotifyBackPressed()
        {
            // Offers the back key to screens from the top down and stops at the first screen that
            // reports it handled the key.
            foreach (var screen in this.mTopToBottomScreenCollection)
            {
                if(((IBaseScreen)screen).ApplicationBackRequested())
                    break;
            }
        }

        private void OnScreenActivatedStateChanged(BaseScreen aScreen, bool aActivated)
        {
        }

        private void OnScreenVisibleStateChanged(BaseScreen aScreen, bool aVisible)
        {
            if (!aVisible)
            {
                // The hidden screen is still listed at this point, so Count - 1 <= 0 means it is
                // the layer's last screen. In that case lower layers become interactable again,
                // unless a blocking layer above still holds screens.
                if (this.GetAllScreenFromLayer(aScreen.Layer).Count - 1 <= 0)
                {
                    bool blockedByAbove = AreInputsBlockedByAboveLayers(aScreen.Layer);
                    this.SetScreensBelowInteractable(aScreen.Layer, !blockedByAbove);
                }

                ((IBaseScreen)aScreen).SetDestroyed();
                UnityEngine.Object.Destroy(aScreen.gameObject);

                if (this.ScreenHideComplete != null)
                {
                    this.ScreenHideComplete(aScreen);
                }
            }
        }

        private void CreateLayers()
        {
            this.mRootLayers = new GameObject("Layers");
            this.mRootLayers.transform.SetParent(this.transform);
            // Layers are built in ascending numeric order of their ids, so each new layer object
            // is appended after the lower ones under the root.
            this.mLayerEnums = Enum.GetValues(typeof(EScreenLayers)).Cast<EScreenLayers>().ToList();
            this.mLayerEnums.Sort((a, b) => ((int)a).CompareTo((int)b));

            int siblingIndex = 0;
            foreach (EScreenLayers screenLayer in this.mLayerEnums)
            {
                // Object names carry a running index, followed by " - " and the layer id.
                GameObject layerObject = new GameObject(siblingIndex++ + " - " + screenLayer.ToString());
                ScreenLayer layer = layerObject.AddComponent<ScreenLayer>();
                layer.Init(screenLayer, this.mRootLayers, this.m_LayerMap[screenLayer]);
                this.mLayerList.Add(screenLayer, layer);
            }
        }

        private void SetScreensBelowInteractable(EScreenLayers aLayerId, bool aInteractable)
        {
            foreach (BaseScreen screen in this.mTopToBottomScreenCollection.Under(aLayerId))
            {
                ((IBaseScreen)screen).SetInteractable(aInteractable);
            }
        }

        private bool AreInputsBlockedByAboveLayers(EScreenLayers aScreenLayer)
        {
            // One screen in a higher layer whose layer blocks input is enough to return true; an
            // empty blocking layer yields no screens and so blocks nothing.
            foreach (BaseScreen screen in this.mTopToBottomScreenCollection.Above(aScreenLayer))
            {
                if (this.FindLayer(screen.Layer).LayerData.m_BlockInput)
                {
                    return true;
                }
            }

            return false;
        }

        private ScreenLayer FindLayer(EScreenLayers aLayerId)
        {
            ScreenLayer layer;
            this.mLayerList.TryGetValue(aLayerId, out layer);
            // Returns null for an id that has no layer, because TryGetValue leaves the out value
            // null in that case.
            return layer;
        }

        private EScreenLayers GetTopLayerId()
        {
            return (EScreenLayers)(this.mLayerEnums.Count - 1);
        }
    }
}
