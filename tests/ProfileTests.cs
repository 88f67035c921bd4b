/*
 * Checks the avatar, the garage and the profile statistics through the Player and, where the car
 * takes part, through the packets the first simulated car received. Avatar and celebration choices
 * are read back from the user save. The garage test also reopens the screen to see which tab and
 * move it remembers. One test builds a SelectionListController on bare UI objects to check
 * reloading, and the statistics test writes totals straight into the save and reads the profile's
 * derived figures.
 */
using System;
using System.Linq;
using GarraRel.Save;
using JalmeVia;
using JalmeVia.GameManagement.Statistics;
using Outside.Java;
using JalmeVia.Screens.Components;
using JalmeVia.Screens.Utility;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The avatar, the garage and the profile's statistics, at the Player.
/// </summary>
public class ProfileTests : IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    [Fact]
    public void TheFirstRunsAvatarChoiceIsSavedAndShownOnTheCarOnceConnected()
    {
        World.Boot();
        // On a fresh run, closing the first popup leads to the avatar choice.
        Commands.Execute("press BtnClose");
        Assert.Contains("[Popup] AvatarSelection", World.Shown());
        Commands.Execute("toggle GreenComet");
        Commands.Execute("press BtnConfirm");
        PlayerHost.Run(3f);
        Commands.Execute("press Car1");
        PlayerHost.Run(5f);

        int lAvatar = SaveManager.Instance.GetUserSave().AvatarId;
        Assert.Equal("Green Comet", JalmeVia.ProfileManagement.ProfileManager.Instance.GetAvatarIconConfig(lAvatar).m_Name);
        // Once Car1 connects, the car must have received a 'C' packet carrying the saved avatar id
        // in byte 1.
        Assert.Contains(BluetoothBridge.Cars[0].Received, p => p[0] == 'C' && p[1] == lAvatar);
    }

    [Fact]
    public void TheGarageChangesTheAvatarAndTheMoveWhichTheCarPlaysAndReopensOnTheLastTab()
    {
        World.ConnectAtMainMenu();
        SimulatedCar lCar = BluetoothBridge.Cars[0];
        Commands.Execute("press BtnGarage");
        Commands.Execute("toggle RedRocket");
        // Toggling an avatar sends the 'C' packet at once, with no time run, and its id must match
        // the one saved.
        Assert.Equal(lCar.Received.Last(p => p[0] == 'C')[1], SaveManager.Instance.GetUserSave().AvatarId);
        Commands.Execute("toggle TabCelebrationMoves");
        Commands.Execute("toggle Hop");
        PlayerHost.Run(1f);

        Assert.Equal(2, SaveManager.Instance.GetUserSave().CelebrationMoveId);
        // Only the last twelve bytes of the 4-byte packets are compared, byte for byte.
        Assert.Equal(new byte[] { (byte)'M', 100, (byte)'N', 100, (byte)'P', 100, (byte)'Q', 100, (byte)'M', 0, (byte)'N', 0 },
            lCar.Received.Where(p => p.Length == 4).SelectMany(p => p).TakeLast(12));
        Commands.Execute("back");
        Commands.Execute("press BtnGarage");
        // Reopening the garage must restore the last tab and the chosen move.
        Assert.Contains("toggle TabCelebrationMoves \"CelebrationMoves\" on", World.Shown());
        Assert.Contains("toggle Toggle \"Hop\" on", World.Shown());
    }

    [Fact]
    public void ASelectionListLoadedAgainHoldsOnlyItsNewItems()
    {
        // A content object under a viewport that has a ScrollRect gives the controller its layout
        // without any screen.
        var lContent = new GameObject("ViewportContent", typeof(RectTransform), typeof(ToggleGroup), typeof(VerticalLayoutGroup));
        lContent.transform.SetParent(new GameObject("Viewport", typeof(RectTransform)).transform);
        lContent.transform.parent.gameObject.AddComponent<ScrollRect>().viewport = (RectTransform)lContent.transform.parent;
        var lList = new SelectionListController(Prefabs.Create<SelectionItem>("Item"), (RectTransform)lContent.transform);

        lList.LoadSelectionItemGrid(new[] { 1, 2 }, (aItem, aId) => aItem.Id = aId, 2);
        // The second load must replace the first load's two items, not add to them.
        lList.LoadSelectionItemGrid(new[] { 3 }, (aItem, aId) => aItem.Id = aId, 5);
        // One step lets removed items leave the hierarchy before the children are counted.
        Engine.Step(0.02f);

        // One child remains, the new item, and SelectedId reads -1.
        Assert.Equal((1, -1), (lContent.transform.childCount, lList.SelectedId));
    }

    [Fact]
    public void TheProfileShowsEachStatisticFromTheSavedTotals()
    {
        World.ConnectAtMainMenu();
        var lStatistics = SaveManager.Instance.GetUserSave().Statistics;
        lStatistics.TotalMatchesPlayed = 4;
        lStatistics.TotalMatchesWon = 3;
        lStatistics.TotalGoalsScored = 7;
        lStatistics.TotalOrangeTeamUseCount = 3;
        lStatistics.TotalBlueTeamUseCount = 1;
        lStatistics.TotalCarDominusUseCount = 2;
        lStatistics.TotalCarOctaneUseCount = 2;

        Commands.Execute("press BtnProfile");

        Assert.Contains("Wins: 3", World.Shown());
        // Seven goals over four matches is 1.75, shown rounded as 1.8.
        Assert.Contains("Average goals per match: 1.8", World.Shown());
        Assert.Contains("Most played team: Orange", World.Shown());
        // Dominus and Octane are tied at 2 uses each, and Octane is the one shown.
        Assert.Contains("Most used car: Octane", World.Shown());
        // Three wins out of four matches gives 0.75.
        Assert.Equal(0.75f, PlayerStat.Get<WinningPercentStat>().GetValue());
    }
}
