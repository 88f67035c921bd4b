/*
 * Drives the app through text commands and simulated time to check multiplayer lobbies and
 * matches, using the first simulated car's received packets as a second witness. Each test starts
 * from a connected main menu, issues presses and player commands, and advances time with
 * PlayerHost.Run so timers and messages settle. It then asserts on the screen lines from
 * World.Shown and on packet bytes the car recorded. The world is global, so Dispose clears it
 * after every test and no test may rely on state left by another; saved data outlives a test step
 * only where it reboots over the data folder World returned.
 */
using System;
using System.Linq;
using GarraRel.Save;
using JalmeVia;
using JalmeVia.GameManagement;
using Outside.Java;
using Player;
using Xunit;

/// <summary>
/// Multiplayer games at the Player, with the other players simulated at the car's radio.
/// </summary>
public class MultiplayerTests : IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    /// <summary>
    /// The first simulated car, the one the connected player drives; its Received list holds
    /// packets in arrival order, so Last reads the newest match and Where reads all of them.
    /// </summary>
    static SimulatedCar Car => BluetoothBridge.Cars[0];

    [Fact]
    public void AHostedTiedMatchGoesToOvertimeThenEndsWithItsWinnerInTheResultHistoryAndProfile()
    {
        string lData = World.ConnectAtMainMenu();
        // Seeds one earlier result with orange score 2 and blue score 0, so the history later
        // holds two rows; it shows as "0 - 2", which puts the orange score second.
        SaveManager.Instance.GetUserSave().MatchHistory.AddMatchResult(new MatchResult { WinnerTeam = ETeam.Orange, OrangeScore = 2 });
        // Sets the car's battery to 55 so the check below can find that exact value in the lobby
        // info packet.
        Commands.Execute("battery Octane01 55");
        Commands.Execute("press BtnMultiplayer");
        Commands.Execute("press BtnCreateGame");
        PlayerHost.Run(4f);
        Assert.Contains("ContentAnimator: State=2", World.Shown());
        // Among 'W' packets whose byte 3 is the lobby info type, the newest must carry the
        // battery, 55, at index 7.
        Assert.Equal(55, Car.Received.Last(p => p[0] == 'W' && p[3] == (byte)JalmeVia.GameManagement.Communications.EMessageType.PlayerLobbyInfo)[7]);
        Commands.Execute("player join");
        Assert.Contains("Orange1/TxtName: Orange Flame", World.Shown());
        Commands.Execute("player ready");
        Assert.Contains("Orange1/TxtReady: Ready", World.Shown());
        Assert.Contains("ContentAnimator: State=3", World.Shown());
        // Four steps back through the mode options land on the one-minute mode asserted after
        // start.
        for (int i = 0; i < 4; ++i)
            Commands.Execute("press CurrentModeOption/BtnPrevious");
        Commands.Execute("press BtnStart");
        Assert.Contains("GameOptionText: 1 min", World.Shown());
        // Only the first four bytes of the newest 'G' packet are compared.
        Assert.Equal(new byte[] { (byte)'G', 0, (byte)'0', (byte)'1' }, Car.Received.Last(p => p[0] == 'G').Take(4));

        // Seventy seconds outlasts the one-minute match; with no goal scored, the tie brings up
        // the resume popup instead of a result.
        PlayerHost.Run(70f);
        Assert.Contains("[Popup] Popup_Generic_GameResume", World.Shown());
        Commands.Execute("press BtnChoice1");
        // Right after the popup's first choice, the car stays at 0 on both sides even with the
        // joystick pushed, so driving has not yet resumed.
        Assert.EndsWith("(the car drives: left 0, right 0)", Commands.Execute("joystick 0 1"));
        PlayerHost.Run(5f);
        // One goal after the restart decides the match, giving the 1 - 0 victory and the Ended
        // state on the car.
        Commands.Execute("goal B");
        PlayerHost.Run(12f);
        Assert.Contains("TxtOutcome: Victory", World.Shown());
        Assert.Contains("TxtScore: 1 - 0", World.Shown());
        Assert.Equal((byte)EMatchState.Ended, Car.State);

        Commands.Execute("press BtnNewMatch");
        Assert.Contains("Orange1/TxtReady: Not ready", World.Shown());
        Commands.Execute("back");
        Commands.Execute("press BtnGameHistory");
        // The history lists the new match ahead of the seeded one; each row is cut to start at its
        // TxtScore label, so any prefix before it does not matter.
        Assert.Equal(new[] { "TxtScore: 1 - 0", "TxtScore: 0 - 2" }, World.Shown().Where(l => l.Contains("TxtScore")).Select(l => l.Substring(l.IndexOf("TxtScore"))));

        // Rebooting over the same data folder shows the win and the profile figures were saved,
        // not just held in memory.
        World.Boot(lData);
        PlayerHost.Run(6f);
        Assert.Equal(1, SaveManager.Instance.GetUserSave().Statistics.TotalMatchesWon);
        Commands.Execute("press BtnProfile");
        Assert.Contains("Wins: 1", World.Shown());
        Assert.Contains("Most played team: Blue", World.Shown());
        Assert.Contains("Average goals per match: 1", World.Shown());
    }

    [Fact]
    public void AGuestJoinsTheHostsGameGetsReadyAndFollowsItsStartPauseEndAndReturn()
    {
        World.ConnectAtMainMenu();
        // Makes the simulated players host a game that the join below finds within its 4 seconds;
        // its options show the goals-to-win label.
        Commands.Execute("player host goals");
        Commands.Execute("press BtnMultiplayer");
        Commands.Execute("press BtnJoinGame");
        PlayerHost.Run(4f);
        // The local player fills the first orange slot and is labelled You.
        Assert.Contains("Orange1/TxtName: You", World.Shown());
        Assert.Contains("TxtGameModeOptionLabel: Goals to win", World.Shown());
        Assert.Contains("ContentAnimator: State=0", World.Shown());

        Commands.Execute("press BtnReady");
        // Pressing ready must send a 'W' packet whose bytes 3 and 4 are 0 and 8.
        Assert.Contains(Car.Received, p => p[0] == 'W' && p[3] == 0 && p[4] == 8);
        Commands.Execute("player start");
        PlayerHost.Run(1f);
        Assert.Contains("[Foreground] Versus", World.Shown());
        PlayerHost.Run(8f);
        Commands.Execute("goal A");
        PlayerHost.Run(7f);
        // By now the match is running, so the same joystick push drives both sides at 60, unlike
        // the 0 seen while a game waited on its resume choice.
        Assert.EndsWith("(the car drives: left 60, right 60)", Commands.Execute("joystick 0 1"));
        Commands.Execute("lose Octane01");
        PlayerHost.Run(12f);
        // Losing the car mid-match must leave the local player's team unchanged after 12 seconds.
        Assert.Equal(ETeam.Orange, GameManager.Instance.LocalPlayer.Team);
        // Writing the car's state directly stands for the host pausing; two seconds later the
        // guest shows the waiting popup and the game itself is paused.
        Car.State = (byte)EMatchState.Paused;
        PlayerHost.Run(2f);
        Assert.Contains("[Popup] Popup_Generic_Waiting_GamePaused", World.Shown());
        Assert.True(Game.Instance.IsPaused);

        Commands.Execute("player end");
        PlayerHost.Run(6f);
        Assert.Contains("[Foreground] MultiplayerResult", World.Shown());
        Commands.Execute("player lobby");
        PlayerHost.Run(1f);
        // Returning to the lobby clears the guest's ready flag.
        Assert.Contains("Orange1/TxtReady: Not ready", World.Shown());
    }

    [Fact]
    public void EachLobbyWarningShowsItsPopup()
    {
        // Each block sets up a lobby condition, reads the popup it raises, and dismisses that
        // popup with a choice button before the next block.
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnMultiplayer");
        Commands.Execute("press BtnJoinGame");
        PlayerHost.Run(4f);
        // With no simulated host, joining finds no game.
        Assert.Contains("[Popup] Popup_Generic_NoMultiplayerGame", World.Shown());
        Commands.Execute("press BtnChoice2");

        Commands.Execute("player host");
        Commands.Execute("player full");
        Commands.Execute("press BtnJoinGame");
        PlayerHost.Run(4f);
        // A full host room makes the join answer RoomFull instead.
        Assert.Contains("[Popup] Popup_Generic_RoomFull", World.Shown());
        Commands.Execute("press BtnChoice1");

        Commands.Execute("press BtnCreateGame");
        PlayerHost.Run(4f);
        // Creating a game while a host exists warns instead, and the popup's first choice offers
        // to join that game.
        Assert.Contains("[Popup] Popup_Generic_GameAlreadyCreated", World.Shown());
        Assert.Contains("button BtnChoice1 \"Join\"", World.Shown());
        Commands.Execute("press BtnChoice2");

        Commands.Execute("player host training");
        Commands.Execute("press BtnJoinGame");
        PlayerHost.Run(4f);
        // A host in training mode is not offered as a multiplayer game, so the join reports no
        // game, just as when nobody hosts.
        Assert.Contains("[Popup] Popup_Generic_NoMultiplayerGame", World.Shown());
    }

    [Fact]
    public void TheHostsScoreEditSendsTheScorePacketsAndTheScoreboardFollows()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnMultiplayer");
        Commands.Execute("press BtnCreateGame");
        PlayerHost.Run(4f);
        Commands.Execute("player join");
        Commands.Execute("player ready");
        // Moves to the next game mode before starting, so this match is not the one-minute one.
        Commands.Execute("press GameModeOption/BtnNext");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(10f);

        Commands.Execute("press BtnEditScore");
        Commands.Execute("press BtnBlueUp");
        Commands.Execute("press BtnBlueUp");
        Commands.Execute("press BtnOrangeUp");
        Commands.Execute("press BtnConfirm");
        PlayerHost.Run(8f);
        // Only 'D' packets with a second byte above 3 count; the two blue raises and the orange
        // raise must reach the car as exactly 7, 7, 4 in that order.
        Assert.Equal(new byte[] { 7, 7, 4 }, Car.Received.Where(p => p[0] == 'D' && p[1] > 3).Select(p => p[1]));
        Assert.Contains("TxtBlueScore: 2", World.Shown());
        Assert.Contains("TxtOrangeScore: 1", World.Shown());

        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(4f);
        Commands.Execute("goal B");
        PlayerHost.Run(12f);
        // After the edited 2 - 1, goal B raises the first number to 3, giving 3 - 1.
        Assert.Contains("TxtScore: 3 - 1", World.Shown());
        Commands.Execute("press BtnQuit");
        // Quitting from the result returns to the multiplayer screen, not the main menu.
        Assert.Contains("[Foreground] Multiplayer", World.Shown());
    }

    [Fact]
    public void ALobbyOrMatchLeftFromAPopupOpensAUsableMainMenu()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnMultiplayer");
        Commands.Execute("press BtnCreateGame");
        PlayerHost.Run(4f);
        Commands.Execute("press BtnSettings");
        // Leaving from the settings popup and confirming must close that popup as well as the
        // lobby, leaving the main menu's buttons reachable.
        Commands.Execute("press BtnLeaveGame");
        Commands.Execute("press BtnChoice1");
        Assert.DoesNotContain("[Popup] Settings", World.Shown());
        Assert.Contains("button BtnMultiplayer", World.Shown());

        Commands.Execute("press BtnTraining");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(7f);
        // With the car lost during training, the leave button on the resulting popup must reach
        // the main menu, with its settings button present.
        Commands.Execute("lose Octane01");
        Commands.Execute("press BtnLeave");
        Assert.Contains("[Foreground] MainMenu", World.Shown());
        Assert.Contains("button BtnSettings", World.Shown());
    }

    [Fact]
    public void LosingTheCarDuringAMatchAsksToReconnectAndItsReturnRestoresTheMatch()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(7f);
        // Gives the second car a strong signal, so the reconnect has another car it could pick.
        BluetoothBridge.Cars[1].Rssi = -30;

        Commands.Execute("lose Octane01");
        PlayerHost.Run(1f);
        Assert.Contains("[Popup] Popup_RetryConnection", World.Shown());
        // Twelve seconds lets the retry run: the popup closes, gameplay stays in front, and the
        // first car is connected again while the stronger second car is not.
        PlayerHost.Run(12f);
        Assert.DoesNotContain("[Popup] Popup_RetryConnection", World.Shown());
        Assert.Contains("[Foreground] Gameplay", World.Shown());
        Assert.True(Car.Connected);
        Assert.False(BluetoothBridge.Cars[1].Connected);
    }

    [Fact]
    public void ScoreEditsReachTheCarOneIntervalApart()
    {
        World.ConnectAtMainMenu();
        // Creates the lobby directly through GameManager, skipping the menus; the short run lets
        // its packets go out before Received is cleared, so only the score packets below are
        // counted.
        GameManager.Instance.BroadcastCreateLobby(EGameMode.Multiplayer);
        PlayerHost.Run(0.1f);
        Car.Received.Clear();

        // Three edits are queued together with a 0.4-second interval: at 0.2 s only the first has
        // reached the car, at 0.6 s the second, and by 1.0 s all three, whose second bytes read 4,
        // 4, 8 in call order.
        GameManager.Instance.BroadcastGoalIncrementScore(EGoal.GoalA, 0.4f);
        GameManager.Instance.BroadcastGoalIncrementScore(EGoal.GoalA, 0.4f);
        GameManager.Instance.BroadcastGoalDecrementScore(EGoal.GoalB, 0.4f);
        PlayerHost.Run(0.2f);
        Assert.Equal(1, Car.GoalsA);
        PlayerHost.Run(0.4f);
        Assert.Equal(2, Car.GoalsA);
        PlayerHost.Run(0.4f);
        Assert.Equal(new byte[] { 4, 4, 8 }, Car.Received.Where(p => p[0] == 'D').Select(p => p[1]));
    }
}
