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
    public void AMultiplayerMatchGoesToOvertimeWhenTiedThenEndsWithTheWinnerInTheHistoryAndStatistics()
    {
        string lData = World.SetupDone();
        SimulatedCar lCar = Connect(lData);
        Lobby lLobby = GameManager.Instance.BroadcastCreateLobby(EGameMode.Multiplayer);
        PlayerHost.Run(1f);
        var lJoined = new List<JalmeVia.GameManagement.Player>();
        lLobby.PlayerJoined.AddListener(lJoined.Add);

        lCar.RoomSlots |= (byte)EPlayerSlotId.Orange1;
        BluetoothBridge.Notify(lCar, lCar.LobbyEvent(0));
        BluetoothBridge.Notify(lCar, new byte[] { (byte)'W', 8, 0, 8 });
        PlayerHost.Run(0.1f);
        Assert.Equal(ETeam.Orange, Assert.Single(lJoined).Team);
        Assert.True(lJoined[0].IsReady);

        GameManager.Instance.CompleteLobbyCreation(lLobby.Configuration);
        GameManager.Instance.CreateMatch(false);
        GameManager.Instance.BroadcastStartMatch();
        Match lMatch = Play();
        PlayerHost.Run(0.1f);
        lCar.GoalsA++;
        PlayerHost.Run(1.1f);
        lCar.GoalsB++;
        PlayerHost.Run(1f);
        lMatch.GameTimers.RemainingTime = 0;
        PlayerHost.Run(0.1f);
        Assert.True(lMatch.InOvertime);
        lCar.GoalsB++;
        PlayerHost.Run(1f);
        End(lMatch);

        Assert.Equal(new[] { "all ready True", "goal GoalA 1 False", "goal GoalB 1 True", "time up", "overtime", "goal GoalB 2 True", "ending True" }, mEvents);
        World.Boot(lData);
        UserSave lSave = SaveManager.Instance.GetUserSave();
        MatchResult lResult = Assert.Single(lSave.MatchHistory.GetMatchResults(20));
        Assert.Equal(ETeam.Blue, lResult.WinnerTeam);
        Assert.True(lResult.IsWinner);
        Assert.Equal(2, lResult.PlayerScore);
        Assert.Equal(1, lSave.Statistics.TotalMatchesWon);
        Assert.Equal(1, lSave.Statistics.TotalMatchesPlayed);
    }

    [Fact]
    public void EachLobbyWarningComesFromTheCarsAnswerAndAJoinedGuestFollowsTheHost()
    {
        SimulatedCar lCar = Connect(World.SetupDone());
        lCar.OtherHost = true;
        GameManager.Instance.BroadcastCreateLobby(EGameMode.Multiplayer);
        PlayerHost.Run(0.5f);
        Assert.Equal(ELobbyWarning.AlreadyHaveHost, GameManager.Instance.LobbyWarnings);
        Assert.Equal(EGameMode.Multiplayer, GameManager.Instance.CommunicationModule.LastReceivedGameConfiguration.mMode);

        lCar.OtherHost = false;
        GameManager.Instance.BroadcastJoinLobby(EPlayerCharacteristicsCompat.All);
        PlayerHost.Run(0.5f);
        Assert.Equal(ELobbyWarning.NoGameCreated, GameManager.Instance.LobbyWarnings);

        lCar.OtherHost = true;
        lCar.RoomSlots = 62;
        GameManager.Instance.BroadcastJoinLobby(EPlayerCharacteristicsCompat.All);
        PlayerHost.Run(0.5f);
        Assert.Equal(ELobbyWarning.RoomFull, GameManager.Instance.LobbyWarnings);

        lCar.RoomSlots = 0;
        lCar.OtherHostFlags = 0b10;
        lCar.Speed = (byte)'2';
        Lobby lLobby = GameManager.Instance.BroadcastJoinLobby(EPlayerCharacteristicsCompat.All);
        PlayerHost.Run(0.5f);
        Assert.Equal(ELobbyWarning.None, GameManager.Instance.LobbyWarnings);
        Assert.Equal(EMatchMode.BestOf, lLobby.Configuration.mMultiplayerConfiguration.mMatchMode);
        Assert.Equal(EControlSpeed.Fast, lLobby.CarSpeed);
        Assert.Equal(ETeam.Orange, GameManager.Instance.LocalPlayer.Team);
        Assert.False(lLobby.MasterPlayer.IsLocal());
        Assert.Equal(2, lLobby.Players.Count);

        lCar.State = (byte)EMatchState.Running;
        PlayerHost.Run(1f);
        Assert.NotNull(GameManager.Instance.Match);
        lCar.State = (byte)EMatchState.Paused;
        PlayerHost.Run(1f);
        Assert.Equal(EMatchState.Paused, GameManager.Instance.Match.GetState());
        Assert.True(Game.Instance.IsPaused);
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

    [Fact]
    public void LosingTheCarDuringAMatchAsksToReconnect()
    {
        Connect(World.SetupDone());
        GameManager.Instance.BroadcastCreateLobby(EGameMode.Training);
        GameManager.Instance.CreateMatch();

        Commands.Execute("lose Octane01");
        PlayerHost.Run(1f);

        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.Popup_RetryConnection));
    }
}
