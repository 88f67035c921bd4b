/*
 * Checks screen management: the ScreenHistory stack on its own, back navigation, a screen that
 * refuses to hide, and generic popups with their buttons, text and open behaviour. Map swaps a
 * screen id's ScreenMap entry for a prefab of a test screen type, so ScreenManager shows that
 * type. Registered builds loose screens used only as input to a ScreenHistory. A screen shown
 * through ScreenManager appears only after PlayerHost.Run, so each show is followed by a short run
 * before the asserts.
 */
using System;
using System.Collections.Generic;
using JalmeVia.Screens;
using Player;
using ToolkitUI.ScreenManagement;
using UnityEngine;
using Xunit;

public class ScreenTests : IDisposable
{
    /// <summary>
    /// A screen with no behaviour of its own, used wherever a test needs something to show or
    /// register.
    /// </summary>
    class TestScreen : BaseAppScreen
    {
    }

    class StubbornScreen : BaseScreen
    {
        /// <summary>
        /// Refusing every hide request lets a test see what ScreenManager does with a screen that
        /// will not leave.
        /// </summary>
        protected override bool OnHideRequested()
        {
            return false;
        }
    }

    public void Dispose()
    {
        World.Clear();
    }

    static void Map(EScreen aScreenId, Type aType, EScreenLayers aLayer)
    {
        // Removing any existing entry first keeps one entry per id, so the lookup finds the test
        // type.
        ScreenManager.Instance.ScreenMap.m_Entries.RemoveAll(e => e.m_ScreenId == aScreenId);
        ScreenManager.Instance.ScreenMap.m_Entries.Add(new ScreenMap.Entry
        {
            m_ScreenId = aScreenId,
            m_Data = new ScreenData { m_Screen = (BaseScreen)Prefabs.Create(aType, aScreenId.ToString()), m_DefaultLayer = aLayer },
        });
    }

    /// <summary>
    /// Makes a screen object that carries the given history mode and the parameters "&lt;id&gt;
    /// parameters", without showing it.
    /// </summary>
    static IBaseScreen Registered(EScreen aScreenId, EScreenHistory aHistory)
    {
        var lScreen = new GameObject(aScreenId.ToString()).AddComponent<TestScreen>();
        lScreen.Init(aScreenId, aHistory, EScreenLayers.Foreground, aScreenId.ToString() + " parameters");
        return lScreen;
    }

    [Fact]
    public void HistoryKeepsWhatScreensRegister()
    {
        World.Clear();
        var lHistory = new ScreenHistory();
        IBaseScreen lMenu = Registered(EScreen.MainMenu, EScreenHistory.ClearAndRegister);

        lHistory.Register(Registered(EScreen.Training, EScreenHistory.Register), null);
        // MainMenu registers with ClearAndRegister, so the Training entry before it is dropped.
        lHistory.Register(lMenu, lMenu.Parameters);
        // TopBar's None mode leaves the history unchanged.
        lHistory.Register(Registered(EScreen.TopBar, EScreenHistory.None), null);
        lHistory.Register(Registered(EScreen.Multiplayer, EScreenHistory.Register), "m");
        lHistory.Register(Registered(EScreen.Lobby, EScreenHistory.Register), "l");
        // Back is read twice and gives the same Lobby entry, so it only peeks; the parameters
        // passed to Register, "l", are the ones kept.
        Assert.Equal((EScreen.Lobby, (object)"l"), (lHistory.Back().mScreenId, lHistory.Back().mScreenParameters));

        // PopUntil drops Lobby and Multiplayer and stops with MainMenu at the back, still holding
        // its own parameters.
        lHistory.PopUntil(EScreen.MainMenu);
        Assert.Equal((EScreen.MainMenu, (object)"MainMenu parameters"), (lHistory.Back().mScreenId, lHistory.Back().mScreenParameters));
        // Unregistering MainMenu empties the history, which shows that nothing remained below it.
        lHistory.Unregister();
        Assert.False(lHistory.HaveHistory());

        lHistory.Register(Registered(EScreen.Garage, EScreenHistory.Register), null);
        // The Clear mode empties the history without adding the Settings screen itself.
        lHistory.Register(Registered(EScreen.Settings, EScreenHistory.Clear), null);
        Assert.False(lHistory.HaveHistory());
        // Back on an empty history gives an entry with the default screen id.
        Assert.Equal(default(EScreen), lHistory.Back().mScreenId);
    }

    [Fact]
    public void BackLeavesAScreenForTheMainMenuAtTheRootOfTheHistory()
    {
        World.Boot(World.SetupDone());
        // Hiding the car connection popup leaves the Garage as the only screen shown over the
        // root.
        ScreenManager.Instance.Hide(EScreen.Popup_CarConnectSelection);
        Map(EScreen.Garage, typeof(TestScreen), EScreenLayers.Foreground);
        ScreenManager.Instance.ShowWithParameter(EScreen.Garage, "garage", EScreenHistory.Register);
        PlayerHost.Run(0.2f);
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.MainMenu));
        // The top bar on the Hud layer is listed first.
        Assert.Equal("[Hud] TopBar", Commands.Screens().Split('\n')[0]);

        // With only the garage in history, back opens the main menu in its place.
        Commands.Execute("back");
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.MainMenu));
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Garage));
        // A second back at the root keeps the main menu as the single foreground screen, with the
        // top bar still shown.
        Commands.Execute("back");

        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.MainMenu));
        Assert.Single(ScreenManager.Instance.GetAllScreenFromLayer(EScreenLayers.Foreground));
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.TopBar));
    }

    [Fact]
    public void AScreenThatRefusesToHideKeepsItsLayer()
    {
        World.Boot();
        Map(EScreen.Profile, typeof(StubbornScreen), EScreenLayers.Foreground);
        Map(EScreen.Garage, typeof(TestScreen), EScreenLayers.Foreground);
        ScreenManager.Instance.Show(EScreen.Profile);
        PlayerHost.Run(0.2f);

        // Hide reports false and the profile stays.
        Assert.False(ScreenManager.Instance.Hide(EScreen.Profile));
        // Showing another screen on the same layer also fails, since the profile cannot be taken
        // down.
        Assert.False(ScreenManager.Instance.Show(EScreen.Garage));
        PlayerHost.Run(0.2f);
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.Profile));
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Garage));
    }

    [Fact]
    public void APopupIsAnsweredByItsButtonInEnglish()
    {
        World.Boot();
        var lResults = new List<int>();
        PopupHelper.PromptGenericPopup<int>(EScreen.Popup_Generic_QuitMatch, new Dictionary<ECustomPopupButton, object>
        {
            { ECustomPopupButton.Cancel, 0 },
            { ECustomPopupButton.Leave, 1 },
        }, "UI/POPUP/QuitMatch/Title", "UI/POPUP/QuitMatch/Desc", lResults.Add);
        // The call itself does not create the popup; the run below brings it up.
        Assert.Null(ScreenManager.Instance.GetScreen<PopupGeneric>(EScreen.Popup_Generic_QuitMatch));
        PlayerHost.Run(0.2f);
        string lShown = Commands.Screens();

        Assert.Contains("TxtTitle: Leave the game", lShown);
        Assert.Contains("button BtnChoice1 \"Leave\"", lShown);
        // Both keys must be translated, so no "UI/" key text is left on screen.
        Assert.DoesNotContain("UI/", lShown);

        Commands.Execute("press BtnChoice1");
        // The first choice is Leave, so the handler receives the value 1 mapped to it, and the
        // popup closes.
        Assert.Equal(new[] { 1 }, lResults);
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Popup_Generic_QuitMatch));

        PopupHelper.PromptGenericPopup<int>(EScreen.Popup_Generic_PairNewCar, new Dictionary<ECustomPopupButton, object>
        {
            { ECustomPopupButton.Continue, 1 },
        }, "UI/POPUP/PairNewCar/Title", "UI/POPUP/PairNewCar/Desc", lResults.Add);
        PlayerHost.Run(0.2f);
        // With a single button mapped, no second choice button is built.
        Assert.DoesNotContain("BtnChoice2", Commands.Screens());
    }

    [Fact]
    public void ReplaceClosesTheOpenPopupWhileEnqueueWaitsForIt()
    {
        World.Boot();
        var lResults = new List<EPopupResult>();
        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_RoomFull, EPopupButtons.OkOnly, "UI/POPUP/RoomFull/Title", "UI/POPUP/RoomFull/Desc", lResults.Add);
        // Enqueue makes HostLeft wait while RoomFull is open.
        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_HostLeft, EPopupButtons.OkCancel, "UI/POPUP/QuitMatch/Title", "UI/POPUP/QuitMatch/Desc", lResults.Add, false, PopupHelper.PopupOpenBehaviour.Enqueue);
        PlayerHost.Run(0.2f);
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.Popup_Generic_RoomFull));
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Popup_Generic_HostLeft));

        // Dismissing RoomFull lets the queued HostLeft open.
        Commands.Execute("back");
        PlayerHost.Run(0.2f);
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.Popup_Generic_HostLeft));

        // With no behaviour argument, this popup closes HostLeft and takes its place.
        PopupHelper.PromptGenericPopup(EScreen.Popup_Generic_GameReset, EPopupButtons.OkOnly, "UI/POPUP/GameResume/Title", "UI/POPUP/GameResume/Desc");
        PlayerHost.Run(0.2f);
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Popup_Generic_HostLeft));
        Assert.True(ScreenManager.Instance.HaveScreen(EScreen.Popup_Generic_GameReset));
        // Across the two popups given the list, only one result, Cancel, is recorded.
        Assert.Equal(new[] { EPopupResult.Cancel }, lResults);
    }
}

public class InformationPopupTests : IDisposable
{
    public void Dispose()
    {
        World.Clear();
    }

    [Fact]
    public void AnInformationTextScrollsToItsAnchorsAndOpensItsLinks()
    {
        World.Boot();
        // Builds an information text in code: the first paragraph links to the faq anchor and to
        // an outside address, and the anchor sits two paragraphs down.
        var lText = ScriptableObject.CreateInstance<HtmlText>();
        lText.m_Title = "Help";
        lText.m_Paragraphs = new[]
        {
            new HtmlText.HtmlParagraph { content = "See <a href=#faq>the questions</a> or <a href=https://example.org/help>the site</a>." },
            new HtmlText.HtmlParagraph { content = "Some words." },
            new HtmlText.HtmlParagraph { content = "<a name=faq>Questions" },
        };
        ScreenManager.Instance.ShowWithParameter(EScreen.Popup_Information, lText);
        PlayerHost.Run(0.2f);
        Assert.Contains("TxtTitle: Help", Commands.Screens());
        var lFirst = ScreenManager.Instance.GetScreen<BaseScreen>(EScreen.Popup_Information).GetComponentsInChildren<UnityEngine.UI.Extensions.TextPic>()[0];
        var lScroller = ScreenManager.Instance.GetScreen<BaseScreen>(EScreen.Popup_Information).GetComponentInChildren<UnityEngine.UI.ScrollRect>();
        // Clearing the recorded addresses keeps only what the clicks below open.
        Application.OpenedUrls.Clear();

        lFirst.ClickLink(0);
        // The in-page link scrolls the view off its top, where the normalized position is 1.
        Assert.True(lScroller.verticalNormalizedPosition < 1f);
        lFirst.ClickLink(1);
        // The second link opens its address, and only that one.
        Assert.Equal(new[] { "https://example.org/help" }, Application.OpenedUrls);

        Commands.Execute("press BtnClose");
        Assert.False(ScreenManager.Instance.HaveScreen(EScreen.Popup_Information));
    }
}
