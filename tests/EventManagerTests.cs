/*
 * Checks the global EventManager's typed listeners. It covers immediate Dispatch with zero to four
 * arguments, DispatchAsync delivered on a later engine step, a listener that throws, and removal.
 * The constructor and Dispose both clear the world, so each test starts with no listeners left
 * over from another.
 */
using System;
using System.Collections.Generic;
using JalmeVia;
using ToolkitEvent;
using UnityEngine;
using Xunit;

public class EventManagerTests : IDisposable
{
    public EventManagerTests()
    {
        World.Clear();
    }

    public void Dispose()
    {
        World.Clear();
    }

    [Fact]
    public void ADispatchReachesTheListenersOfItsEventAtOnce()
    {
        var lGoals = new List<string>();
        EventManager.Instance.AddListener<EGoal, int, bool>(EGlobalEvent.OnGoalScored, (g, s, p) => lGoals.Add(g + " " + s + " " + p));
        EventManager.Instance.AddListener(EGlobalEvent.OnGameTimeUp, () => lGoals.Add("time up"));

        // Dispatch reports whether the event had a listener: true for the goal and false for
        // OnGameStarted, which has none. The time-up listener is never called.
        Assert.True(EventManager.Instance.Dispatch(EGlobalEvent.OnGoalScored, EGoal.GoalA, 2, true));
        Assert.False(EventManager.Instance.Dispatch(EGlobalEvent.OnGameStarted));

        Assert.Equal(new[] { "GoalA 2 True" }, lGoals);
    }

    [Fact]
    public void AnAsyncDispatchWaitsForTheNextFrameAndIsLostWhilePaused()
    {
        int lCount = 0;
        EventManager.Instance.AddListener<int>(EGlobalEvent.OnDeviceBatteryChanged, b => lCount += b);
        Engine.Step(0.02f);

        // The async dispatch leaves the count at 0 until the next engine step delivers the 5.
        EventManager.Instance.DispatchAsync(EGlobalEvent.OnDeviceBatteryChanged, 5);
        Assert.Equal(0, lCount);
        Engine.Step(0.02f);
        Assert.Equal(5, lCount);

        // While the application is paused, DispatchAsync returns false and the 7 is never
        // delivered, even after another step.
        Engine.ApplicationPause(true);
        Assert.False(EventManager.Instance.DispatchAsync(EGlobalEvent.OnDeviceBatteryChanged, 7));
        Engine.Step(0.02f);
        Assert.Equal(5, lCount);
    }

    static void Throws(int a, int b) { throw new InvalidOperationException(); }

    [Fact]
    public void AListenerThatThrowsIsLoggedAndTheEventGoesOn()
    {
        int lCalls = 0;
        EventManager.Instance.AddListener<int, int>(EGlobalEvent.OnGameReset, Throws);
        EventManager.Instance.AddListener<int, int>(EGlobalEvent.OnGameReset, (a, b) => lCalls++);

        // Two dispatches give two calls to the second listener. The exception from the first
        // listener reaches neither the caller nor the listener after it.
        EventManager.Instance.Dispatch(EGlobalEvent.OnGameReset, 1, 2);
        EventManager.Instance.Dispatch(EGlobalEvent.OnGameReset, 1, 2);

        Assert.Equal(2, lCalls);
    }

    [Fact]
    public void ARemovedListenerIsNoLongerCalledWhateverItsArity()
    {
        int lCalls = 0;
        Action<int, int, int, int> lFour = (a, b, c, d) => lCalls++;
        Action lNone = () => lCalls += 10;
        EventManager.Instance.AddListener(EGlobalEvent.OnGameReset, lFour);
        EventManager.Instance.AddListener(EGlobalEvent.OnGameStarting, lNone);

        EventManager.Instance.RemoveListener(EGlobalEvent.OnGameReset, lFour);
        EventManager.Instance.Dispatch(EGlobalEvent.OnGameReset, 1, 2, 3, 4);
        EventManager.Instance.Dispatch(EGlobalEvent.OnGameStarting);

        // Only the parameterless listener ran, adding 10; the removed four-argument one added
        // nothing.
        Assert.Equal(10, lCalls);

        // A new four-argument listener on the same event adds 100 once, giving 110.
        EventManager.Instance.AddListener<int, int, int, int>(EGlobalEvent.OnGameReset, (a, b, c, d) => lCalls += 100);
        Engine.Step(0.02f);
        EventManager.Instance.Dispatch(EGlobalEvent.OnGameReset, 1, 2, 3, 4);
        Assert.Equal(110, lCalls);
    }
}
