using System;
using GarraRel.Utility.Interfaces;
using UnityEngine;

namespace ToolkitUI.ScreenManagement
{
    /// <summary>
    /// A screen that ScreenManager instantiates from its prefab, initializes, shows and hides.
    /// Showing and hiding have no transition, so each runs its hooks and reports its new state at
    /// once. Nothing here relies on Awake, which subclasses may hide with a private one.
    /// </summary>
    public abstract class BaseScreen : MonoBehaviour, IBaseScreen
    {
        #region Fields

        private EScreen mScreenId;
        private EScreenLayers mLayer;
        private EScreenHistory mHistory;
        private object mParameters;
        private bool mIsInitialized;
        private bool mIsDestroyed;
        private bool mIsInteractable = true;
        private bool mIsInteractableLocked;

        #endregion

        #region Events

        public event Action<bool> ActivatedStateChanged;
        public event Action<bool> VisibleStateChanged;

        #endregion

        #region Properties

        public EScreen ScreenId
        {
            get { return mScreenId; }
        }

        public EScreenLayers Layer
        {
            get { return mLayer; }
        }

        EScreenHistory IBaseScreen.History { get { return mHistory; } }
        object IBaseScreen.Parameters { get { return mParameters; } }
        bool IBaseScreen.IsInitialized { get { return mIsInitialized; } }
        bool IBaseScreen.IsDestroyed { get { return mIsDestroyed; } }
        bool IBaseScreen.IsInteractable { get { return mIsInteractable; } }
        bool IBaseScreen.IsInteractableLocked { get { return mIsInteractableLocked; } }

        #endregion

        #region Public Methods

        public void Init(EScreen aScreenId, EScreenHistory aHistory, EScreenLayers aLayer, object aParameters)
        {
            mScreenId = aScreenId;
            mHistory = aHistory;
            mLayer = aLayer;
            mParameters = aParameters;
            mIsInitialized = true;
            OnInit(aParameters);
        }

        #endregion

        #region IBaseScreen

        void IBaseScreen.Show()
        {
            OnBeforeShow();
            OnAfterShow();
            ((IActivatable)this).Activate();
            VisibleStateChanged?.Invoke(true);
        }

        void IBaseScreen.Hide()
        {
            OnBeforeHide();
            ((IActivatable)this).Deactivate();
            VisibleStateChanged?.Invoke(false);
        }

        void IBaseScreen.SetDestroyed()
        {
            mIsDestroyed = true;
        }

        /// <summary>
        /// Ignored while locked. The screen's CanvasGroup makes every control under it follow.
        /// </summary>
        void IBaseScreen.SetInteractable(bool aInteractable)
        {
            if (mIsInteractableLocked)
                return;
            mIsInteractable = aInteractable;
            CanvasGroup lGroup = GetComponent<CanvasGroup>();
            if (lGroup == null)
                lGroup = gameObject.AddComponent<CanvasGroup>();
            lGroup.interactable = aInteractable;
        }

        void IBaseScreen.SetInteractableLocked(bool aLocked)
        {
            mIsInteractableLocked = aLocked;
        }

        bool IBaseScreen.HideRequested()
        {
            return OnHideRequested();
        }

        bool IBaseScreen.BackRequested()
        {
            return OnBack();
        }

        bool IBaseScreen.ApplicationBackRequested()
        {
            return OnApplicationBack();
        }

        void IActivatable.PreActivate()
        {
        }

        void IActivatable.Activate()
        {
            ActivatedStateChanged?.Invoke(true);
        }

        void IActivatable.PreDeactivate()
        {
            OnBeforeDeactivate();
        }

        void IActivatable.Deactivate()
        {
            ActivatedStateChanged?.Invoke(false);
        }

        #endregion

        #region Protected Methods

        protected virtual void Awake() { }
        protected virtual void OnInit(object aParameter) { }
        protected virtual void OnBeforeShow() { }
        protected virtual void OnAfterShow() { }
        protected virtual void OnBeforeHide() { }
        protected virtual void OnBeforeDeactivate() { }

        /// <summary>
        /// A screen that returns false stays shown.
        /// </summary>
        protected virtual bool OnHideRequested()
        {
            return true;
        }

        /// <summary>
        /// A screen that returns false is not left by ScreenManager.Back.
        /// </summary>
        protected virtual bool OnBack()
        {
            return true;
        }

        /// <summary>
        /// The device's back key, asked of the screens from the top down until one takes it: a
        /// screen kept in the history goes back through ScreenManager.Back, unless its OnBack
        /// refuses.
        /// </summary>
        protected virtual bool OnApplicationBack()
        {
            return mHistory != EScreenHistory.None && ScreenManager.Instance.Back();
        }

        #endregion
    }
}
