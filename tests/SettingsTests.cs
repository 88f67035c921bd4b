/*
 * Drives the booted Player through text commands to check the settings popup, the sound system and
 * the analytics file. Most tests begin with World.ConnectAtMainMenu, which boots a data folder
 * whose setup is done and connects the first car. They then press buttons through Commands.Execute
 * and read the result from World.Shown, the user save, the "sounds" command or analytics.jsonl.
 * Dispose calls World.Clear after each test so managers and static flags do not leak into the next
 * one. The sub-layer test builds a SoundDiffuser by hand instead of booting.
 */
using System;
using System.IO;
using System.Linq;
using GarraRel;
using GarraRel.Save;
using JalmeVia.Screens;
using Player;
using ToolkitAudio;
using UnityEngine;
using Xunit;

/// <summary>
/// The settings popup, the sound and the analytics, at the Player.
/// </summary>
public class SettingsTests : IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    /// <summary>
    /// Returns the newest event. File.ReadAllLines throws if analytics.jsonl was never written, and
    /// Last throws on an empty file.
    /// </summary>
    static string LastAnalyticsLine()
    {
        return File.ReadAllLines(Path.Combine(Application.persistentDataPath, "analytics.jsonl")).Last();
    }

    [Fact]
    public void TheSlidersSetTheMixerAndTheTogglesTheControlsBothSavedWithoutTheUntrackedEvent()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnSettings");
        // The asserts below expect 0.07 to be saved as a music volume of 0, with the music bus at
        // -80 dB, while sound stays at 1 and 0 dB.
        Commands.Execute("set SliderMusic 0.07");
        Commands.Execute("toggle ToggleControlButtons");
        Commands.Execute("press BtnClose");

        Assert.Equal(0f, SaveManager.Instance.GetUserSave().VolumeMusic);
        Assert.Equal(1f, SaveManager.Instance.GetUserSave().VolumeSound);
        Assert.Equal(GameplayScreen.EControlsLayout.Buttons, SaveManager.Instance.GetUserSave().ControlsLayout);
        // Rewrites "-0 dB" to "0 dB" so a negative zero in the output still matches.
        Assert.Contains("SfxVolume 0 dB, MusicVolume -80 dB", Commands.Execute("sounds").Replace("-0 dB", "0 dB"));
        string lAnalytics = Path.Combine(Application.persistentDataPath, "analytics.jsonl");
        // Passes when the file is absent or holds no controls_selected event.
        Assert.False(File.Exists(lAnalytics) && File.ReadAllText(lAnalytics).Contains("controls_selected"));
    }

    [Fact]
    public void TheVersionsShowAndEachHelpTextOpens()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnSettings");
        Assert.Contains("AppVersion: 1.0.0", World.Shown());
        Assert.Contains("FirmwareVersion: 1.0.0", World.Shown());
        // Each tuple pairs a help button with the title its page must show.
        foreach (var lHelp in new[] { ("BtnEula", "End user licence agreement"), ("BtnFAQ", "Frequently asked questions"), ("BtnPrivacy", "Privacy policy") })
        {
            Commands.Execute("press " + lHelp.Item1);
            Assert.Contains("TxtTitle: " + lHelp.Item2, World.Shown());
            // Returns to the settings popup so the next help button can be pressed.
            Commands.Execute("back");
        }

        Commands.Execute("press BtnClose");
        // Once Octane01 is lost, reopening settings must show the firmware as not connected.
        Commands.Execute("lose Octane01");
        Commands.Execute("press BtnSettings");
        Assert.Contains("FirmwareVersion: Not connected", World.Shown());
    }

    [Fact]
    public void LeavingTheGameInAMatchAsksThenReturnsToTheMainMenu()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnTraining");
        Commands.Execute("press BtnStart");
        // Seven seconds into the training match before the settings are opened.
        PlayerHost.Run(7f);
        Commands.Execute("press BtnSettings");
        Commands.Execute("press BtnLeaveGame");
        Assert.Contains("TxtTitle: Leave the game", World.Shown());
        // The first choice of the leave prompt confirms leaving.
        Commands.Execute("press BtnChoice1");

        // Single fails unless exactly one bracketed layer line is neither Hud nor Background, and
        // that line must be the foreground MainMenu.
        Assert.Equal("[Foreground] MainMenu", World.Shown().Single(l => l.StartsWith("[")  && !l.Contains("Hud") && !l.Contains("Background")));
    }

    [Fact]
    public void TheMenuMusicPlaysTrackAfterTrackAndADestroyedSourceEndsItsTrack()
    {
        World.ConnectAtMainMenu();
        // The first line of the "sounds" output names the playing track.
        string lFirst = Commands.Execute("sounds").Split('\n')[0];
        Assert.Equal("playing: Hollywood Principle - Firework", lFirst);
        // After 120 seconds a different track is expected.
        PlayerHost.Run(120f);
        string lSecond = Commands.Execute("sounds").Split('\n')[0];
        Assert.NotEqual(lFirst, lSecond);

        // Destroying the playing source is expected to end its track. Within 0.2 seconds the next
        // track must be playing.
        UnityEngine.Object.Destroy(SoundManager.Instance.GetComponentsInChildren<AudioSource>().First(a => a.isPlaying));
        PlayerHost.Run(0.2f);
        Assert.True(SoundManager.Instance.IsPlaying(EAudioType.Music));
        string lThird = Commands.Execute("sounds").Split('\n')[0];
        Assert.NotEqual(lSecond, lThird);

        // A one-second pause followed by a resume must keep the same track.
        SoundManager.Instance.Pause(EAudioType.Music);
        PlayerHost.Run(1f);
        SoundManager.Instance.Resume(EAudioType.Music);
        Assert.Equal(lThird, Commands.Execute("sounds").Split('\n')[0]);

        // Switching the sequence off and on again, two seconds each, must leave music playing once
        // three seconds have passed.
        MainMenuMusicManager.Instance.ToggleSequence("MusicOff", 2f);
        MainMenuMusicManager.Instance.ToggleSequence("MusicOn", 2f);
        PlayerHost.Run(3f);
        Assert.True(SoundManager.Instance.IsPlaying(EAudioType.Music));
    }

    [Fact]
    public void AFreedSubLayerSourceGoesBackToItsPoolAndGroup()
    {
        var lDiffuser = new GameObject("Sfx").AddComponent<SoundDiffuser>();
        var lLayerGroup = new UnityEngine.Audio.AudioMixerGroup();
        // lLayerGroup is the only entry of the last argument, the group the test expects a freed
        // source to return to.
        lDiffuser.Init("Sfx", 1, false, null, new[] { lLayerGroup });
        // 1000 samples at 1000 Hz make a one-second clip, and this first sound carries its own
        // custom bus.
        var lSound = new SoundInfo { m_Clip = AudioClip.Create("horn", 1000, 1, 1000, false), m_CustomAudioBus = new UnityEngine.Audio.AudioMixerGroup() };

        lDiffuser.Play(lSound);
        lDiffuser.Play(lSound, true);
        // Two seconds outlast the one-second clip. The explicit Update then lets the diffuser
        // reclaim the finished sources.
        PlayerHost.Run(2f);
        lDiffuser.Update();

        // The new sound has no custom bus, so the source it gets must be routed to lLayerGroup. If
        // Play returns null, ?. yields null and Assert.Same fails.
        Assert.Same(lLayerGroup, lDiffuser.Play(new SoundInfo { m_Clip = lSound.m_Clip }, true)?.outputAudioMixerGroup);
    }

    [Fact]
    public void TheAssemblyInstructionsStepThroughAndTheirViewIsRecordedOnClose()
    {
        World.ConnectAtMainMenu();
        Commands.Execute("press BtnSettings");
        Commands.Execute("press BtnAssemblyInstructions");
        // Three presses move from step 1 to step 4.
        for (int i = 0; i < 3; ++i)
            Commands.Execute("press BtnNext");
        Assert.Contains("TxtCurrentStep: 4", World.Shown());
        PlayerHost.Run(2f);
        Commands.Execute("press BtnClose");

        // The anchored pattern accepts any time_spent of digits and dots and requires the skip
        // flag to be false.
        Assert.Matches("^\\{\"event_name\":\"assembly_video_view\",\"time_spent\":[0-9.]+,\"assembly_video_view_skip\":false,\"#table\":\"\"\\}$", LastAnalyticsLine());
    }
}
