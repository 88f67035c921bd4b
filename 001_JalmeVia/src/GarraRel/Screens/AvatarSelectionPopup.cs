/*
 * Shows a grid of avatar icons and reports the avatar the user picked, together with the button
 * result, to the caller. OnInit takes the caller's callback and wraps it, so any result the base
 * popup reports is sent along with the current selection. OnBeforeShow fills the grid from the
 * icons configuration and preselects a random avatar. Selection changes update the stored id and
 * enable or disable Confirm. The selection controller is built in Awake and disposed in
 * OnBeforeDeactivate.
 */
using JalmeVia.GameManagement;
using JalmeVia.Screens.Components;
using JalmeVia.Screens.Utility;
using System;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility.Unity;
using static JalmeVia.GameManagement.SOIconsConfiguration;

namespace GarraRel.Screens
{
    public class AvatarSelectionPopup : BasePopup
    {
        public struct SPopupConfig
        {
            /// <summary>
            /// Receives the popup result and the value of mSelectedId at the moment the popup
            /// reports its result.
            /// </summary>
            public Action<EPopupResult, int> mResultCallback; // returns the chosen avatar id
            /// <summary>
            /// When true, OnInit hides the close button.
            /// </summary>
            public bool mDisableClose;
        }
        #region Exposed Fields
        [SerializeField]
        private Button m_BtnClose;
        [SerializeField]
        private Button m_BtnConfirm;

        [Header("Avatar Selection Grid")]
        [SerializeField]
        private RectTransform m_ViewportContent;
        [SerializeField]
        private SelectionItem m_AvatarSelectionItemPrefab;

        [Header("Configurations")]
        [SerializeField]
        private SOIconsConfiguration m_IconsConfiguration;
        #endregion
        #region Private Fields
        private SelectionListController mSelectionListController;
        /// <summary>
        /// Last id reported by the selection controller; -1 is treated as no selection and keeps
        /// Confirm disabled.
        /// </summary>
        private int mSelectedId;
        #endregion

        #region Native Methods
        private void Awake()
        {
            // Check Links
            UnityUtils.ValidateMissingLink(m_BtnConfirm);
            // Adding Buttons
            InitButtons(
                new SPopupButton()
                {
                    mButton = m_BtnConfirm,
                    mActionResult = EPopupResult.Ok
                },
                new SPopupButton()
                {
                    mButton = m_BtnClose,
                    mActionResult = EPopupResult.Cancel,
                }
            );
            // Items are built from the prefab under the viewport content; the listener keeps
            // mSelectedId in step with the grid.
            mSelectionListController = new SelectionListController(m_AvatarSelectionItemPrefab, m_ViewportContent);
            mSelectionListController.SelectedItemChanged.AddListener(OnItemSelectionChanged);
        }
        #endregion

        #region Overrides
        protected override void OnInit(object aParameter)
        {
            // Unboxing cast: a parameter of another type throws InvalidCastException, and null
            // throws NullReferenceException.
            SPopupConfig config = ((SPopupConfig)aParameter);
            // set close result
            mUserActionCallback = (result) =>
            {
                // mSelectedId is read when the popup closes, not when OnInit runs, so it reflects
                // the final selection.
                config.mResultCallback((EPopupResult)result, mSelectedId);
            };
            // Update UI
            m_BtnClose.gameObject.SetActive(!config.mDisableClose);
        }
        protected override void OnBeforeShow()
        {
            // Starts disabled
            m_BtnConfirm.interactable = false;
            SAvatarIconConfig[] avatarIconConfigs = m_IconsConfiguration.GetAvatarIcons();
            // Random.Range with int bounds excludes the maximum: with 5 icons it returns 0 to 4.
            // The icon array must hold at least one entry, or the index is out of range.
            int startId = avatarIconConfigs[UnityEngine.Random.Range(0, avatarIconConfigs.Length)].m_Id;
            // Copies each config's id, name and icon onto its grid item; startId tells the
            // controller which item to select first.
            mSelectionListController.LoadSelectionItemGrid(avatarIconConfigs, (SelectionItem aItem ,SAvatarIconConfig aConfig) => {
                aItem.Id = aConfig.m_Id;
                aItem.Name = aConfig.m_Name;
                aItem.SetIcon(aConfig.m_Icon);
            }, startId);
            base.OnBeforeShow();
        }
        protected override void OnBeforeDeactivate()
        {
            if (mSelectionListController != null)
            {
                // Listeners are removed before disposal so that a disposed controller can no
                // longer call back into this popup.
                mSelectionListController.SelectedItemChanged.RemoveAllListeners();
                mSelectionListController.Dispose();
            }
            base.OnBeforeDeactivate();
        }
        #endregion
        #region Callbacks
        private void OnItemSelectionChanged(int aSelectedId)
        {
            mSelectedId = aSelectedId;
            // An id of -1 disables Confirm; any other id enables it.
            m_BtnConfirm.interactable = mSelectedId != -1;
        }
        #endregion
    }
}
