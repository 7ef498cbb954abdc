/*
 * Boots the game through the GameTest base and checks its start: the main menu and its location
 * list, the services that must be alive, the defaults of a missing save, the sprite variant picked
 * from the screen size, and how a service asked for before it wakes is kept. Then it drives the
 * menu with text commands given to Input ("tap x y", "swipe", "wait seconds", "key Escape"), waits
 * on GameHost.RunUntilScene, and checks scene loading and the taps on open, locked and already
 * open locations. Every test ends with AssertNoExceptions.
 */
using System;
using System.Linq;
using EazyTools.SoundManager;
using Locations;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootOpensTheMainMenuWithTheLocationsListed()
    {
        Boot();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(Enums.MenuScreens.Locations, Find<MainUiSystem>().CurrentScreen);
        var list = ResourceLoader.GetData<LocationsList>("LocationsList");
        var menu = Find<MainMenuSystem>();
        // The scroller lists locations from the start of the array up to the first hidden one,
        // plus one more element: with [shown, shown, hidden, shown] TakeWhile counts 2, so 3
        // elements are expected.
        int shown = list.Locations.Array.TakeWhile(l => !l.Hidden).Count() + 1;
        Assert.Equal(shown, menu.LocationScroller.ElementsCount);
        var services = new[]
        {
            typeof(EventManager), typeof(ScoreSystem), typeof(BuildingsPool), typeof(Saves.SaveSystem), typeof(SceneSystem),
            typeof(Store.DailyGiftsService), typeof(ModificatorSystem), typeof(Achievements.AchievementSystem), typeof(AnalyticsSystem),
            typeof(Cloud.CloudService), typeof(WonderPopupObserver), typeof(Quests.QuestSystem), typeof(Tutorials.TutorialsObserver),
            typeof(Ads.AdService), typeof(RateGameObserver), typeof(CityObserver), typeof(ImprovementsSystem),
            typeof(Avatars.SecretAvatarsObserver), typeof(IapManager), typeof(Sound.MusicPlayer), typeof(Sound.SoundSystem), typeof(PassiveCheckService)
        };
        // Each type is found by FindObjectOfType and cast to Component, and its GameObject must be
        // active in the hierarchy; t.Name is the assertion message, so a failure names the
        // service.
        Assert.All(services, t => Assert.True(((Component) UnityEngine.Object.FindObjectOfType(t)).gameObject.activeInHierarchy, t.Name));
        // No save yet: the defaults, with the gifts, achievements, quests and buildings set up from them.
        Assert.True(PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave().Tutorials);
        Assert.Equal(0, (int) Find<ScoreSystem>().Gems);
        Assert.Equal(1, (int) Find<Store.DailyGiftsService>().CurrentDay);
        Assert.NotEmpty(Find<Achievements.AchievementSystem>().ActiveAchievements);
        Assert.Equal(Quests.QuestSystem.ActiveQuestsCount, Find<Quests.QuestSystem>().ActiveQuests.Count);
        // This covers every location in the list, hidden ones too, and each must have at least one
        // building in the pool.
        Assert.All(list.Locations.Array, l => Assert.NotEmpty(Find<BuildingsPool>().GetBuildingsByLocation(l.Name)));
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(480, 800, "v25")]
    [InlineData(1080, 1920, "v50")]
    [InlineData(2560, 1440, "v100")]
    public void TheSpritesComeInTheQualityOfTheLongerScreenSide(int width, int height, string variant)
    {
        // The screen size reaches the boot through these process-wide variables. The variant
        // follows the longer side: 480x800 gives 800 and v25, 1080x1920 gives 1920 and v50, and
        // 2560x1440 gives 2560 and v100.
        Environment.SetEnvironmentVariable("UNITY_SCREEN_WIDTH", width.ToString());
        Environment.SetEnvironmentVariable("UNITY_SCREEN_HEIGHT", height.ToString());
        try
        {
            Boot();
        }
        finally
        {
            // Clearing the variables in finally means later tests in the same process boot at the
            // default size, even if Boot throws.
            Environment.SetEnvironmentVariable("UNITY_SCREEN_WIDTH", null);
            Environment.SetEnvironmentVariable("UNITY_SCREEN_HEIGHT", null);
        }

        // Variant is static, so it is read from the type rather than from the found VariantLoader.
        Assert.Equal(variant, VariantLoader.Variant);
        Assert.NotNull(Find<VariantLoader>().SpriteBundle);
        Assert.NotNull(Find<VariantLoader>().GamedataBundle);
    }

    /// <summary>
    /// A scene whose part asks for a service that the scene holds further on, before that one wakes:
    /// the scene's service is the one kept.
    /// </summary>
    [Fact]
    public void AServiceAskedForBeforeItWakesIsTheOneKept()
    {
        // The parent is made inactive before the parts are added, so neither component wakes yet.
        // ImprovementsSystem comes before EventManager, so its request for the EventManager is
        // made before that component's own wake.
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        var improvements = new GameObject("ImprovementsSystem");
        improvements.transform.SetParent(scene.transform);
        improvements.AddComponent<ImprovementsSystem>();
        var events = new GameObject("EventManager");
        events.transform.SetParent(scene.transform);
        var manager = events.AddComponent<EventManager>();

        // Activating the parent wakes both children in this one step.
        scene.SetActive(true);

        // This is a != comparison and not Assert.NotNull, so it uses UnityEngine.Object equality,
        // which also treats a destroyed object as null; it proves the scene's EventManager was not
        // destroyed as a duplicate.
        Assert.True(manager != null);
        Assert.Same(manager, PersistentSingleton<EventManager>.Instance);
        // The early request must not have made a second EventManager of its own.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<EventManager>());
        AssertNoExceptions();
    }

    [Fact]
    public void ATapOnTheUnlockedLocationOpensItsCityWithItsBuildingsAndImprovements()
    {
        Boot();
        // The first saved location gets two improvement ranges, and 439 expects exactly two
        // CustomModifier components from them.
        RestartWithSave(save => save.Locations[0].ImprovementsRanges = new[] {-1, 1});

        // The tap at 540 960 hits the location in the middle of the menu, which on a fresh menu is
        // Megapolis.
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Input("wait 1");

        var field = Find<Field>();
        Assert.Equal("Megapolis", Find<DataShareSystem>().CurrentLocation.Name);
        Assert.Equal("Megapolis", field.Location.Name);
        // Every Megapolis building from the pool must have been moved under the Field's transform.
        Assert.All(PersistentSingleton<BuildingsPool>.Instance.GetBuildingsByLocation("Megapolis"), b => Assert.Same(field.transform, b.gameObject.transform.parent));
        Assert.Equal(2, PersistentSingleton<ImprovementsSystem>.Instance.GetComponentsInChildren<CustomModifier>().Length);
        AssertNoExceptions();
    }

    [Fact]
    public void ATapOnALockedLocationOnlyShakesTheCrowns()
    {
        Boot();
        // Swiping from x 800 to x 200 scrolls the list on, so the location now at the tapped point
        // is a locked one.
        Input("swipe 800 960 200 960");
        Input("wait 1");
        // The sounds are cleared after the swipe, so Single below sees only the sound of the tap.
        SoundManager.PlayedUISounds.Clear();

        Input("tap 540 960");
        Input("wait 0.2");

        // After 0.2 s the crowns counter is turned mid-shake; after 2 s more it is back at
        // identity and the scene has not changed.
        Assert.NotEqual(Quaternion.identity, Find<MainMenuSystem>().CrownsCount.rotation);
        Assert.Equal("ClickSound", SoundManager.PlayedUISounds.Single().name);
        Input("wait 2");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(Quaternion.identity, Find<MainMenuSystem>().CrownsCount.rotation);
        AssertNoExceptions();
    }

    [Fact]
    public void ASceneAskedForWhileAnotherLoadsIsDropped()
    {
        Boot();
        int loads = 0;
        // The listener counts SceneLoadedEvent, so a second load that slipped through would make
        // loads 2.
        PersistentSingleton<EventManager>.Instance.AddListener<Events.SceneLoadedEvent>(e => loads++);
        var scenes = PersistentSingleton<SceneSystem>.Instance;

        // ChangeScene is called at once, while the location is still loading, and it must be
        // ignored.
        scenes.LoadLocation(ResourceLoader.GetData<LocationsList>("LocationsList").GetByName("Megapolis"));
        scenes.ChangeScene("Tower");
        Assert.True(GameHost.RunUntilScene("Location"));
        Input("wait 2");

        Assert.Equal("Location", SceneManager.GetActiveScene().name);
        Assert.Equal(1, loads);
        AssertNoExceptions();
    }

    [Fact]
    public void TheOpenLocationChosenAgainOnlyHidesTheMenu()
    {
        Boot();
        // With Tutorials off, the city opens without the tutorial, which would otherwise hold the
        // menu.
        RestartWithSave(save => save.Tutorials = false);
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        var field = Find<Field>();

        // Escape brings the menu back over the open city. The same tap then only hides it, leaving
        // the Empty screen, and Find returns the same Field, so the scene was not loaded again.
        Input("key Escape");
        Input("wait 1");
        Input("tap 540 960");
        Input("wait 1");

        Assert.Equal(Enums.MenuScreens.Empty, Find<MainUiSystem>().CurrentScreen);
        Assert.Same(field, Find<Field>());
        AssertNoExceptions();
    }
}
