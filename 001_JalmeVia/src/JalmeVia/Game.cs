using ToolkitEvent;
using ToolkitState;
using ToolkitUI.ScreenManagement;

namespace JalmeVia
{
    /// <summary>
    /// The app: starts in Start, then runs Setup on a first run and Main otherwise, ticking the
    /// current state every frame. It outlives the title scene.
    /// </summary>
    public class Game : MonoSingleton<Game>
    {
        public enum EGameState
        {
            Start,
            Setup,
            Main
        }

        #region Fields

        private FSMAutomata mStateMachine;

        /// <summary>
        /// The screen shown last, where the next one is navigated from.
        /// </summary>
        private EScreen? mLastShownScreen;

        #endregion

        #region Properties

        public bool IsSetupCompleted { get; set; }

        public bool IsPaused { get; private set; }

        /// <summary>
        /// While locked, the pause can't be lifted: unlock first, then unpause.
        /// </summary>
        public bool IsPauseLocked { get; set; }

        #endregion

        #region MonoBehaviour

        protected override void Init()
        {
            DontDestroyOnLoad(gameObject);
            // The analytics keys are not part of the game's code.
            TD.TDAnalytics.Initialize(string.Empty, string.Empty, string.Empty);
            mStateMachine = new FSMAutomata();
        }

        private void Start()
        {
            SetState(EGameState.Start);
        }

        private void Update()
        {
            mStateMachine.Update();
        }

        /// <summary>
        /// Leaving the app ends the analytics session; leaving and coming back each upload what is
        /// queued, as switching airplane mode on and off does to force an upload.
        /// </summary>
        private void OnApplicationPause(bool aIsPaused)
        {
            if (aIsPaused)
                TD.TDAnalytics.EndSession();
            TD.TDAnalytics.UploadEvent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The current state exits before a new state object of the given kind enters.
        /// </summary>
        public void SetState(EGameState aState)
        {
            switch (aState)
            {
                case EGameState.Start:
                    mStateMachine.ChangeState(new GameStateStart(this));
                    break;
                case EGameState.Setup:
                    mStateMachine.ChangeState(new GameStateSetup(this));
                    break;
                case EGameState.Main:
                    mStateMachine.ChangeState(new GameStateMain(this));
                    break;
            }
        }

        /// <summary>
        /// Raises OnGamePaused with both values; an unpause is ignored while the pause is locked.
        /// </summary>
        public void SetPause(bool aIsPaused, bool aLocalOnly)
        {
            if (!aIsPaused && IsPauseLocked)
                return;
            IsPaused = aIsPaused;
            EventManager.Instance.Dispatch(EGlobalEvent.OnGamePaused, aIsPaused, aLocalOnly);
        }

        /// <summary>
        /// From now on each screen shown or hidden applies what the screen map says of it: the
        /// local pause while it shows, and the background car's visibility; each screen shown is
        /// recorded as a navigation from the one shown before.
        /// </summary>
        public void RegisterTransitionEvent()
        {
            ScreenManager.Instance.ScreenShow -= OnScreenShow;
            ScreenManager.Instance.ScreenHide -= OnScreenHide;
            ScreenManager.Instance.ScreenShow += OnScreenShow;
            ScreenManager.Instance.ScreenHide += OnScreenHide;
        }

        #endregion

        #region Private Methods

        private void OnScreenShow(BaseScreen aScreen)
        {
            TD.TDAnalytics.AddEvent(TDEvents.NAVIGATION, TD.EventParam.Of(TDEventFields.NAVIGATE_TO, aScreen.ScreenId.ToString()),
                TD.EventParam.Of(TDEventFields.NAVIGATE_FROM, mLastShownScreen?.ToString()));
            mLastShownScreen = aScreen.ScreenId;
            ScreenData lData = ScreenManager.Instance.ScreenMap[aScreen.ScreenId];
            if (lData.m_ShouldPauseGame)
                SetPause(true, true);
            if (lData.m_BackgroundCarVisibility != BackgroundCarVisibility.Ignored)
                EventManager.Instance.Dispatch(EGlobalEvent.OnBackgroundCarWantedVisibilityChanged, lData.m_BackgroundCarVisibility == BackgroundCarVisibility.Visible);
        }

        private void OnScreenHide(BaseScreen aScreen)
        {
            if (ScreenManager.Instance.ScreenMap[aScreen.ScreenId].m_ShouldPauseGame)
                SetPause(false, true);
        }

        #endregion
    }
}
