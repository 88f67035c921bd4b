/*
 * Drives the Player's debug tools through the text command layer: the cheat buttons reached from
 * the top bar, the device monitor's packet buttons, and the log file they write. Each test starts
 * from a car connected at the main menu. It reads results back from the shown screens, the
 * simulated cars, the save and the GUI drawing record.
 */
using System;
using System.IO;
using System.Linq;
using GarraRel.Save;
using JalmeVia.Debugging;
using Outside.Java;
using Player;
using UnityEngine;
using Xunit;

/// <summary>
/// The cheats, the device monitor and its log file, at the Player.
/// </summary>
public class DebugToolsTests : IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    /// <summary>
    /// Each cheat press first toggles the minimized panel, then presses the button named by the
    /// label with its spaces dropped, so "Score in Goal B" becomes "ScoreinGoalB".
    /// </summary>
    static void Cheat(string aLabel)
    {
        Commands.Execute("press BtnToggleMinimize");
        Commands.Execute("press " + aLabel.Replace(" ", ""));
    }

    [Fact]
    public void TheCheatsOpenFromTheTopBarAndEachDoesWhatItsLabelSays()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        Commands.Execute("press CurrentModeOption/BtnNext");
        Commands.Execute("press BtnStart");
        // Seven seconds let the match get under way before the cheats panel is opened.
        PlayerHost.Run(7f);
        Commands.Execute("press BtnCheats");
        Cheat("Score in Goal B");
        Assert.Contains("[Popup] Popup_VideoCinematic", World.Shown());
        // Eight seconds let the goal video play out before the blue score and the car's goal count
        // for B are read.
        PlayerHost.Run(8f);
        Assert.Contains("TxtBlueScore: 1", World.Shown());
        Assert.Equal(1, BluetoothBridge.Cars[0].GoalsB);
        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(4f);
        Cheat("Trigger Goal A Video");
        Assert.Contains("[Popup] Popup_VideoCinematic", World.Shown());
        Cheat("Skip Goal Connection Check");
        Cheat("Allow solo multiplayer game");
        Assert.True(Cheats.SkipGoalConnectionCheck && Cheats.AllowSoloMultiplayerGame);

        Cheat("Orange Car Connected");
        Assert.True(Cheats.ConnectedByCheat);
        // The save is expected to hold 18 played matches before the reset, so the drop to zero
        // shows that both the save and the PlayerStat counter were cleared.
        Assert.Equal(18, SaveManager.Instance.GetUserSave().Statistics.TotalMatchesPlayed);
        Cheat("Reset Save Game");
        Assert.Equal(0, SaveManager.Instance.GetUserSave().Statistics.TotalMatchesPlayed);
        Assert.Equal(0f, JalmeVia.GameManagement.Statistics.PlayerStat.Get<JalmeVia.GameManagement.Statistics.TotalMatchesPlayedStat>().GetValue());
        Cheat("Car Unit Testing");
        Assert.Contains("[Foreground] CarUnitTesting", World.Shown());
        Assert.Contains("== Device Monitor ==", GUI.Drawn);
    }

    [Fact]
    public void TheDeviceMonitorSendsEachButtonsPacketAndListsTheCarsAnswers()
    {
        World.ConnectAtMainMenu();
        SimulatedCar lCar = BluetoothBridge.Cars[0];
        Commands.Execute("press BtnDeviceMonitor");
        Commands.Execute("press MASTER");
        Commands.Execute("press Pause");
        Commands.Execute("press Enable 2.4Ghz Communications");

        // The last three packets the car got start with 'X', 'D' and 'E'. DeviceTests lays out the
        // same leading bytes for the master/slave select, game action and radio enable commands.
        Assert.Equal(new[] { 'X', 'D', 'E' }, lCar.Received.Skip(lCar.Received.Count - 3).Select(p => (char)p[0]));
        Assert.Contains("LobbyEvent: 75, 00, 01, 01", Commands.Screens());
        Assert.Contains("MasterSlaveAcceptReject: 88, 48, 00, 00, 77, 00, 78, 00", Commands.Screens());
        // The X button must end inside the monitor's only window.
        Assert.True(GUI.ButtonRects["X"].xMax < GUI.Windows.Values.Single().width);
    }

    [Fact]
    public void TheLogFileHoldsTheLinesTheScreensWrote()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(4f);

        // The log is read from Application.persistentDataPath and must carry both the action lines
        // and the send lines written during the training start.
        string lLog = File.ReadAllText(Path.Combine(Application.persistentDataPath, "DeviceMonitor.log"));
        Assert.Contains("Info [Action] Starting Training Game", lLog);
        Assert.Contains("Info [Send] (GameCommand) - 68, 0", lLog);
    }
}
