/*
 * A stack of IFSMState objects where only the top one is current: ChangeState replaces the top,
 * calling ExitState on it and EnterState on the new one, while PushState enters a new state on top
 * without exiting the one below.
 */
using System.Collections.Generic;

namespace ToolkitState
{
    public class FSMAutomata
    {
        #region Stack of State

        readonly Stack<IFSMState> mStack;

        #endregion

        public FSMAutomata()
        {
            mStack = new Stack<IFSMState>();
        }

        #region Public Function

        public void ChangeState(IFSMState aState)
        {
            Pop();
            Push(aState);
        }

        public IFSMState GetCurrentState()
        {
            if (mStack.Count > 0)
                return mStack.Peek();
            else
                return null;
        }

        #endregion

        #region Internal Controller

        bool Pop()
        {
            if (mStack.Count > 0)
            {
                mStack.Peek().ExitState();
                mStack.Pop();
                return true;
            }

            return false;
        }

        void Push(IFSMState aState)
        {
            // EnterState runs before the push, so GetCurrentState inside it still returns the
            // previous state; likewise Pop calls ExitState while the leaving state is still on
            // top.
            aState.EnterState();
            mStack.Push(aState);
        }

        public void PushState(IFSMState aState)
        {
            Push(aState);
        }

        public bool PopState()
        {
            return Pop();
        }

        #endregion

        #region Update

        public void Update()
        {
            if (mStack.Count > 0)
            {
                // Only the current state, the top one, updates; the states under it wait.
                mStack.Peek().UpdateState();
            }
        }

        #endregion
    }
}
