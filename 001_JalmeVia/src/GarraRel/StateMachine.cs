/*
 * Keeps a stack of integer state ids, each mapped to a StateObject that holds one callback per
 * EStateAction. Public calls such as ChangeState, PushState and PopState only record commands.
 * Update, FixedUpdate and LateUpdate first drain those commands, firing OnExit, OnEnter,
 * OnBackward and OnForward on the top state as the stack changes, and then run that phase's
 * callback on every current state from bottom to top. Because commands are kept in a Stack, they
 * are drained last-issued first, and commands issued from a transition callback are drained in the
 * same pass.
 */
using System;
using System.Collections.Generic;

namespace GarraRel
{
    public class StateMachine
    {
        #region Fields

        /// <summary>
        /// Pending commands, popped from the top: PushState(A) then PushState(B) in one frame
        /// enters B first, then A, leaving A on top.
        /// </summary>
        private Stack<CommandStruct> m_CommandQueue;
        /// <summary>
        /// The active state stack as a list whose last element is the top; duplicates can occur
        /// because pushing does not check for them.
        /// </summary>
        private List<int> mCurrentStates;
        /// <summary>
        /// Keyed by Convert.ToInt32 of the enum, so members of different enum types with the same
        /// numeric value share one entry.
        /// </summary>
        private Dictionary<int, StateObject> m_StateMap;

        #endregion

        #region Constructor

        public StateMachine()
        {
            m_CommandQueue = new Stack<CommandStruct>();
            m_StateMap = new Dictionary<int, StateObject>();
            mCurrentStates = new List<int>();
        }

        #endregion

        #region Events

        public event Action<int> StateChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by ChangeState and OverrideState to the new id; pushes and pops leave it unchanged,
        /// so it can differ from the top state.
        /// </summary>
        public int State { get; set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Queues a flushing PopAllStates and drains it at once, so every current state gets OnExit
        /// (and the state under it OnForward) before the lists and registrations are emptied.
        /// </summary>
        public void Clear()
        {
            PopAllStates(true);
            InternalUpdateCommands();
            if (m_CommandQueue != null)
                m_CommandQueue.Clear();
            if (mCurrentStates != null)
                mCurrentStates.Clear();
            if(m_StateMap != null)
                m_StateMap.Clear();
        }

        /// <summary>
        /// Creates the state entry on first use; registering the same action again replaces the
        /// earlier callback rather than adding a second one.
        /// </summary>
        public void Register(Enum aState, EStateAction aAction, Action aCallback)
        {
            int lStateInt = Convert.ToInt32(aState);
            if (!m_StateMap.ContainsKey(lStateInt))
            {
                InternalAddState(aState);
            }
            m_StateMap[lStateInt].SetAction(aAction, aCallback);
        }

        public int GetStateCount()
        {
            return m_StateMap.Count;
        }

        #endregion

        #region Internal Add Remove State

        private bool InternalAddState(Enum aState)
        {
            int lStateInt = Convert.ToInt32(aState);
            if (!m_StateMap.ContainsKey(lStateInt))
            {
                StateObject lStateObject = new StateObject();
                m_StateMap.Add(lStateInt, lStateObject);

                return true;
            }

            return false;
        }

        public bool IsAdded(Enum aState)
        {
            int lStateInt = Convert.ToInt32(aState);

            return (m_StateMap.ContainsKey(lStateInt));
        }

        #endregion

        #region Commands

        internal struct CommandStruct
        {
            public EStateCommand StateCommand;
            public int StateId;
        }

        #endregion

        #region State Machine Function

        /// <summary>
        /// Unregistered states are ignored silently. The change happens on the next drain: the top
        /// state gets OnExit and is replaced, State is set, StateChanged fires, then the new top
        /// gets OnEnter; on an empty stack the state is simply added.
        /// </summary>
        public void ChangeState(Enum aState, bool aFlushCommand = false)
        {
            int lStateInt = Convert.ToInt32(aState);
            if (IsAdded(aState))
            {
                if (aFlushCommand)
                    m_CommandQueue.Clear();

                CommandStruct lCommandStruct = new CommandStruct();
                lCommandStruct.StateCommand = EStateCommand.ChangeState;
                lCommandStruct.StateId = lStateInt;
                m_CommandQueue.Push(lCommandStruct);
            }
        }

        /// <summary>
        /// Always discards pending commands. On drain it empties the stack and leaves only this
        /// state, firing no OnExit, OnEnter or StateChanged.
        /// </summary>
        public void OverrideState(Enum aState)
        {
            int lStateInt = Convert.ToInt32(aState);
            if (IsAdded(aState))
            {
                m_CommandQueue.Clear();

                CommandStruct lCommandStruct = new CommandStruct();
                lCommandStruct.StateCommand = EStateCommand.Override;
                lCommandStruct.StateId = lStateInt;
                m_CommandQueue.Push(lCommandStruct);
            }
        }

        /// <summary>
        /// On drain the old top gets OnBackward, then the new state is added and gets OnEnter.
        /// </summary>
        public void PushState(Enum aState, bool aFlushCommand = false)
        {
            int lStateInt = Convert.ToInt32(aState);
            if (IsAdded(aState))
            {
                if (aFlushCommand)
                    m_CommandQueue.Clear();

                CommandStruct lCommandStruct = new CommandStruct();
                lCommandStruct.StateCommand = EStateCommand.PushState;
                lCommandStruct.StateId = lStateInt;
                m_CommandQueue.Push(lCommandStruct);
            }
        }

        public void PopState(bool aFlushCommand = false)
        {
            if (aFlushCommand)
                m_CommandQueue.Clear();

            CommandStruct lCommandStruct = new CommandStruct();
            lCommandStruct.StateCommand = EStateCommand.PopState;
            lCommandStruct.StateId = 0;
            m_CommandQueue.Push(lCommandStruct);
        }

        /// <summary>
        /// Queues aCount separate pops, so PopStates(2) on [A, B, C] exits C, forwards B, exits B,
        /// then forwards A; a zero or negative count queues nothing.
        /// </summary>
        public void PopStates(int aCount, bool aFlushCommand = false)
        {
            if (aFlushCommand)
                m_CommandQueue.Clear();

            CommandStruct lCommandStruct = new CommandStruct();
            lCommandStruct.StateCommand = EStateCommand.PopState;
            lCommandStruct.StateId = 0;
            for (int i = 0; i < aCount; i++)
            {
                m_CommandQueue.Push(lCommandStruct);
            }
        }

        /// <summary>
        /// One command that, when drained, pops until the stack is empty, each pop firing OnExit
        /// and OnForward as PopState does.
        /// </summary>
        public void PopAllStates(bool aFlushCommand = false)
        {
            if (aFlushCommand)
                m_CommandQueue.Clear();

            CommandStruct lCommandStruct = new CommandStruct();
            lCommandStruct.StateCommand = EStateCommand.PopAllState;
            lCommandStruct.StateId = 0;
            m_CommandQueue.Push(lCommandStruct);
        }

        #endregion

        #region Update

        public void Update()
        {
            InternalUpdateCommands();
            InvokeCurrentStates(EStateAction.Update);
        }

        public void FixedUpdate()
        {
            InternalUpdateCommands();
            InvokeCurrentStates(EStateAction.FixedUpdate);
        }

        public void LateUpdate()
        {
            InternalUpdateCommands();
            InvokeCurrentStates(EStateAction.LateUpdate);
        }

        #endregion

        #region Internal Commands

        /// <summary>
        /// Runs until the command stack is empty, including commands pushed by the callbacks it
        /// fires, which run before older pending ones.
        /// </summary>
        private void InternalUpdateCommands()
        {
            while (m_CommandQueue.Count > 0)
            {
                CommandStruct lCommandStruct = m_CommandQueue.Pop();
                switch (lCommandStruct.StateCommand)
                {
                    case EStateCommand.PushState:
                        InternalPushState(lCommandStruct.StateId);
                        break;
                    case EStateCommand.PopState:
                        InternalPopState();
                        break;
                    case EStateCommand.PopAllState:
                        while (mCurrentStates.Count > 0)
                        {
                            InternalPopState();
                        }
                        break;
                    case EStateCommand.ChangeState:
                        InternalChangeState(lCommandStruct);
                        break;
                    case EStateCommand.Override:
                        InternalOverride(lCommandStruct);
                        break;
                }
            }
        }

        private void InternalPopState()
        {
            if (mCurrentStates.Count > 0)
            {
                InvokeTopStateAction(EStateAction.OnExit);

                if (mCurrentStates.Count > 0)
                    mCurrentStates.RemoveAt(mCurrentStates.Count - 1);

                InvokeTopStateAction(EStateAction.OnForward);
            }
        }

        private void InternalPushState(int aId)
        {
            InvokeTopStateAction(EStateAction.OnBackward);
            mCurrentStates.Add(aId);
            InvokeTopStateAction(EStateAction.OnEnter);
        }

        /// <summary>
        /// Unlike InternalPopState, this does not fire OnForward on the state uncovered by the
        /// removal; the new state takes the top directly.
        /// </summary>
        private void InternalChangeState(CommandStruct aCmd)
        {
            InvokeTopStateAction(EStateAction.OnExit);

            if (mCurrentStates.Count > 0)
                mCurrentStates.RemoveAt(mCurrentStates.Count - 1);

            State = aCmd.StateId;
            mCurrentStates.Add(aCmd.StateId);

            if (StateChanged != null)
                StateChanged(aCmd.StateId);

            InvokeTopStateAction(EStateAction.OnEnter);
        }

        private void InternalOverride(CommandStruct aCmd)
        {
            mCurrentStates.Clear();

            State = aCmd.StateId;
            mCurrentStates.Add(aCmd.StateId);
        }

        #endregion

        #region Internal Functions

        /// <summary>
        /// Iterates bottom to top, so with [A, B] an Update runs A's Update callback before B's.
        /// </summary>
        private void InvokeCurrentStates(EStateAction aAction)
        {
            for (int i = 0; i < mCurrentStates.Count; i++)
            {
                m_StateMap[mCurrentStates[i]].Invoke((int)aAction);
            }
        }

        private StateObject GetTopState()
        {
            if (mCurrentStates != null && mCurrentStates.Count > 0)
            {
                return m_StateMap[mCurrentStates[mCurrentStates.Count - 1]];
            }

            return null;
        }
        
        /// <summary>
        /// Returns -1 when no state is active; an enum member with the value -1 would be
        /// indistinguishable from that case.
        /// </summary>
        public int GetTopCurrentState()
        {
            if (mCurrentStates.Count > 0)
            {
                return mCurrentStates[mCurrentStates.Count - 1];
            }

            return -1;
        }

        public bool ContainedInCurrent(int aState)
        {
            if (mCurrentStates.Count > 0)
            {
                return mCurrentStates.Contains(aState);
            }

            return false;
        }

        /// <summary>
        /// Does nothing when no state is active, so a first push skips OnBackward and a change on
        /// an empty stack skips OnExit.
        /// </summary>
        private void InvokeTopStateAction(EStateAction aAction)
        {
            if (mCurrentStates.Count > 0)
            {
                GetTopState().Invoke((int)aAction);
            }
        }

        #endregion
    }
}
