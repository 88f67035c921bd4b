/*
 * Drives launch through a private state machine. TitleLoad loads MainScene additively.
 * ManagersLoad waits until Core.Managers is ready and then starts loading the managers.
 * LaunchComplete sends progress events until that load is done and at least the minimum title time
 * has passed. It then loads the save and switches the game to Main. On exit, TitleScene is
 * unloaded and the local machine is cleared.
 */
using GarraRel.Save;
using ToolkitEvent;
using UnityEngine;
    using UnityEngine.SceneManagement;
    using System;
    using JalmeVia;
using Core;

namespace JalmeVia
{
	public class GameStateStart : GameState
	{
        private const string TAG = "GameStateStart";
        /// <summary>
        /// None has no handlers registered, and the machine is first moved to TitleLoad.
        /// </summary>
        private enum LaunchState
        {
            None,
            TitleLoad,
            ManagersLoad,
            LaunchComplete
        }

        #region Constants

        /// <summary>
        /// Measured with realtimeSinceStartup from OnEnter, so time spent loading counts toward it.
        /// </summary>
        private const float MINIMUM_TITLE_SCREEN_DURATION = 2.0f;

        #endregion

        #region Private Fields

        private GarraRel.StateMachine mLocalStateMachine;
        private Game mGame;

        private AsyncOperation mAsyncTitleLoadOperation;
        private Core.AsyncManagersLoadInfo mAsyncManagersLoadInfo;
        private float mInitialTime;

        #endregion

        #region Public Constructor

        public GameStateStart(Game aGame) : base("Start") { 
            mGame = aGame;

            mLocalStateMachine = new GarraRel.StateMachine();
            // Only TitleLoad has an OnEnter handler; the later states act purely in Update.
            mLocalStateMachine.Register(LaunchState.TitleLoad, GarraRel.EStateAction.OnEnter, OnStateTitleLoadEnter);
            mLocalStateMachine.Register(LaunchState.TitleLoad, GarraRel.EStateAction.Update, OnStateTitleLoadUpdate);
            mLocalStateMachine.Register(LaunchState.ManagersLoad, GarraRel.EStateAction.Update, OnStateManagersLoadUpdate);
            mLocalStateMachine.Register(LaunchState.LaunchComplete, GarraRel.EStateAction.Update, OnStateLaunchCompleteUpdate);
        }

        #endregion

        #region Protected Methods

        override protected void OnEnter()
        {
            // Keeps the device screen awake during launch.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            mInitialTime = Time.realtimeSinceStartup;
            mLocalStateMachine.ChangeState(LaunchState.TitleLoad, false);
        }

        override protected void OnUpdate()
        {
            if (mLocalStateMachine != null)
                mLocalStateMachine.Update();
        }

        override protected void OnExit()
        {
            SceneManager.UnloadSceneAsync("TitleScene");

            mLocalStateMachine.Clear();
            // Nulling the machine makes OnUpdate skip it after exit.
            mLocalStateMachine = null;

            mAsyncTitleLoadOperation = null;
        }

        #endregion

        #region Private Methods

        private void OnStateTitleLoadEnter()
        {
            // Additive mode leaves the scenes already loaded in place, so TitleScene stays until
            // OnExit unloads it.
            mAsyncTitleLoadOperation = SceneManager.LoadSceneAsync("MainScene", LoadSceneMode.Additive);
        }

        private void OnStateTitleLoadUpdate()
        {
            if (mAsyncTitleLoadOperation.isDone == true)
                mLocalStateMachine.ChangeState(LaunchState.ManagersLoad);
        }

        private void OnStateManagersLoadUpdate()
        {
            // Polled every frame; the managers load starts only after IsReady reports true.
            if (Core.Managers.IsReady() == true)
            {
                // The loading-started event goes out after LoadAsync has begun, so listeners can
                // expect progress events to follow.
                mAsyncManagersLoadInfo = Core.Managers.LoadAsync(true);                
                
                EventManager.Instance.Dispatch(EGlobalEvent.OnLoadingStarted);

                mLocalStateMachine.ChangeState(LaunchState.LaunchComplete);
            }
        }

        private void OnStateLaunchCompleteUpdate()
        {
            if (mAsyncManagersLoadInfo != null)
            {
                if (mAsyncManagersLoadInfo.IsDone == false)
                {
                    // Progress is sent every frame while loading runs. Example: a load that
                    // finishes at 0.8 s sends progress until then, and the ending follows at just
                    // over 2.0 s.
                    EventManager.Instance.Dispatch(EGlobalEvent.OnLoadingProgress, mAsyncManagersLoadInfo.Progress);
                }
                else
                {
                    // If loading ends early, this branch repeats each frame until 2 seconds have
                    // passed since entry; OnLoadingEnded goes out once, then.
                    if ((Time.realtimeSinceStartup - mInitialTime) > MINIMUM_TITLE_SCREEN_DURATION)
                    {
                        EventManager.Instance.Dispatch(EGlobalEvent.OnLoadingEnded);
                        // The save is loaded before switching state because GameStateMain.OnEnter
                        // reads SaveManager's SaveGame as soon as it runs.
                        SaveManager.Instance.Load();
                        Game.Instance.SetState(Game.EGameState.Main);
                    }
                }
                
            }
        }
        #endregion
    }
}
