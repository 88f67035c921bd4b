/*
 * Checks the order in which two state machines fire their callbacks. StateMachine keys callbacks
 * by enum state and action. PushState, ChangeState and PopState only queue commands, and nothing
 * runs until Update, while Clear and OverrideState act as the tests show. FSMAutomata holds
 * IFSMState objects and acts at once on ChangeState, PushState and PopState. Each test compares a
 * shared log against the exact expected sequence.
 */
using System.Collections.Generic;
using GarraRel;
using ToolkitState;
using Xunit;

public class StateMachineTests
{
    /// <summary>
    /// NotRegistered gets no callbacks. It shows that a change to an unknown state leaves no trace.
    /// </summary>
    enum EState { A, B, C, NotRegistered }

    /// <summary>
    /// xUnit creates a new instance for each test, so the log starts empty every time.
    /// </summary>
    readonly List<string> mLog = new List<string>();

    /// <summary>
    /// Registers all five actions for A, B and C. Each action appends "State.Action", for example
    /// "B.OnEnter".
    /// </summary>
    StateMachine NewMachine()
    {
        var lMachine = new StateMachine();
        foreach (EState lState in new[] { EState.A, EState.B, EState.C })
        {
            // Since C# 5, foreach variables are new on each pass, so every lambda logs its own
            // state and action.
            foreach (EStateAction lAction in new[] { EStateAction.OnEnter, EStateAction.OnExit, EStateAction.OnBackward, EStateAction.OnForward, EStateAction.Update })
                lMachine.Register(lState, lAction, () => mLog.Add(lState + "." + lAction));
        }
        return lMachine;
    }

    [Fact]
    public void CommandsWaitForUpdateAndRunNewestFirst()
    {
        StateMachine lMachine = NewMachine();
        lMachine.PushState(EState.A);
        lMachine.PushState(EState.B);
        // Before Update no command has run, so there is no top state and the result is -1.
        Assert.Equal(-1, lMachine.GetTopCurrentState());

        lMachine.Update();

        // The queue runs newest first: B enters, is covered (OnBackward) as A enters over it, and
        // Update then runs B and A.
        Assert.Equal(new[] { "B.OnEnter", "B.OnBackward", "A.OnEnter", "B.Update", "A.Update" }, mLog);
        Assert.Equal((int)EState.A, lMachine.GetTopCurrentState());
    }

    [Fact]
    public void ChangeExitsTheTopBeforeEnteringAndRaisesStateChanged()
    {
        StateMachine lMachine = NewMachine();
        lMachine.StateChanged += aState => mLog.Add("changed " + (EState)aState);
        lMachine.ChangeState(EState.A);
        lMachine.Update();
        mLog.Clear();

        lMachine.ChangeState(EState.B);
        // Queued after B in the same frame, the unregistered change must leave B as the state with
        // nothing logged.
        lMachine.ChangeState(EState.NotRegistered);
        lMachine.Update();

        // The old top exits, StateChanged is raised, and only then does the new state enter.
        Assert.Equal(new[] { "A.OnExit", "changed B", "B.OnEnter", "B.Update" }, mLog);
        Assert.Equal((int)EState.B, lMachine.State);
    }

    [Fact]
    public void PushCoversAndPopUncovers()
    {
        StateMachine lMachine = NewMachine();
        lMachine.ChangeState(EState.A);
        lMachine.Update();
        lMachine.PushState(EState.B);
        lMachine.Update();
        // A is still in the current stack, covered by B.
        Assert.True(lMachine.ContainedInCurrent((int)EState.A));
        mLog.Clear();

        lMachine.PopState();
        lMachine.Update();

        // Popping exits B and uncovers A with OnForward, and only A updates.
        Assert.Equal(new[] { "B.OnExit", "A.OnForward", "A.Update" }, mLog);
        Assert.Equal((int)EState.A, lMachine.State);
    }

    [Fact]
    public void FlushDropsPendingCommandsAndClearExitsEveryState()
    {
        StateMachine lMachine = NewMachine();
        lMachine.PushState(EState.A);
        // aFlushCommand drops the pending push of A, so A never enters the stack.
        lMachine.PushState(EState.B, aFlushCommand: true);
        lMachine.Update();
        Assert.False(lMachine.ContainedInCurrent((int)EState.A));
        lMachine.PushState(EState.C);
        lMachine.Update();
        mLog.Clear();

        // Without any Update, C exits, B is uncovered and then exits, leaving zero states.
        lMachine.Clear();

        Assert.Equal(new[] { "C.OnExit", "B.OnForward", "B.OnExit" }, mLog);
        Assert.Equal(0, lMachine.GetStateCount());
    }

    [Fact]
    public void OverrideReplacesTheStackWithoutCallbacks()
    {
        StateMachine lMachine = NewMachine();
        lMachine.PushState(EState.A);
        lMachine.PushState(EState.B);
        lMachine.Update();
        mLog.Clear();

        // The asserts show C replacing the stack with no enter or exit callbacks, so only C.Update
        // is logged.
        lMachine.OverrideState(EState.C);
        lMachine.Update();

        Assert.Equal(new[] { "C.Update" }, mLog);
        Assert.False(lMachine.ContainedInCurrent((int)EState.A));
    }
}

public class FSMAutomataTests
{
    /// <summary>
    /// Logs its callbacks into a shared list. Automata is optional and only lets Enter report the
    /// automaton's current state.
    /// </summary>
    class State : IFSMState
    {
        readonly string mName;
        readonly List<string> mLog;
        public FSMAutomata Automata;

        public State(string aName, List<string> aLog)
        {
            mName = aName;
            mLog = aLog;
        }

        public void EnterState()
        {
            // Prints "none" when Automata is unset or the current state is not a State.
            mLog.Add(mName + ".Enter, current " + ((Automata?.GetCurrentState() as State)?.mName ?? "none"));
        }

        public void ExitState() { mLog.Add(mName + ".Exit"); }
        public void UpdateState() { mLog.Add(mName + ".Update"); }
    }

    [Fact]
    public void ChangeExitsTheOldStateBeforeTheNewOneEnters()
    {
        var lLog = new List<string>();
        var lAutomata = new FSMAutomata();
        var lFirst = new State("first", lLog) { Automata = lAutomata };
        var lSecond = new State("second", lLog) { Automata = lAutomata };

        lAutomata.ChangeState(lFirst);
        lAutomata.ChangeState(lSecond);

        // During second.Enter the current state reads "none", so the old state is cleared before
        // the new one enters.
        Assert.Equal(new[] { "first.Enter, current none", "first.Exit", "second.Enter, current none" }, lLog);
        Assert.Same(lSecond, lAutomata.GetCurrentState());
    }

    [Fact]
    public void UpdateRunsOnlyTheCurrentStateOnTop()
    {
        var lLog = new List<string>();
        var lAutomata = new FSMAutomata();
        // The bottom state needs no Automata because the test never calls its Enter.
        lAutomata.PushState(new State("bottom", lLog));
        lAutomata.PushState(new State("top", lLog) { Automata = lAutomata });
        // Drops the Enter entries logged by the pushes, so only update and pops are compared.
        lLog.Clear();

        lAutomata.Update();
        Assert.True(lAutomata.PopState());
        Assert.True(lAutomata.PopState());

        // Update runs only the top, and each pop exits the state it removes.
        Assert.Equal(new[] { "top.Update", "top.Exit", "bottom.Exit" }, lLog);
        // Popping an empty automaton returns false and leaves no current state.
        Assert.False(lAutomata.PopState());
        Assert.Null(lAutomata.GetCurrentState());
    }
}
