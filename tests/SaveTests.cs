/*
 * Checks the user save's round trip to disk and its fallback to defaults. Tests boot a world,
 * change the UserSave held by SaveManager and save it. They then boot again over the same data
 * folder, load, and compare fields. Other tests check the file's leading format version, what
 * loading an unreadable file yields, and that Reset raises its event.
 */
using System.IO;
using System.Linq;
using GarraRel.Save;
using JalmeVia;
using JalmeVia.Bluetooth.Controllers;
using ToolkitEvent;
using Xunit;

public class SaveTests : System.IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    [Fact]
    public void ASavedGameIsReadBackOnTheNextRun()
    {
        string lData = World.Boot();
        UserSave lSave = SaveManager.Instance.GetUserSave();
        lSave.SetupCompleted = true;
        lSave.LanguageCode = "fr";
        lSave.VolumeMusic = 0.25f;
        lSave.ControlSpeed = EControlSpeed.Fast;
        lSave.Statistics.TotalMatchesWon = 3;
        lSave.Statistics.AddTrainingResult(JalmeVia.GameManagement.SOChallengeConfiguration.EChallenge.Challenge1, 60, 4);
        lSave.MatchHistory.AddMatchResult(new JalmeVia.GameManagement.MatchResult { PlayerScore = 1, PlayerTeam = JalmeVia.ETeam.Orange });
        lSave.MatchHistory.AddMatchResult(new JalmeVia.GameManagement.MatchResult { PlayerScore = 5, IsWinner = true, WinnerTeam = JalmeVia.ETeam.Blue, BlueScore = 5, OrangeScore = 2 });
        lSave.ControlsLayout = JalmeVia.Screens.GameplayScreen.EControlsLayout.Buttons;
        SaveManager.Instance.Save();

        // Booting over the returned data folder makes the load read the file just written.
        World.Boot(lData);
        SaveManager.Instance.Load();
        UserSave lLoaded = SaveManager.Instance.SaveGame;

        Assert.True(lLoaded.SetupCompleted);
        // VolumeSound was never set, so it must come back as its default of 1.
        Assert.Equal(("fr", 0.25f, 1f), (lLoaded.LanguageCode, lLoaded.VolumeMusic, lLoaded.VolumeSound));
        Assert.Equal(EControlSpeed.Fast, lLoaded.ControlSpeed);
        Assert.Equal(3, lLoaded.Statistics.TotalMatchesWon);
        Assert.Equal(4, lLoaded.Statistics.GetBestTrainingScore(JalmeVia.GameManagement.SOChallengeConfiguration.EChallenge.Challenge1, 60));
        // Twenty is more than the two stored, so both come back, oldest first.
        Assert.Equal(new[] { (1, false), (5, true) }, lLoaded.MatchHistory.GetMatchResults(20).Select(r => (r.PlayerScore, r.IsWinner)));
        Assert.Equal(JalmeVia.ETeam.Orange, lLoaded.MatchHistory.GetMatchResults(20)[0].PlayerTeam);
        // Asking for one result returns only the latest one, the blue 5 - 2 win.
        Assert.Single(lLoaded.MatchHistory.GetMatchResults(1));
        Assert.Equal((JalmeVia.ETeam.Blue, 5, 2), (lLoaded.MatchHistory.GetMatchResults(1)[0].WinnerTeam, lLoaded.MatchHistory.GetMatchResults(1)[0].BlueScore, lLoaded.MatchHistory.GetMatchResults(1)[0].OrangeScore));
        Assert.Equal(JalmeVia.Screens.GameplayScreen.EControlsLayout.Buttons, lLoaded.ControlsLayout);
    }

    [Fact]
    public void TheFileStartsWithItsFormatVersion()
    {
        World.Boot();
        SaveManager.Instance.Save();

        using (var lReader = new BinaryReader(File.OpenRead(SaveManager.FilePath)))
            Assert.Equal(new UserSave().CurVersion, lReader.ReadInt32());
    }

    [Fact]
    public void WithoutAReadableFileTheDefaultsHold()
    {
        string lData = World.Boot();
        // Two bytes are too short to hold the leading Int32 version, so the file cannot be read.
        File.WriteAllBytes(SaveManager.FilePath, new byte[] { 1, 0 });
        int lLoads = 0;
        EventManager.Instance.AddListener(EGlobalEvent.OnSaveGameLoad, () => lLoads++);

        SaveManager.Instance.Load();

        UserSave lSave = SaveManager.Instance.SaveGame;
        // Loading still raises OnSaveGameLoad exactly once, over a save holding the defaults.
        Assert.Equal(1, lLoads);
        Assert.False(lSave.SetupCompleted);
        Assert.Null(lSave.LanguageCode);
        Assert.Equal((1f, 1f), (lSave.VolumeSound, lSave.VolumeMusic));
        // After the failed load, SaveGame and GetUserSave must return the same object.
        Assert.Same(lSave, SaveManager.Instance.GetUserSave());
    }

    [Fact]
    public void ResetRestoresTheDefaultsAndSaysSo()
    {
        World.Boot();
        SaveManager.Instance.GetUserSave().SetupCompleted = true;
        bool lReset = false;
        EventManager.Instance.AddListener(EGlobalEvent.OnSaveGameReset, () => lReset = true);

        SaveManager.Instance.Reset();

        Assert.True(lReset);
        Assert.False(SaveManager.Instance.GetUserSave().SetupCompleted);
    }
}
