/*
 * Tests which music and UI sounds the game plays for scenes, menu screens, ads and game events.
 * Music() finds the single looping AudioSource. Trigger fires events straight through the
 * EventManager. Each event test clears SoundManager.PlayedUISounds first, so the asserted list
 * holds only the sounds that event caused.
 */
using System.Linq;
using Ads;
using EazyTools.SoundManager;
using Enums;
using Events;
using Locations;
using Tower;
using UnityEngine;
using Utils;
using Xunit;

public class SoundTests : GameTest
{
    /// <summary>
    /// The source of the music that plays now (music loops, UI sounds do not).
    /// </summary>
    public static AudioSource Music()
    {
        // Single fails if no looping source exists or if more than one does, so every call also
        // checks that only one music track is alive.
        return Object.FindObjectsOfType<AudioSource>().Single(s => s.loop);
    }

    private static void Trigger(IGameEvent e)
    {
        PersistentSingleton<EventManager>.Instance.TriggerEvent(e);
    }

    [Fact]
    public void TheMusicFollowsTheSceneTheLocationAndTheMenuScreens()
    {
        Boot();
        RestartWithSave(save => save.Tutorials = false);
        // The main menu plays MainMenuTheme. The Store screen, the Megapolis city and the Tower
        // scene each switch to their own theme, and going back restores the menu theme.
        Assert.Equal("MainMenuTheme", Music().clip.name);

        Input("press ScreenChangeButton.GoToNextScreen @StoreButton");
        Assert.Equal("StoreTheme", Music().clip.name);
        Input("key Escape");
        Input("wait 1");
        Assert.Equal("MainMenuTheme", Music().clip.name);

        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Input("wait 1");
        Assert.Equal("MegapolisTheme", Music().clip.name);

        Input("key Escape");
        Input("wait 1");
        Assert.Equal("MainMenuTheme", Music().clip.name);
        // Without RunUntilScene, one second is enough to enter the already visited city, where no
        // menu screen shows and the city theme plays.
        Input("tap 540 960");
        Input("wait 1");
        Assert.Equal("Location", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(MenuScreens.Empty, Find<UI.MainUiSystem>().CurrentScreen);
        Assert.Equal("MegapolisTheme", Music().clip.name);

        Input("press LocationTabsSystem.LoadTowerScene");
        Assert.True(GameHost.RunUntilScene("Tower"));
        Input("wait 1");
        Assert.Equal("MegapolisTowerTheme", Music().clip.name);
        Assert.True(Music().isPlaying);
        AssertNoExceptions();
    }

    [Fact]
    public void ATrackComingBackGoesOnFromWhereItWasLeft()
    {
        Boot();
        Input("wait 0.3");
        float left = Music().time;

        Input("press ScreenChangeButton.GoToNextScreen @StoreButton");
        Input("wait 0.4");
        Input("key Escape");

        Assert.Equal("MainMenuTheme", Music().clip.name);
        // Adding 1 and taking the remainder turns a small backward move into a value near 1, which
        // fails the range. The track must have moved on by at most 0.1 s across the 0.4 s spent
        // away, so it was paused and not left playing.
        float gone = (Music().time - left + 1f) % 1f;
        Assert.InRange(gone, 0f, 0.1f);
    }

    [Fact]
    public void AVideoAdPausesTheMusicUntilItCloses()
    {
        Boot();

        PersistentSingleton<AdService>.Instance.ShowVideo(VideoAdSources.TowerGameOver);
        // One frame after the ad starts the music is paused. Within half a second the ad has
        // closed and the music plays again.
        EngineLoop.RunFrames(1);
        Assert.False(Music().isPlaying);
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Music().isPlaying);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("Megapolis", HitTypes.Normal, 1, "NormalHit")]
    [InlineData("Megapolis", HitTypes.Good, 1, "GoodHit")]
    [InlineData("Megapolis", HitTypes.Perfect, 2, "PerfectHit2")]
    [InlineData("Megapolis", HitTypes.Perfect, 4, "PerfectHit1")]
    [InlineData("Italy", HitTypes.Good, 3, "PerfectHit3")]
    [InlineData("Italy", HitTypes.Perfect, 3, "GoodHit")]
    public void ABlockHitPlaysTheSoundOfItsGrade(string location, HitTypes hit, int streak, string sound)
    {
        Boot();
        // The current location is set directly so that the hit sound is picked from that
        // location's table.
        Find<DataShareSystem>().CurrentLocation = ResourceLoader.GetData<LocationsList>("LocationsList").GetByName(location);
        SoundManager.PlayedUISounds.Clear();

        Trigger(new BlockHitEvent(ResourceLoader.GetData<BuildingSettings>("Tower/BuildingSettings_Stack"), hit, Vector3.zero, Vector3.one, 5, streak));

        Assert.Equal(sound, SoundManager.PlayedUISounds.Single().name);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(Popups.PurchaseSuccess, "PurchaseSuccess")]
    [InlineData(Popups.WonderReceived, "WonderReceived")]
    [InlineData(Popups.GiftSuccess, "DailyGiftReceived")]
    [InlineData(Popups.CloudError, null)]
    public void SomePopupsPlayTheirSoundAsTheyShow(Popups popup, string sound)
    {
        Boot();
        SoundManager.PlayedUISounds.Clear();

        Trigger(new PopupShowEvent(popup));

        // SingleOrDefault gives null when nothing played, which is the expected result for
        // CloudError.
        Assert.Equal(sound, SoundManager.PlayedUISounds.Select(c => c.name).SingleOrDefault());
    }

    [Theory]
    [InlineData(true, "TowerRecord")]
    [InlineData(false, "GameOver")]
    public void AGameOverPlaysTheRecordSoundOnlyForANewBest(bool best, string sound)
    {
        Boot();
        Find<DataShareSystem>().CurrentLocation = ResourceLoader.GetData<LocationsList>("LocationsList").GetByName("Megapolis");
        SoundManager.PlayedUISounds.Clear();

        // The last argument marks a new best score, which plays TowerRecord instead of GameOver.
        Trigger(new GameOverEvent(new System.Collections.Generic.List<GameObject>(), new GameObject("Tower"), false, best));

        Assert.Equal(sound, SoundManager.PlayedUISounds.Single().name);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CompletingAnAchievementOrAQuestPlaysTheGemsSound(bool quest)
    {
        Boot();
        SoundManager.PlayedUISounds.Clear();

        Trigger(quest
            ? new QuestCompleteEvent(PersistentSingleton<Quests.QuestSystem>.Instance.ActiveQuests[0])
            : (IGameEvent) new AchievementCompleteEvent(PersistentSingleton<Achievements.AchievementSystem>.Instance.ActiveAchievements[0], 5));

        Assert.Equal("GemsPicked", SoundManager.PlayedUISounds.Single().name);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(true, 150, false, "NewPrestigeLevel,CoinsPicked")]
    [InlineData(true, 150, true, "NewPrestigeLevel")]
    [InlineData(true, 5, false, "CoinsPicked")]
    [InlineData(false, 150, true, "")]
    public void IncomePlaysTheCoinSoundWhenPickedAndTheCrownSoundOnANewLevelInTheCity(bool inCity, int coins, bool autoCollect, string sounds)
    {
        if (inCity)
        {
            BootIntoCity();
        }
        else
        {
            Boot();
        }

        // The first Megapolis building only serves as the income source. The event carries the
        // amount and the auto-collect flag itself.
        var building = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation("Megapolis").First();
        SoundManager.PlayedUISounds.Clear();

        Trigger(new PassiveIncomeEvent(building, coins, autoCollect, false));

        Assert.Equal(sounds, string.Join(",", SoundManager.PlayedUISounds.Select(c => c.name)));
        AssertNoExceptions();
    }
}
