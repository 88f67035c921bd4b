/*
 * Base for the top state machine's states: the interface's calls, reachable only through
 * IFSMState, go to protected hooks that subclasses override.
 */
using ToolkitState;
using UnityEngine;

namespace JalmeVia
{
    /// <summary>
    /// One state of the game's top state machine, named for the log.
    /// </summary>
    public abstract class GameState : IFSMState
    {
        private readonly string mName;

        protected GameState(string aName)
        {
            mName = aName;
        }

        public string Name
        {
            get { return mName; }
        }

        void IFSMState.EnterState()
        {
            // Logged before OnEnter, so the name appears even if the hook throws.
            Debug.Log("[Game] Entering " + mName);
            OnEnter();
        }

        void IFSMState.UpdateState()
        {
            OnUpdate();
        }

        void IFSMState.ExitState()
        {
            OnExit();
        }

        /// <summary>
        /// Empty by default, so a state overrides only the hooks it needs.
        /// </summary>
        protected virtual void OnEnter() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnExit() { }
    }
}
