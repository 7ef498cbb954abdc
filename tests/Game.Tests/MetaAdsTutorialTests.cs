/*
 * Checks the rewarded videos, the banner and the tutorials on top of the MetaTest helpers
 * (BootIntoCity, BootIntoCityWith, Restart, EnterCity, MetaSave). The game is driven by Input
 * commands: "press Type.Method", with an optional argument or an @ target object, calls a UI
 * handler, while "tap", "drag" and "background" act on the screen and the app. Time moves on only
 * through EngineLoop.RunSeconds, so each step waits long enough for animations and timers before
 * the next assertion. The helper properties look the singletons up on each read, so they still
 * hold after a Restart.
 */
using System;
using System.Linq;
using Ads;
using Assets.Scripts.UI.LocationTabs;
using ClickBonuses;
using Enums;
using Locations;
using Tower;
using Tutorials;
using UI;
using UI.LocationTabs;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Jobs 28 and 29: the banner and rewarded videos, and the tutorials.
/// </summary>
public class MetaAdsTutorialTests : MetaTest
{
    /// <summary>
    /// These are read again on every use, so they give the instances that exist after Restart or a
    /// scene change.
    /// </summary>
    private static AdService Ads => PersistentSingleton<AdService>.Instance;

    private static Popups Popup => PersistentSingleton<MainUiSystem>.Instance.CurrentPopup;

    /// <summary>
    /// First takes the first user building with that name and throws InvalidOperationException when
    /// there is none.
    /// </summary>
    private static UserBuilding Building(string name) =>
        PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins().First(b => b.Name == name);

    /// <summary>
    /// Camera.main turns the part's world position into screen pixels, rounded into the "x y" form
    /// used by tap and drag. The result depends on where the camera is at the moment of the call.
    /// </summary>
    private static string ScreenPoint(Component part)
    {
        var p = Camera.main.WorldToScreenPoint(part.transform.position);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    /// <summary>
    /// A tutorial screen the player sees.
    /// </summary>
    private static bool Shown(CanvasGroup screen) => screen.gameObject.activeInHierarchy && screen.alpha > 0.5f;

    [Fact]
    public void ARewardedVideoOfferedFromTheSideGivesTheX2Booster()
    {
        // Six crowns, the least for the video offer.
        BootIntoCityWith(save => MetaSave.Capital(save, "Megapolis", 1000000));
        // One second gives the ad service time to have a video ready before the side button is
        // checked.
        EngineLoop.RunSeconds(1f);
        Assert.True(Ads.VideoAvailable);
        Assert.True(Find<LocationSideButtons>().VideoAdButton.gameObject.activeSelf);

        // The side button first opens the X2 offer popup; only the second press shows the ad.
        Input("press LocationUiSystem.ShowX2VideoPanel");
        Assert.Equal(LocationUiStates.X2AdPopup, Find<LocationUiSystem>().State.CurrentState);
        Input("press LocationUiSystem.ShowX2BoosterAd");
        EngineLoop.RunSeconds(0.5f);

        Assert.True(Score.X2BoosterIsActive);
        // The video's booster lasts 4 hours, 4 * 3600 = 14400 s, compared to 0 decimal places.
        Assert.Equal(4 * 3600, (double) Score.X2BoosterDurationSeconds, 0);
        Assert.Equal(LocationUiStates.X2AdSuccess, Find<LocationUiSystem>().State.CurrentState);
        Assert.Equal(1, Save.VideoAdCount);
        // After one more second a new video must be available again.
        EngineLoop.RunSeconds(1f);
        Assert.True(Ads.VideoAvailable);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheBannerShowsInTheTowerUnlessDonatedAndHidesInTheCity(bool donated)
    {
        BootIntoCityWith(save => save.Donated = donated);
        Assert.False(Ads.BannerOnScreen);

        Input("press LocationTabsSystem.LoadTowerScene");
        Assert.True(GameHost.RunUntilScene("Tower"));
        EngineLoop.RunSeconds(1f);
        // In the Tower the banner shows only when the player has not donated; in the city it never
        // does (567 and 589).
        Assert.Equal(!donated, Ads.BannerOnScreen);

        var game = Find<TowerGameSystem>();
        // A tap every 0.37 s drops blocks until game over. The 100-tap cap keeps a game that never
        // ends from hanging the test, and 581 then fails.
        for (int i = 0; i < 100 && game.CurrentState != GameStates.GameOver; i++)
        {
            Input("tap 540 960");
            EngineLoop.RunSeconds(0.37f);
        }

        Assert.Equal(GameStates.GameOver, game.CurrentState);
        int gems = (int) Score.Gems;
        Input("press TowerGameOverUiSystem.ShowVideoAd");
        EngineLoop.RunSeconds(0.5f);
        // The game-over video adds exactly OtherSettings.TowerVideoGemsReward gems to the count
        // read just before it.
        Assert.Equal(gems + Score.OtherSettings.TowerVideoGemsReward, (int) Score.Gems);

        Input("press TowerGameOverUiSystem.BackToCity");
        Assert.True(GameHost.RunUntilScene("Location"));
        Assert.False(Ads.BannerOnScreen);
        AssertNoExceptions();
    }

    [Fact]
    public void TheCityTutorialTakesANewPlayerThroughTheFirstBuildingToItsEnd()
    {
        // BootIntoCity with no change to the save starts a new player, so the city tutorial opens
        // as a Tutorial popup in TutorialMode.
        BootIntoCity();
        var tutorial = Find<CityTutorial>();
        Assert.NotNull(tutorial);
        Assert.Equal(Popups.Tutorial, Popup);
        Assert.True(Find<LocationUiSystem>().TutorialMode);
        Assert.True(Shown(tutorial.TabClickScreen));

        Input("press LocationTabsSystem.set_CurrentTab Build");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.TabInsideScreen));
        Input("press BuildingPanelButton.OnClick @CityHall");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.MoveBuildingScreen));
        // Dragging City Hall from its screen point to 540 900 places it, and the building's
        // upgrade starts.
        Input("drag " + ScreenPoint(Building("CityHall")) + " 540 900");
        EngineLoop.RunSeconds(1.5f);
        Assert.True(Shown(tutorial.BuildingClickScreen));
        Assert.True(Building("CityHall").UpgradeComponent.UpgradeInProgress);

        // Tapping the placed building opens its popup; pressing its button there finishes it at
        // level 1.
        Input("tap " + ScreenPoint(Building("CityHall")));
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.BuildingPopupScreen));
        Input("press BuildingPanelButton.OnClick @CityHall");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(1, (int) Building("CityHall").UpgradeComponent.Level);
        Assert.True(Shown(tutorial.FinishScreen1));

        Input("press CityTutorial.Finish1");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.FinishScreen2));
        Input("press CityTutorial.Finish2");
        EngineLoop.RunSeconds(1f);

        Assert.Null(Find<CityTutorial>());
        Assert.Equal(Popups.None, Popup);
        Assert.False(Find<LocationUiSystem>().TutorialMode);
        // Finishing the tutorial turns the save's Tutorials flag off. The game then goes to the
        // background and restarts, and the city must open without the tutorial.
        Assert.False(Save.Tutorials);
        Input("background");
        Restart();
        EnterCity();
        Assert.Null(Find<CityTutorial>());
        AssertNoExceptions();
    }

    [Fact]
    public void APlayerWhoLeftDuringTheCityTutorialPlaysTheCityAtTheNextStart()
    {
        // These are the same first steps as the full tutorial, stopped once City Hall's upgrade
        // has started.
        BootIntoCity();
        Input("press LocationTabsSystem.set_CurrentTab Build");
        EngineLoop.RunSeconds(0.5f);
        Input("press BuildingPanelButton.OnClick @CityHall");
        EngineLoop.RunSeconds(0.5f);
        Input("drag " + ScreenPoint(Building("CityHall")) + " 540 900");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Building("CityHall").UpgradeComponent.UpgradeInProgress);
        // The player leaves mid-tutorial; at the next start Tutorials is already off and no popup
        // is open.
        Input("background");
        Restart();
        EnterCity();

        Assert.Null(Find<CityTutorial>());
        Assert.False(Save.Tutorials);
        Assert.Equal(Popups.None, Popup);
        // City Hall is built and its coins come, with the passive tutorial that shows their picking.
        EngineLoop.RunSeconds(16f);
        Input("press TutorialPopup.Hide");
        EngineLoop.RunSeconds(1f);
        Input("tap " + ScreenPoint(Building("CityHall")));
        Assert.True(Score.GetCoins("Megapolis") > 0);
        AssertNoExceptions();
    }

    [Fact]
    public void TheBonusesTutorialComesWithTheFirstClickBonusAndLetsItBePickedWhenItSaysSo()
    {
        BootIntoCityWith(save =>
        {
            MetaSave.Capital(save, "Megapolis", 10);
            // The next spawn time is set a minute in the past, so the first click bonus comes at
            // once.
            TimeHelper.SetDate(PrefNames.ClickBonusNextSpawnTime, DateTime.UtcNow.AddMinutes(-1));
        });
        EngineLoop.RunSeconds(1f);
        var tutorial = Find<BonusesTutorial>();
        Assert.NotNull(tutorial);
        Assert.Equal(Popups.Tutorial, Popup);
        Assert.True(Shown(tutorial.ZeroScreen));
        var bonus = Find<ClickBonusObject>();
        // During ZeroScreen a tap does not pick the bonus, which is still there.
        Input("tap " + ScreenPoint(bonus));
        Assert.NotNull(Find<ClickBonusObject>());

        // After 3 s FirstScreen shows; after its OK, ClickWaitScreen asks for the tap, which now
        // picks the bonus and starts the tower bonus.
        EngineLoop.RunSeconds(3f);
        Assert.True(Shown(tutorial.FirstScreen));
        Input("press BonusesTutorial.FirstScreenOk");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.ClickWaitScreen));
        Input("tap " + ScreenPoint(bonus));
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.SecondScreen));
        Assert.True(Score.TowerBonusIsActive("Megapolis"));
        Input("press BonusesTutorial.ClickedScreenOk");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Shown(tutorial.GoToTowerScreen));

        // The tower bonus's five minutes, in long frames.
        EngineLoop.FrameTime = 0.5f;
        try
        {
            EngineLoop.RunSeconds(301f);
        }
        finally
        {
            // FrameTime is static, so finally sets it back to 1/60 for the tests that follow, even
            // after a failure.
            EngineLoop.FrameTime = 1f / 60f;
        }

        // When the tower bonus ends, the tutorial closes itself and is recorded in
        // TutorialScreens.
        Assert.Null(Find<BonusesTutorial>());
        Assert.Equal(Popups.None, Popup);
        Assert.Contains("BonusesTutorial", Save.TutorialScreens);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("CityHall", false, false, true)]
    [InlineData("Houses", false, false, false)]
    [InlineData("CityHall", false, true, false)]
    public void ThePassiveTutorialComesOnceWhenABuildingFirstHasCoinsToPickByHand(string building, bool cityTutorial, bool seen, bool shown)
    {
        Boot();
        RestartWithSave(save =>
        {
            save.Tutorials = cityTutorial;
            // In the cases, CityHall shows the tutorial; Houses does not; and CityHall already
            // recorded as seen does not either.
            save.TutorialScreens = seen ? new[] {"PassiveTutorial"} : new string[0];
            MetaSave.Build(save, "Megapolis", building, 2);
            // The first user building, the one just built, has been waiting for coins since 60 s
            // ago. The time is stored as an "O" round-trip string, so coins are ready when the
            // city opens.
            save.Locations.Single(l => l.Name == "Megapolis").UserBuildings[0].CoinsWaitingStartTime = DateTime.UtcNow.AddSeconds(-60).ToString("O");
        });
        EnterCity();
        EngineLoop.RunSeconds(1.5f);

        // When the tutorial shows, hiding it closes the popup and records "PassiveTutorial", which
        // keeps it from coming again.
        Assert.Equal(shown, Find<PassiveTutorial>() != null);
        if (shown)
        {
            Assert.Equal(Popups.Tutorial, Popup);
            Input("press TutorialPopup.Hide");
            EngineLoop.RunSeconds(1f);
            Assert.Null(Find<PassiveTutorial>());
            Assert.Equal(Popups.None, Popup);
            Assert.Contains("PassiveTutorial", Save.TutorialScreens);
        }

        AssertNoExceptions();
    }
}
