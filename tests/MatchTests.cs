/*
 * Plays training matches through the Player's text commands, from the main menu's training screen
 * to gameplay and the result screen. Each test connects a simulated car at the main menu and
 * advances time with PlayerHost.Run. It then checks the shown screen lines, the packets the car
 * received, the save and the analytics file. Covered are a one-minute challenge with its per-limit
 * statistics, open play left through settings, and the joystick, speed and boost controls.
 */
using System;
using System.Linq;
using GarraRel.Save;
using JalmeVia.Bluetooth.Controllers;
using Outside.Java;
using Player;
using Xunit;

/// <summary>
/// Training matches played at the Player from the main menu: the training screen, the match
/// screen and its controls, the result.
/// </summary>
public class MatchTests : IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    /// <summary>
    /// A one-minute challenge started, its countdown over.
    /// </summary>
    static void StartOneMinuteChallenge()
    {
        // Pressing Next on the time option selects the one-minute limit, which the training screen
        // later shows as "1 min".
        Commands.Execute("press CurrentModeOption/BtnNext");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(7f);
    }

    [Fact]
    public void ATimedChallengeRunsToItsResultAndItsScoresKeepPerTimeLimit()
    {
        World.ConnectAtMainMenu();
        SimulatedCar lCar = BluetoothBridge.Cars[0];
        Commands.Execute("press BtnTraining");
        Commands.Execute("press BtnHelp");
        Assert.Contains("DescTxt: Score as many goals as you can before the time runs out.", World.Shown());
        Commands.Execute("press BtnClose");
        StartOneMinuteChallenge();
        Assert.Contains("[Foreground] Gameplay", World.Shown());
        // No music plays while the match runs.
        Assert.False(ToolkitAudio.SoundManager.Instance.IsPlaying(GarraRel.EAudioType.Music));
        Commands.Execute("press BtnSettings");
        PlayerHost.Run(5f);
        Assert.Contains("TxtTime: 0:59", World.Shown());
        Commands.Execute("press BtnClose");

        Commands.Execute("goal B");
        Assert.Contains("[Popup] Popup_VideoCinematic", World.Shown());
        Assert.Contains("TxtBlueScore: 1", World.Shown());
        PlayerHost.Run(4f);
        Commands.Execute("press BtnChoice1");
        // The game action packets the car received carry 0, 3 and 6 in their second byte; 3 is the
        // Pause action's byte in DeviceTests' packet layout.
        Assert.Equal(new byte[] { 0, 3, 6 }, lCar.Received.Where(p => p[0] == 'D').Select(p => p[1]));
        // Seventy seconds is more than the minute left, so the match ends on the result screen
        // with the one goal as both current and high score. Back leaves the result screen shown.
        PlayerHost.Run(70f);
        Assert.Contains("[Foreground] TrainingResult", World.Shown());
        Assert.Contains("TxtCurrentScore: 1", World.Shown());
        Assert.Contains("TxtHighScore: 1", World.Shown());
        Commands.Execute("back");
        Assert.Contains("[Foreground] TrainingResult", World.Shown());

        // A retry keeps the 1 min limit and shows the average of the one game played so far.
        Commands.Execute("press BtnRetry");
        Assert.Contains("CurrentModeOption/TxtOption: 1 min", World.Shown());
        Assert.Contains("TxtStatAverage: 1", World.Shown());
        Commands.Execute("press BtnStart");
        PlayerHost.Run(75f);
        Assert.Contains("TxtCurrentScore: 0", World.Shown());
        Assert.Contains("TxtHighScore: 1", World.Shown());
        Commands.Execute("press BtnQuit");
        Assert.Contains("[Foreground] MainMenu", World.Shown());
        Commands.Execute("press BtnTraining");
        Assert.Contains("CurrentModeOption/TxtOption: 1 min", World.Shown());
        // The two one-minute games scored 1 and 0, so the average is (1 + 0) / 2 = 0.5. Switching
        // the limit shows 0, so the average is not shared across limits.
        Assert.Contains("TxtStatAverage: 0.5", World.Shown());
        Commands.Execute("press CurrentModeOption/BtnNext");
        Assert.Contains("TxtStatAverage: 0", World.Shown());
    }

    [Fact]
    public void OpenPlayHasNoClockAndRunsUntilLeftFromSettingsThenCountsAsCanceled()
    {
        string lData = World.ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        // Next on the game mode option picks open play. After 120 seconds the match is still
        // running and no TxtTime line is shown.
        Commands.Execute("press GameModeOption/BtnNext");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(120f);
        Assert.Contains("[Foreground] Gameplay", World.Shown());
        Assert.DoesNotContain(World.Shown(), l => l.StartsWith("TxtTime"));

        // Back does not leave the match; it is left only through settings and a confirming choice.
        Commands.Execute("back");
        Assert.Contains("[Foreground] Gameplay", World.Shown());
        Commands.Execute("press BtnSettings");
        Commands.Execute("press BtnLeaveGame");
        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(4f);
        Assert.Contains("[Foreground] MainMenu", World.Shown());
        // The saved total play time covers the 120 seconds plus the few around them, and the last
        // analytics line marks the game as canceled.
        Assert.InRange(SaveManager.Instance.GetUserSave().Statistics.TotalTimePlayed, 120, 130);
        Assert.Contains("\"game_was_canceled\":true", System.IO.File.ReadAllLines(System.IO.Path.Combine(lData, "analytics.jsonl")).Last());
    }

    [Fact]
    public void TheJoystickDrivesTheCarAtTheChosenSpeedAndTheBoostCoolsDown()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        StartOneMinuteChallenge();

        // At the default speed a joystick of 0.5, 1 gives left 78 and right 42. The speed button
        // saves Fast, under which straight forward gives 80 on both sides.
        Assert.EndsWith("(the car drives: left 78, right 42)", Commands.Execute("joystick 0.5 1"));
        Commands.Execute("press BtnSpeed");
        Assert.Equal(EControlSpeed.Fast, SaveManager.Instance.GetUserSave().ControlSpeed);
        Assert.EndsWith("(the car drives: left 80, right 80)", Commands.Execute("joystick 0 1"));
        // Boost raises full forward to 100 and disables its button. After 3 seconds the drive is
        // back to 80, and the button is enabled again 10 seconds later.
        Commands.Execute("press BtnBoost");
        Assert.EndsWith("(the car drives: left 100, right 100)", Commands.Execute("joystick 0 1"));
        Assert.Contains("button BtnBoost \"Boost\" (disabled)", World.Shown());
        PlayerHost.Run(3f);
        Assert.EndsWith("(the car drives: left 80, right 80)", Commands.Execute("joystick 0 1"));
        PlayerHost.Run(10f);
        Assert.Contains("button BtnBoost \"Boost\"", World.Shown());
        // A forward push of 0.05 gives no drive at all.
        Assert.EndsWith("(the car drives: left 0, right 0)", Commands.Execute("joystick 0 0.05"));
    }
}
