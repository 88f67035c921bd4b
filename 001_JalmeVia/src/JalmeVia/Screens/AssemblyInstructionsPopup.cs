/*
 * Plays an assembly video split into steps, with Previous, Next and Replay buttons and a step
 * counter. On show, it registers the button listeners, reads the step count from the step data
 * asset and starts LoadVideo. LoadVideo reuses a clip with the same name or loads the clip from
 * Resources without blocking. It then calls GotoPreviousStep, which lands on step 0. Every page
 * change goes through UpdatePage. UpdatePage writes the index into the shared step data, refreshes
 * the text and restarts the Play coroutine. Play seeks to the step's start frame and pauses once
 * playback passes the step's end frame. On hide, it sends the time spent and a skip flag to
 * analytics, removes the listeners and unloads the clip.
 */
using System.Collections;
using GarraRel.Screens;
using TD;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using Utility.Unity;
using TMPro;
using static JalmeVia.AnalyticsUtility;

namespace JalmeVia.Screens
{
    public class AssemblyInstructionsPopup : BasePopup
    {
        private const string TAG = "AssemblyInstructionsPopup";
        /// <summary>
        /// Default for m_VideoName, which is the path given to Resources.LoadAsync and the name
        /// compared with the current clip.
        /// </summary>
        private const string DEFAULT_INSTRUCTIONS_VIDEO = "Video/AssemblyInstructions/ArenaAssemblyInstructions";
        #region Exposed Fields
        [SerializeField]
        private Button m_BtnClose;
        [SerializeField]
        private VideoPlayer m_VideoPlayer;

        [Header("Controls")]
        [SerializeField]
        private Button m_BtnPrevious;
        [SerializeField]
        private Button m_BtnNext;
        [SerializeField]
        private Button m_BtnReplay;

        [Header("Text & Help")]
        [SerializeField]
        private TextMeshProUGUI m_TxtInstruction;
        [SerializeField]
        private TextMeshProUGUI m_TxtCurrentStep;
        [SerializeField]
        private TextMeshProUGUI m_TxtTotalSteps;
        /// <summary>
        /// Shared asset whose Index selects the step that GetDescription, GetStartFrame and
        /// GetEndFrame describe, so Index must be set before those calls.
        /// </summary>
        [SerializeField]
        private SOVideoInfo m_AssemblyStepData;

        [Header("Video Infos")]
        [SerializeField]
        private string m_VideoName = DEFAULT_INSTRUCTIONS_VIDEO;
        #endregion
        #region Private Fields
        /// <summary>
        /// Zero-based current step; the counter shows it plus one.
        /// </summary>
        private int mStepIndex;
        private int mTotalSteps;
        #endregion

        #region Native Methods
        private void Awake()
        {
            // Check Links
            UnityUtils.ValidateMissingLink(m_BtnClose);
            UnityUtils.ValidateMissingLink(m_VideoPlayer);
            UnityUtils.ValidateMissingLink(m_BtnPrevious);
            UnityUtils.ValidateMissingLink(m_BtnNext);
            UnityUtils.ValidateMissingLink(m_BtnReplay);
            UnityUtils.ValidateMissingLink(m_TxtInstruction);
            UnityUtils.ValidateMissingLink(m_TxtCurrentStep);
            UnityUtils.ValidateMissingLink(m_TxtTotalSteps);
        }
        #endregion
        #region Overrides
        protected override void OnInit(object aParameter)
        {
            // Assign Results
            InitButtons(
                new SPopupButton()
                {
                    mButton = m_BtnClose,
                    mActionResult = EPopupResult.Cancel
                }
            );
        }
        /// <summary>
        /// Back is refused, by returning false, until the Game singleton reports setup as
        /// completed.
        /// </summary>
        protected override bool OnBack()
        {
            if (!MonoSingleton<Game>.Instance.IsSetupCompleted)
            {
                return false;
            }
            return true;
        }
        protected override void OnAfterShow()
        {
            // Starts the timer that OnBeforeHide reads back with GetTrackedDuration.
            AnalyticsUtility.TrackDuration(TDEvents.ASSEMBLY_VIDEO_VIEW);

            m_BtnNext.onClick.AddListener(OnBtnClickNextInstruction);
            m_BtnPrevious.onClick.AddListener(OnBtnClickPrevInstruction);
            m_BtnReplay.onClick.AddListener(OnBtnClickReplayInstruction);

            mTotalSteps = m_AssemblyStepData.StepCount;
            // Set to 1 so that the GotoPreviousStep call at the end of LoadVideo lowers it to 0
            // and disables Previous. The first page is therefore step 0, shown as "1".
            mStepIndex = 1;
            StartCoroutine(LoadVideo());

            base.OnAfterShow();
        }
        protected override void OnBeforeHide()
        {
            // The skip flag is true when the user leaves before the last step: with 5 steps,
            // leaving at index 3 gives 3 < 4, so the flag is true.
            TDAnalytics.AddEvent(
                TDEvents.ASSEMBLY_VIDEO_VIEW,
                EventParam.Of(TDEventFields.TIME_SPENT, GetTrackedDuration(TDEvents.ASSEMBLY_VIDEO_VIEW)),
                EventParam.Of(TDEventFields.ASSEMBLY_VIDEO_VIEW_SKIP, mStepIndex < mTotalSteps - 1)
            );

            m_BtnNext.onClick.RemoveAllListeners();
            m_BtnPrevious.onClick.RemoveAllListeners();
            m_BtnReplay.onClick.RemoveAllListeners();
            // Stops Play, hides the player and releases the clip, so the next show goes through
            // LoadVideo again.
            StopAndUnloadVideo();
            base.OnBeforeHide();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Clears the clip reference first, because Resources.UnloadUnusedAssets only frees assets
        /// that nothing still references.
        /// </summary>
        private void FlushVideo()
        {
            if (m_VideoPlayer)
            {
                m_VideoPlayer.clip = null;
                Resources.UnloadUnusedAssets();
            }
        }
        /// <summary>
        /// Moves forward one step, capped at the last step. With 4 steps, moving from index 2
        /// reaches 3, which disables Next. Leaving index 0 re-enables Previous.
        /// </summary>
        private void GotoNextStep()
        {
            if (mStepIndex == 0)
            {
                m_BtnPrevious.interactable = true;
            }
            mStepIndex = Mathf.Min(mStepIndex + 1, mTotalSteps - 1);
            if (mStepIndex == mTotalSteps - 1)
            {
                m_BtnNext.interactable = false;
            }
            UpdatePage();
        }
        /// <summary>
        /// Re-enables Next when leaving the last step, moves back one step and clamps at 0.
        /// Previous is disabled only after UpdatePage has run for step 0.
        /// </summary>
        private void GotoPreviousStep()
        {
            if (mStepIndex == mTotalSteps - 1)
            {
                m_BtnNext.interactable = true;
            }
            mStepIndex--;
            if (mStepIndex < 0)
            {
                mStepIndex = 0;
            }
            UpdatePage();

            if (mStepIndex == 0)
            {
                m_BtnPrevious.interactable = false;
            }
        }
        #endregion

        #region Callbacks
        private void OnBtnClickReplayInstruction()
        {
            UpdatePage();
        }
        /// <summary>
        /// Rebuilds the current page from mStepIndex. The same path serves Replay, Previous, Next
        /// and the first load.
        /// </summary>
        private void UpdatePage()
        {
            // Set Index of data
            m_AssemblyStepData.Index = mStepIndex;
            // Text
            string txtInstruction = m_AssemblyStepData.GetDescription();
            // An empty or null description hides the instruction label rather than showing a blank
            // one.
            if (!string.IsNullOrEmpty(txtInstruction))
            {
                m_TxtInstruction.gameObject.SetActive(true);
                m_TxtInstruction.text = txtInstruction;
            }
            else
            {
                m_TxtInstruction.gameObject.SetActive(false);
                m_TxtInstruction.text = string.Empty;
            }
            m_TxtTotalSteps.text = mTotalSteps.ToString();
            m_TxtCurrentStep.text = (mStepIndex + 1).ToString();
            // Video
            if (!m_VideoPlayer.gameObject.activeSelf)
            {
                // StopAndUnloadVideo deactivates the player on hide, so it is reactivated here
                // before playing.
                m_VideoPlayer.gameObject.SetActive(true);
            }
            // Stops any Play coroutine still running from an earlier page, so only one coroutine
            // controls the player at a time.
            StopAllCoroutines();
            StartCoroutine(Play());
        }
        private void OnBtnClickPrevInstruction()
        {
            GotoPreviousStep();
        }
        private void OnBtnClickNextInstruction()
        {
            GotoNextStep();
        }
        #endregion
        #region Coroutines
        /// <summary>
        /// Pauses, then waits in 0.1 s polls for the player to prepare. It sets the frame
        /// repeatedly until the player reports the step's start frame, prepares again and plays.
        /// Each frame it checks the step's end frame.
        /// </summary>
        private IEnumerator Play()
        {
            m_VideoPlayer.Pause();
            // Ensure Prepare
            m_VideoPlayer.Prepare();
            while (!m_VideoPlayer.isPrepared)
            {
                yield return new WaitForSeconds(0.1f);
            }
            // Set Current Frame
            long frameStart = m_AssemblyStepData.GetStartFrame(m_VideoPlayer.frameRate);
            while (m_VideoPlayer.frame != frameStart)
            {
                m_VideoPlayer.frame = frameStart;
                yield return new WaitForSeconds(0.1f);
            }
            // Ensure prepare
            m_VideoPlayer.Prepare();
            while (!m_VideoPlayer.isPrepared)
            {
                yield return new WaitForSeconds(0.1f);
            }
            // Start Playing
            m_VideoPlayer.Play();
            while (m_VideoPlayer.isPlaying)
            {
                float frameEnd = m_AssemblyStepData.GetEndFrame(m_VideoPlayer.frameRate);
                // With an end frame of 120, the player pauses once the frame exceeds 119. Pausing
                // clears isPlaying, which ends the loop.
                if (m_VideoPlayer.frame > frameEnd - 1)
                {
                    m_VideoPlayer.Pause();
                }
                yield return null;
            }
        }
        private void StopAndUnloadVideo()
        {
            // Coroutines are stopped first so Play cannot restart or pause the player after it is
            // stopped.
            StopAllCoroutines();
            if (m_VideoPlayer.isPlaying)
            {
                m_VideoPlayer.Stop();
            }
            m_VideoPlayer.gameObject.SetActive(false);
            FlushVideo();
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// All controls stay disabled while the clip loads. Previous is left to GotoPreviousStep,
        /// which disables it at step 0.
        /// </summary>
        private IEnumerator LoadVideo()
        {
            m_BtnNext.interactable = false;
            m_BtnPrevious.interactable = false;
            m_BtnReplay.interactable = false;
            if (m_VideoPlayer.clip != null)
            {
                // A clip already assigned under the same name is kept and playback starts at once.
                // A clip with a different name is flushed before loading.
                if (m_VideoPlayer.clip.name == m_VideoName)
                {
                    m_BtnNext.interactable = true;
                    m_BtnReplay.interactable = true;
                    GotoPreviousStep();
                    yield break; // no need to reload the same clip
                }
                else
                {
                    FlushVideo();
                }
            }
            ResourceRequest request = Resources.LoadAsync(m_VideoName);
            while (!request.isDone)
            {
                yield return null;
            }
            // The "as" cast leaves the clip null if the loaded asset is missing or is not a
            // VideoClip.
            m_VideoPlayer.clip = request.asset as VideoClip;
            m_BtnNext.interactable = true;
            m_BtnReplay.interactable = true;
            GotoPreviousStep();
        }
        #endregion
    }
}
