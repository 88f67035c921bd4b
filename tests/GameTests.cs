/*
 * Boots the Player as a user would and checks the start-up sequence. This covers the managers
 * loading with progress, the Start, Main and Setup states logged under the [Game] prefix, saved
 * settings applied on a later boot, and the pause lock. Every Debug log message is collected in
 * mLog from construction until Dispose, so tests can check the state order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using GarraRel.Save;
using I2.Loc;
using JalmeVia;
using Player;
using ToolkitEvent;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>
/// The game started as the Player starts it.
/// </summary>
public class GameTests : IDisposable
{
    readonly List<string> mLog = new List<string>();

    public GameTests()
    {
        // Debug.LogReceived is static, so the handler is removed in Dispose; otherwise it would
        // keep collecting into this instance after the test.
        Debug.LogReceived += OnLog;
    }

    public void Dispose()
    {
        Debug.LogReceived -= OnLog;
        World.Clear();
    }

    void OnLog(LogType aType, string aMessage)
    {
        mLog.Add(aMessage);
    }

    [Fact]
    public void AFirstRunLoadsTheManagersAndTheSaveThenEntersSetup()
    {
        World.Clear();
        // A new empty temporary folder makes this a first run with no save.
        PlayerHost.Boot(System.IO.Directory.CreateTempSubdirectory().FullName);
        var lProgress = new List<float>();
        EventManager.Instance.AddListener<float>(EGlobalEvent.OnLoadingProgress, lProgress.Add);
        PlayerHost.Run(1.5f);
        // After 1.5 seconds the progress has been reported more than twice and has risen, while
        // the Main state is not yet entered.
        Assert.True(lProgress.Count > 2 && lProgress.Last() > lProgress.First());
        Assert.DoesNotContain("[Game] Entering Main", mLog);

        PlayerHost.Run(1.5f);

        Assert.Equal(new[] { "[Game] Entering Start", "[Game] Entering Main", "[Game] Entering Setup" }, mLog.Where(l => l.StartsWith("[Game]")));
        Assert.True(Managers.IsLoaded());
        Transform lManagers = UnityEngine.Object.FindObjectOfType<Managers>().transform;
        List<string> lLoaded = Enumerable.Range(0, lManagers.childCount).Select(i => lManagers.GetChild(i).name).ToList();
        // Managers are expected as children in the order SaveManager, then ScreenManager, then
        // DeviceManager.
        Assert.True(lLoaded.IndexOf("SaveManager") < lLoaded.IndexOf("ScreenManager") && lLoaded.IndexOf("ScreenManager") < lLoaded.IndexOf("DeviceManager"));
        Assert.False(Game.Instance.IsSetupCompleted);
        Assert.StartsWith("[Popup] Popup_AssemblyInstructions", Commands.Screens());
    }

    [Fact]
    public void ACompletedSetupLeadsToTheMainScreensWithTheSavedSettings()
    {
        string lData = World.SetupDone();
        UserSave lSave = SaveManager.Instance.GetUserSave();
        lSave.VolumeMusic = 0.5f;
        lSave.LanguageCode = "fr";
        SaveManager.Instance.Save();

        World.Boot(lData);

        // Only log lines from the last Start onward are searched, so lines logged before this boot
        // do not count.
        Assert.DoesNotContain("[Game] Entering Setup", mLog.Skip(mLog.LastIndexOf("[Game] Entering Start")));
        Assert.True(Game.Instance.IsSetupCompleted);
        Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
        // The mixer is read from SoundManager's private m_Mixer field, and the saved music volume
        // of 0.5 must leave MusicVolume below SfxVolume.
        var lMixer = (AudioMixer)typeof(ToolkitAudio.SoundManager).GetField("m_Mixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ToolkitAudio.SoundManager.Instance);
        Assert.True(lMixer.GetFloat("MusicVolume", out float lMusic));
        Assert.True(lMixer.GetFloat("SfxVolume", out float lSfx));
        Assert.True(lMusic < lSfx);
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.DefaultBackground));
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.TopBar));
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.MainMenu));
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.Popup_CarConnectSelection));
    }

    [Fact]
    public void ALockedPauseIsLiftedOnlyOnceUnlocked()
    {
        World.Boot();
        var lPauses = new List<(bool, bool)>();
        EventManager.Instance.AddListener<bool, bool>(EGlobalEvent.OnGamePaused, (p, l) => lPauses.Add((p, l)));

        Game.Instance.SetPause(true, false);
        Game.Instance.IsPauseLocked = true;
        // With the lock set, the request to unpause is ignored and raises no OnGamePaused event.
        // After unlocking, the same call unpauses, so only two events are recorded.
        Game.Instance.SetPause(false, true);
        Assert.True(Game.Instance.IsPaused);

        Game.Instance.IsPauseLocked = false;
        Game.Instance.SetPause(false, true);

        Assert.False(Game.Instance.IsPaused);
        Assert.Equal(new[] { (true, false), (false, true) }, lPauses);
    }
}
