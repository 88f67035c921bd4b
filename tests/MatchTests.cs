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

    static void ConnectAtMainMenu()
    {
        World.Boot(World.SetupDone());
        PlayerHost.Run(2f);
        Commands.Execute("press Car1");
        PlayerHost.Run(5f);
    }

    /// <summary>
    /// The screens' lines, trimmed.
    /// </summary>
    static string[] Shown()
    {
        return Commands.Screens().Replace("\r", "").Split('\n').Select(l => l.Trim()).ToArray();
    }

    /// <summary>
    /// A one-minute challenge started, its countdown over.
    /// </summary>
    static void StartOneMinuteChallenge()
    {
        Commands.Execute("press CurrentModeOption/BtnNext");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(7f);
    }

    [Fact]
    public void ATimedChallengeRunsToItsResultAndItsScoresKeepPerTimeLimit()
    {
        ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        StartOneMinuteChallenge();
        Assert.Contains("[Foreground] Gameplay", Shown());

        Commands.Execute("goal B");
        Assert.Contains("[Popup] Popup_VideoCinematic", Shown());
        Assert.Contains("TxtBlueScore: 1", Shown());
        PlayerHost.Run(4f);
        Commands.Execute("press BtnChoice1");
        PlayerHost.Run(70f);
        Assert.Contains("[Foreground] TrainingResult", Shown());
        Assert.Contains("TxtCurrentScore: 1", Shown());
        Assert.Contains("TxtHighScore: 1", Shown());

        Commands.Execute("press BtnRetry");
        Assert.Contains("CurrentModeOption/TxtOption: 1 min", Shown());
        Assert.Contains("TxtStatAverage: 1", Shown());
        Commands.Execute("press BtnStart");
        PlayerHost.Run(75f);
        Assert.Contains("TxtCurrentScore: 0", Shown());
        Assert.Contains("TxtHighScore: 1", Shown());
        Commands.Execute("press BtnRetry");
        Assert.Contains("TxtStatAverage: 0.5", Shown());
        Commands.Execute("press CurrentModeOption/BtnNext");
        Assert.Contains("TxtStatAverage: 0", Shown());

        Commands.Execute("back");
        Assert.Contains("[Foreground] MainMenu", Shown());
    }

    [Fact]
    public void OpenPlayHasNoClockAndRunsUntilLeft()
    {
        ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        Commands.Execute("press GameModeOption/BtnNext");
        Commands.Execute("press BtnStart");
        PlayerHost.Run(120f);
        Assert.Contains("[Foreground] Gameplay", Shown());
        Assert.DoesNotContain(Shown(), l => l.StartsWith("TxtTime"));

        Commands.Execute("back");
        Assert.Contains("[Foreground] Training", Shown());
    }

    [Fact]
    public void TheJoystickDrivesTheCarAtTheChosenSpeedAndTheBoostCoolsDown()
    {
        ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        StartOneMinuteChallenge();

        Assert.EndsWith("(the car drives: left 78, right 42)", Commands.Execute("joystick 0.5 1"));
        Commands.Execute("press BtnSpeed");
        Assert.Equal(EControlSpeed.Fast, SaveManager.Instance.GetUserSave().ControlSpeed);
        Assert.EndsWith("(the car drives: left 80, right 80)", Commands.Execute("joystick 0 1"));
        Commands.Execute("press BtnBoost");
        Assert.EndsWith("(the car drives: left 100, right 100)", Commands.Execute("joystick 0 1"));
        Assert.Contains("button BtnBoost \"Boost\" (disabled)", Shown());
        PlayerHost.Run(3f);
        Assert.EndsWith("(the car drives: left 80, right 80)", Commands.Execute("joystick 0 1"));
        PlayerHost.Run(10f);
        Assert.Contains("button BtnBoost \"Boost\"", Shown());
        Assert.EndsWith("(the car drives: left 0, right 0)", Commands.Execute("joystick 0 0.05"));
    }
}
