/*
 * Tests the main menu's screen and popup flow with simulated presses, key presses, swipes and
 * taps, reading the state back from MainUiSystem. Screens change through buttons, swipes and
 * Escape. Popups form a queue that shows one at a time. A spinner or a popup flagged for the city
 * holds the queue until the city is shown. Restarting with a save goes through the loading screen
 * and ends on the CloudLoaded popup.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using Saves;
using UI;
using UnityEngine;
using Utils;
using Xunit;

public class ScreensTests : GameTest
{
    private static MainUiSystem Ui
    {
        get { return Find<MainUiSystem>(); }
    }

    [Fact]
    public void AScreenButtonOpensItsScreenAndBackReturnsToTheLocations()
    {
        Boot();

        // The press calls GoToNextScreen on the button named SettingsButton. The wait lets the
        // screen switch finish before its objects are checked.
        Input("press ScreenChangeButton.GoToNextScreen @SettingsButton");
        Input("wait 1");
        Assert.Equal(MenuScreens.Settings, Ui.CurrentScreen);
        Assert.True(Ui.SettingsScreen.gameObject.activeSelf);
        Assert.False(Ui.LocationsSceen.gameObject.activeSelf);

        Input("key Escape");
        Input("wait 1");
        Assert.Equal(MenuScreens.Locations, Ui.CurrentScreen);
        Assert.False(Ui.SettingsScreen.gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void InTheCityBackClosesTheOpenTabThenShowsTheLocations()
    {
        BootIntoCity();
        // The tutorials are off, so the tap goes straight into the city with no tutorial in the
        // way.
        RestartWithSave(save => save.Tutorials = false);
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Input("wait 1");
        Input("press LocationTabsSystem.set_CurrentTab Build");

        // The first Escape only closes the Build tab and leaves the screen Empty, as the city view
        // shows no menu screen. The second Escape goes back to the Locations screen.
        Input("key Escape");
        Assert.Equal(MenuTabs.None, Find<UI.LocationTabsSystem>().CurrentTab);
        Assert.Equal(MenuScreens.Empty, Ui.CurrentScreen);

        Input("key Escape");
        Input("wait 1");
        Assert.Equal(MenuScreens.Locations, Ui.CurrentScreen);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("swipe 100 960 900 960", MenuScreens.Locations)]
    [InlineData("swipe 900 960 100 960", MenuScreens.Store)]
    [InlineData("swipe 500 300 560 1500", MenuScreens.Store)]
    public void ARightSwipeOnAMenuScreenGoesBack(string swipe, MenuScreens screen)
    {
        Boot();
        Input("press ScreenChangeButton.GoToNextScreen @StoreButton");
        Input("wait 1");

        Input(swipe);
        Input("wait 1");

        Assert.Equal(screen, Ui.CurrentScreen);
    }

    [Fact]
    public void PopupsShowOneAtATimeAndACityPopupWaitsForTheCity()
    {
        Boot();
        // The true flag makes CityUnlocked wait for the city. CloudError, although added after it,
        // therefore shows first, and CityUnlocked appears only once the Location scene is running.
        Ui.AddPopupAsLast(Popups.CityUnlocked, true);
        Ui.AddPopupAsLast(Popups.CloudError);
        Ui.AddPopupAsLast(Popups.CloudSaved);
        Input("wait 1");
        Assert.Equal(Popups.CloudError, Ui.CurrentPopup);

        Input("key Escape");
        Input("wait 1");
        Assert.Equal(Popups.CloudSaved, Ui.CurrentPopup);
        Assert.False(Ui.CloudErrorPopup.gameObject.activeSelf);

        Input("key Escape");
        Input("wait 1");
        Assert.Equal(Popups.None, Ui.CurrentPopup);

        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Input("wait 1");
        Assert.Equal(Popups.CityUnlocked, Ui.CurrentPopup);
        AssertNoExceptions();
    }

    [Fact]
    public void TheSpinnerHoldsTheQueueUntilItIsGone()
    {
        Boot();
        // While the spinner shows, a queued popup stays unshown. Hiding the spinner lets the queue
        // go on.
        Ui.ShowSpinner();
        Ui.AddPopupAsLast(Popups.CloudError);
        Input("wait 1");
        Assert.Equal(Popups.None, Ui.CurrentPopup);

        Ui.HideSpinner();
        Input("wait 1");
        Assert.Equal(Popups.CloudError, Ui.CurrentPopup);
        Assert.False(Ui.SpinnerScreen.gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(Popups.NeedMoney, true)]
    [InlineData(Popups.CloudLoaded, true)]
    [InlineData(Popups.PassiveIncome, false)]
    [InlineData(Popups.SaveSync, false)]
    public void EscapeClosesOnlyTheInformationPopups(Popups popup, bool closes)
    {
        Boot();
        Ui.AddPopupAsLast(popup);
        Input("wait 1");

        Input("key Escape");
        Input("wait 1");

        Assert.Equal(closes ? Popups.None : popup, Ui.CurrentPopup);
        Assert.Equal(MenuScreens.Locations, Ui.CurrentScreen);
    }

    [Fact]
    public void ARestartWithASaveShowsTheLoadingScreenThenTheCloudLoadedPopup()
    {
        Boot();
        var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
        save.Gems = 77;

        // Right after the call a Loading-tagged object must exist, which shows that the reset goes
        // through the loading screen before the main menu is loaded again.
        PersistentSingleton<DataShareSystem>.Instance.ResetGameWithSave(save);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Loading"));
        Assert.True(GameHost.RunUntilScene("MainMenu"));
        Input("wait 1");

        Assert.Equal(Popups.CloudLoaded, Ui.CurrentPopup);
        Assert.Equal(77, (int) Find<ScoreSystem>().Gems);
        // The flag that asks for the success popup after a load is cleared once the popup has been
        // shown.
        Assert.False(ObscuredPrefs.GetBool(PrefNames.ShowSuccessAfterLoad, false));
        // Exactly one MainUiSystem must exist after the reload, so the old menu is not left
        // alongside the new one.
        Assert.Single(Object.FindObjectsOfType<MainUiSystem>());
        AssertNoExceptions();
    }
}
