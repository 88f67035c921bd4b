/*
 * Runs a garage screen with one tab per configured section (avatars, celebration moves), each
 * backed by a selection grid that fills lazily the first time its tab is shown. Picking an item
 * writes the choice to the profile at once, and a new celebration move is also previewed on the
 * car. The ids in the save when the screen opens are cached; on hide they are compared to send
 * analytics for changes only, and the open tab is written back to the save. Listener wiring and
 * controller disposal are split across Awake, OnBeforeShow and OnBeforeHide.
 */
using JalmeVia.Screens.Components;
using JalmeVia.Screens.Utility;
using JalmeVia.ProfileManagement;
using TD;
using GarraRel.Save;
using GarraRel.UI;
using UnityEngine;
using UnityEngine.UI;
using JalmeVia.GameManagement;
using JalmeVia.CarMoves;
using GarraRel.Utility.Extensions;

namespace JalmeVia.Screens
{
    /// <summary>
    /// Garage screen class.
    /// </summary>
    public class GarageScreen : BaseAppScreen
    {
        /// <summary>
        /// Values are explicit because a tab is stored in the user save as GarageTab and read back
        /// in OnInit, so renumbering would change which tab a saved value restores.
        /// </summary>
        public enum SectionTab
        {
            None                = 0,
            Avatars             = 2,
            CelebrationMoves    = 3,
        }

        /// <summary>
        /// Optional OnInit parameter; a None section leaves every tab unselected instead of
        /// restoring the saved tab.
        /// </summary>
        public struct SScreenConfig
        {
            public SectionTab mSelectedSection;
        }

        [System.Serializable]
        struct SSection
        {
            /// <summary>
            /// Filled by OnValidate from m_Section so inspector array entries show the section
            /// name.
            /// </summary>
            [HideInInspector] public string                         m_Name;
            public SectionTab                                       m_Section;
            public SmartToggle                                      m_TabToggle;
            public RectTransform                                    m_PanelView;
            public RectTransform                                    m_ViewportContent;
            public SelectionItem                                    m_SelectionItemPrefab;
            internal SelectionListController                        mListController;
            internal bool                                           mIsLoaded;
        }

        struct SUserInfoCache
        {
            public int                                              AvatarId;
            public int                                              CelebrationMoveId;
        }

        private const string                                        TAG = "GarageScreen";

        [SerializeField] private SSection[]                         m_Sections = null;

        /// <summary>
        /// Holds a copy of the struct; before the first SetSelectedTab its m_Section is None, which
        /// SetSelectedTab reads as nothing being selected yet.
        /// </summary>
        private SSection                                            mSelectedSection;
        private UserSave                                            mUserSave;
        /// <summary>
        /// Snapshot taken in OnBeforeShow and compared in OnBeforeHide, so picking an item and then
        /// returning to the first one before leaving sends no event.
        /// </summary>
        private SUserInfoCache                                      mUserInfoCache;

        protected override void Awake()
        {
            // init the sections.
            for (int i = 0; i < m_Sections.Length; ++i)                             
            {
                // SSection is a struct, so this copy is taken before the controller exists and the
                // closure reads only its m_Section; the controller is assigned through the array
                // element so the stored entry keeps it. A for-loop variable is shared across
                // iterations, so a closure over i would see its last value.
                var section = m_Sections[i]; // don't use i inside the delegate.
                m_Sections[i].mListController = new SelectionListController(section.m_SelectionItemPrefab, section.m_ViewportContent);     // init the controller.
                m_Sections[i].mListController.SelectedItemChanged.AddListener((aId) => OnSelectedItemChanged(section.m_Section, aId));       // listen to value changed.
                // With false this only hides the panel and clears the toggle; the early return
                // skips loading.
                this.SetTabSelected(m_Sections[i], false);                  // unselect each section.
            }
            base.Awake();
        }

        private void OnValidate()
        {
            if (m_Sections != null)
            {
                for (int i = 0; i < m_Sections.Length; ++i)
                    m_Sections[i].m_Name = m_Sections[i].m_Section.ToString();
            }
        }

        protected override void OnInit(object aParameter)
        {
            mUserSave = SaveManager.Instance.GetUserSave();
            if (aParameter is SScreenConfig)
            {
                var config = (SScreenConfig)aParameter;
                // A config whose section is None selects nothing here, and the saved tab is not
                // used either.
                if (config.mSelectedSection != SectionTab.None)
                    this.SetSelectedTab(config.mSelectedSection);
            }
            else
                this.SetSelectedTab(mUserSave.GarageTab);
        }

        protected override void OnBeforeShow()
        {
            foreach (var section in m_Sections)
            {
                var sectionTab = section.m_Section;
                // The handler selects the tab whatever isOn is, so clicking the tab that is
                // already active keeps it selected.
                section.m_TabToggle.onUserValueChanged.AddListener((isOn) => 
                {
                    SetSelectedTab(sectionTab);
                });
            }
            mUserInfoCache = new SUserInfoCache()
            {
                AvatarId            = mUserSave.AvatarId,
                CelebrationMoveId   = mUserSave.CelebrationMoveId,
            };
            base.OnBeforeShow();
        }

        protected override void OnBeforeHide()
        {
            GameManager.Instance.CarMoveRunner.StopMove();
            if (mUserInfoCache.AvatarId != mUserSave.AvatarId)
                TDAnalytics.AddEvent(TDEvents.AVATAR_SELECTED, TD.EventParam.Of(TDEventFields.AVATAR_ID, ProfileManager.Instance.GetAvatarIconConfig(mUserSave.AvatarId).m_Name));
            if (mUserInfoCache.CelebrationMoveId != mUserSave.CelebrationMoveId)
                TDAnalytics.AddEvent(TDEvents.CELEBRATION_MOVE_SELECTED, TD.EventParam.Of(TDEventFields.CELEBRATION_MOVE_ID, ProfileManager.Instance.GetCelebrationMove(mUserSave.CelebrationMoveId).m_Name));

            // Written before Save so the tab open on leaving is what OnInit restores next time.
            mUserSave.GarageTab = mSelectedSection.m_Section;
            SaveManager.Instance.Save();
            foreach (var section in m_Sections)
            {
                section.mListController.SelectedItemChanged.RemoveAllListeners();
                section.mListController.Dispose();
            }
            base.OnBeforeHide();
        }

        private void SetSelectedTab(SectionTab aSectionTab)
        {
            // determine selected section
            var selectedSection = this.m_Sections.Find((aSection) => aSection.m_Section == aSectionTab);
            // A result whose section is None counts as no match; for example asking for Avatars
            // when no entry has that section picks m_Sections[0].
            if (selectedSection.m_Section == SectionTab.None)
                selectedSection = this.m_Sections[0];      // no matching section, fall back to the first one

            // Skipped on the first call, when no tab has been selected yet.
            if (mSelectedSection.m_Section != SectionTab.None)
                this.SetTabSelected(mSelectedSection, false);
            this.SetTabSelected(selectedSection, true);
            mSelectedSection = selectedSection;
        }

        private void SetTabSelected(SSection aSection, bool aSelected)
        {
            aSection.m_PanelView.gameObject.SetActive(aSelected);
            aSection.m_TabToggle.isOn = aSelected;
            // Items are built only on the first selection of a section; deselecting, or
            // reselecting an already filled section, changes only visibility and the toggle.
            if (aSection.mListController.IsLoaded || !aSelected)
                return;

            switch (aSection.m_Section)
            {
                case SectionTab.Avatars:
                    aSection.mListController.LoadSelectionItemGrid(
                        aItemsData: ProfileManager.Instance.GetAvatarIconConfigs(),
                        aItemSetter: (aItem, aConfig) =>
                        {
                            aItem.Id = aConfig.m_Id;
                            aItem.Name = aConfig.m_Name;
                            aItem.SetIcon(aConfig.m_Icon);
                        },
                        aSelectedId: ProfileManager.Instance.AvatarId);
                    break;
                case SectionTab.CelebrationMoves:
                    aSection.mListController.LoadSelectionItemGrid(
                        aItemsData: ProfileManager.Instance.GetCelebrationMoves(true), 
                        aItemSetter: (aItem, aConfig) =>
                        {
                            aItem.Id = aConfig.m_Id;
                            aItem.Name = aConfig.m_Name;
                            aItem.SetIcon(aConfig.m_Icon);
                        },
                        aSelectedId: ProfileManager.Instance.CelebrationMoveId);
                    break;
            }
        }

        private void OnSelectedItemChanged(SectionTab aSection, int aId)
        {
            switch (aSection)
            {
                case SectionTab.Avatars:
                    ProfileManager.Instance.SetPlayerAvatarId(aId);
                    break;
                case SectionTab.CelebrationMoves:
                    // Reselecting the current move neither writes the profile nor restarts its
                    // preview; OnBeforeHide stops any running preview.
                    if (ProfileManager.Instance.GetPlayerCelebrationMoveId() != aId)
                    {
                        ProfileManager.Instance.SetPlayerCelebrationMoveId(aId);
                        var move = ProfileManager.Instance.GetPlayerCelebrationMove();
                        GameManager.Instance.CarMoveRunner.StartMove(move);
                    }
                    break;
            }
        }
    }
}
