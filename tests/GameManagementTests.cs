using System;
using System.Collections.Generic;
using System.Linq;
using GarraRel.Save;
using JalmeVia;
using JalmeVia.Bluetooth.Controllers;
using JalmeVia.GameManagement;
using Outside.Java;
using Player;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using Xunit;

/// <summary>
/// Lobbies and matches run by GameManager with the connected simulated car, as the screens drive
/// them.
/// </summary>
public class GameManagementTests : IDisposable
{
    readonly List<string> mEvents = new List<string>();

    public void Dispose()
    {
        World.Clear();
    }

    /// <summary>
    /// The setup done, the first car connected, and the game events the screens listen to noted.
    /// </summary>
    SimulatedCar Connect(string aData)
    {
        World.Boot(aData);
        PlayerHost.Run(2f);
        Commands.Execute("press Car1");
        PlayerHost.Run(5f);
        EventManager.Instance.AddListener<EGoal, int, bool>(EGlobalEvent.OnGoalScored, (g, s, p) => mEvents.Add("goal " + g + " " + s + " " + p));
        EventManager.Instance.AddListener(EGlobalEvent.OnGameTimeUp, () => mEvents.Add("time up"));
        EventManager.Instance.AddListener(EGlobalEvent.OnGameOvertimeStarted, () => mEvents.Add("overtime"));
        EventManager.Instance.AddListener<Match, bool>(EGlobalEvent.OnGameEnding, (m, f) => mEvents.Add("ending " + f));
        EventManager.Instance.AddListener<bool>(EGlobalEvent.OnAllPlayerReady, r => mEvents.Add("all ready " + r));
        return BluetoothBridge.Cars[0];
    }

    /// <summary>
    /// What the game screen does once shown, and at the end what it does after the celebration.
    /// </summary>
    static Match Play()
    {
        Match lMatch = GameManager.Instance.Match;
        lMatch.Start();
        lMatch.IsGameplayReady = true;
        return lMatch;
    }

    static void End(Match aMatch)
    {
        aMatch.End(true);
        EventManager.Instance.Dispatch(EGlobalEvent.OnGameEnded, true, aMatch, aMatch.ToGameResult());
        PlayerHost.Run(0.5f);
    }

    [Fact]
    public void ScoreEditsReachTheCarOneIntervalApart()
    {
        SimulatedCar lCar = Connect(World.SetupDone());
        GameManager.Instance.BroadcastCreateLobby(EGameMode.Multiplayer);
        PlayerHost.Run(0.1f);
        lCar.Received.Clear();

        GameManager.Instance.BroadcastGoalIncrementScore(EGoal.GoalA, 0.4f);
        GameManager.Instance.BroadcastGoalIncrementScore(EGoal.GoalA, 0.4f);
        GameManager.Instance.BroadcastGoalDecrementScore(EGoal.GoalB, 0.4f);
        PlayerHost.Run(0.2f);
        Assert.Equal(1, lCar.GoalsA);
        PlayerHost.Run(0.4f);
        Assert.Equal(2, lCar.GoalsA);
        PlayerHost.Run(0.4f);
        Assert.Equal(new byte[] { 4, 4, 8 }, lCar.Received.Where(p => p[0] == 'D').Select(p => p[1]));
    }

}
