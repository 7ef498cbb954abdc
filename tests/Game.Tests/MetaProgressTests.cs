/*
 * Checks quests and achievements in the city. Each test shapes the save through MetaSave, boots
 * past the tutorial, and reads the live QuestSystem and AchievementSystem singletons through the
 * Quest and Achievement lookups. Claims go through row presses tagged with the row's object name,
 * and a restart shows that the claim, gems and levels were saved. The file also holds MetaTest,
 * the base that boots past the tutorial and taps into the first city, and MetaSave, which rewrites
 * a location's buildings and capital in the save before the boot.
 */
using System;
using System.Linq;
using Achievements;
using Assets.Scripts.UI.LocationTabs;
using Enums;
using Quests;
using Saves;
using Tower;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Jobs 23 and 24: quests and achievements, claimed from their panels in the city.
/// </summary>
public class MetaProgressTests : MetaTest
{
    /// <summary>
    /// The search runs over AllQuests, so completed quests are found too. Single throws if the name
    /// is missing or appears twice.
    /// </summary>
    private static AbstractQuest Quest(string name) =>
        PersistentSingleton<QuestSystem>.Instance.AllQuests.Single(q => q.Data.SystemName == name);

    /// <summary>
    /// Unlike quests, achievements are looked up among the active ones only.
    /// </summary>
    private static AbstractAchievement Achievement(string name) =>
        PersistentSingleton<AchievementSystem>.Instance.ActiveAchievements.Single(a => a.Data.SystemName == name);

    [Fact]
    public void FinishingAQuestPaysItsGemsBringsTheNextOnesAndIsSaved()
    {
        BootIntoCityWith(save => MetaSave.Build(save, "Megapolis", "Houses", 1));
        Input("press LocationUiSystem.ShowQuestsPanel");
        EngineLoop.RunSeconds(0.5f);
        var popup = Find<QuestsPopup>();
        // The active list holds three quests in a fixed order, and a finished quest is replaced at
        // the end.
        Assert.Equal(new[] {"BuildHouses", "GetDailyGift", "OpenEgypt"},
            PersistentSingleton<QuestSystem>.Instance.ActiveQuests.Select(q => q.Data.SystemName));

        Assert.StartsWith("pressed", Input("press QuestRow.FinishQuest @NeedBuildingQuest"));

        // BuildHouses pays 5 gems. FastIncome then takes the third slot, and the popup's third row
        // shows its text.
        Assert.Equal(5, (int) Score.Gems);
        Assert.True(Quest("BuildHouses").Completed);
        Assert.Equal(new[] {"GetDailyGift", "OpenEgypt", "FastIncome"},
            PersistentSingleton<QuestSystem>.Instance.ActiveQuests.Select(q => q.Data.SystemName));
        Assert.Equal(Quest("FastIncome").Data.LocalizedText, popup.QuestRows[2].QuestText.text);

        Input("background");
        Restart();
        Assert.True(Quest("BuildHouses").Completed);
        Assert.Equal(5, (int) Score.Gems);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("GetDailyGift")]
    [InlineData("OpenEgypt")]
    [InlineData("BuildWonder")]
    [InlineData("EnterTop100")]
    [InlineData("ShareCity")]
    [InlineData("ShareTower")]
    public void AQuestCanBeFinishedOnlyOnceItsConditionHolds(string quest)
    {
        BootIntoCityWith(save => { });
        // On the untouched save, no quest's condition holds yet.
        Assert.False(Quest(quest).CanFinish);

        // A share quest waits for a share from its button: in the city, or at the tower's game over.
        if (quest == "ShareTower")
        {
            Input("press LocationTabsSystem.LoadTowerScene");
            Assert.True(GameHost.RunUntilScene("Tower"));
            EngineLoop.RunSeconds(1f);
            // The loop taps every half second until the tower game reaches GameOver. The assertion
            // fails if RunUntil gives up first.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                Input("tap 540 960");
                EngineLoop.RunSeconds(0.5f);
                return Find<TowerGameSystem>().CurrentState == GameStates.GameOver;
            }));
            EngineLoop.RunSeconds(1f);
        }

        if (quest.StartsWith("Share"))
        {
            // The share is made before the restart, so it must outlive the restart to count.
            Assert.StartsWith("pressed", Input("press ShareSystem." + quest));
            EngineLoop.RunSeconds(0.1f);
        }

        // Share quests change nothing in the save here and rely only on the share made above.
        RestartWithSave(save =>
        {
            switch (quest)
            {
                case "GetDailyGift":
                    // This gives the save a one-day gift streak with its last use as
                    // TimeHelper.GetTomorrow() gives it.
                    save.GiftsStreak = 1;
                    save.GiftLastUseTime = TimeHelper.GetTomorrow().ToString("O");
                    break;
                case "OpenEgypt":
                    // A capital of 100 gives Megapolis 2 crowns, which is enough to open Egypt.
                    MetaSave.Capital(save, "Megapolis", 100);
                    break;
                case "BuildWonder":
                    MetaSave.Build(save, "Megapolis", "Skyscraper", 1);
                    break;
                case "EnterTop100":
                    MetaSave.Capital(save, "Megapolis", 1000);
                    // Capital 1000 opens the leaderboard quest, and place 100 is inside its top.
                    save.LeaderboardTopResult = 100;
                    break;
            }
        });

        Assert.True(Quest(quest).Unlocked);
        Assert.True(Quest(quest).CanFinish);
        AssertNoExceptions();
    }

    /// <summary>
    /// Rows: capital 100 keeps the quest locked even at place 99. With capital 1000, place 100
    /// finishes it, place 101 does not, and place 0 does not count as a place at all.
    /// </summary>
    [Theory]
    [InlineData(100, 99, false, true)]
    [InlineData(1000, 101, true, false)]
    [InlineData(1000, 100, true, true)]
    [InlineData(1000, 0, true, false)]
    public void TheLeaderboardQuestOpensAtTheRatingPrestigeAndWantsAPlaceInItsTop(double capital, int place, bool unlocked, bool canFinish)
    {
        BootIntoCityWith(save =>
        {
            MetaSave.Capital(save, "Megapolis", capital);
            save.LeaderboardTopResult = place;
        });

        Assert.Equal(unlocked, Quest("EnterTop100").Unlocked);
        Assert.Equal(canFinish, Quest("EnterTop100").CanFinish);
    }

    [Theory]
    [InlineData(5, false)]
    [InlineData(6, true)]
    public void TheFastIncomeQuestWantsABuildingOfTheOpenCityPayingWithinItsSeconds(int canalLevel, bool canFinish)
    {
        // This only boots, without entering a city. The swipe and tap below open Egypt instead of
        // Megapolis.
        BootPastTutorial(save =>
        {
            MetaSave.Capital(save, "Megapolis", 100);
            // The market pays every 20 s, the canal shortens that to 20 / (1 + 0.5 * level).
            MetaSave.Build(save, "Egypt", "Market", 1);
            // The canal is placed at (8, 8), away from the market at the default (4, 4). Level 5
            // gives 20 / 3.5 ≈ 5.7 s and level 6 gives 20 / 4 = 5 s, so the quest's limit lies at
            // 5 seconds.
            MetaSave.Build(save, "Egypt", "Canal", canalLevel, 8f, 8f);
        });
        // Swiping left on the menu moves to the next city before the tap opens it.
        Input("swipe 800 960 200 960");
        Input("wait 1");
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Assert.Equal("Egypt", PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);

        Assert.Equal(canFinish, Quest("FastIncome").CanFinish);
        AssertNoExceptions();
    }

    [Fact]
    public void ClaimingAnAchievementPaysItsLevelsGemsAndMovesToTheNextLevel()
    {
        // A capital of 100 gives 2 crowns, which is enough for Prestige's first level.
        BootIntoCityWith(save => MetaSave.Capital(save, "Megapolis", 100));
        Input("press LocationTabsSystem.set_CurrentTab Profile");
        Input("press LocationUiSystem.ShowAchivementsPanel");
        EngineLoop.RunSeconds(0.5f);
        var prestige = Achievement("Prestige");
        Assert.True(prestige.CanActivate);

        Assert.StartsWith("pressed", Input("press AchievementRow.ActivateAchievement @PrestigeAchiev"));

        Assert.Equal(5, (int) Score.Gems);
        Assert.Equal(1, prestige.CurrentLevel);
        // After level 1 the target becomes 3 crowns. With only 2, the second press below pays
        // nothing.
        Assert.Equal(3, prestige.TargetValue);
        Assert.False(prestige.CanActivate);
        Input("press AchievementRow.ActivateAchievement @PrestigeAchiev");
        Assert.Equal(5, (int) Score.Gems);

        Input("background");
        Restart();
        Assert.Equal(1, Achievement("Prestige").CurrentLevel);
        AssertNoExceptions();
    }

    /// <summary>
    /// Prestige 4 is Megapolis' 3 crowns at 1000 plus Egypt's at 10. CityPrestige 3 is a single
    /// city's crowns. TowerHeight 12 is Italy's best score.
    /// </summary>
    [Theory]
    [InlineData("Buildings", 2)]
    [InlineData("MaxLevel", 5)]
    [InlineData("Income", 2 * 5 * 1.1 / 6)]
    [InlineData("CityPrestige", 3)]
    [InlineData("Prestige", 4)]
    [InlineData("Wonders", 1)]
    [InlineData("TowerHeight", 12)]
    [InlineData("PerfectStreak", 4)]
    [InlineData("GiftStreak", 3)]
    public void EachAchievementMeasuresItsOwnProgress(string achievement, double value)
    {
        BootIntoCityWith(save =>
        {
            MetaSave.Build(save, "Megapolis", "Houses", 5);
            // Each building gets its own spot: houses at the default (4, 4), the bank at (8, 8),
            // the skyscraper at (-4, -4).
            MetaSave.Build(save, "Megapolis", "Bank", 1, 8f, 8f);
            MetaSave.Build(save, "Megapolis", "Skyscraper", 1, -4f, -4f);
            MetaSave.Capital(save, "Megapolis", 1000);
            MetaSave.Capital(save, "Egypt", 10);
            save.Locations.Single(l => l.Name == "Italy").BestScore = 12;
            save.PerfectStreakAchiev = 4;
            save.MaxGiftsStreak = 3;
        });

        // The precision of 2 decimal places lets the fractional income value match.
        Assert.Equal(value, Achievement(achievement).CurrentValue, 2);
        AssertNoExceptions();
    }
}

/// <summary>
/// A player past the city tutorial, on a save the test shapes as if the player had come so far.
/// </summary>
public abstract class MetaTest : GameTest
{
    protected static ScoreSystem Score => PersistentSingleton<ScoreSystem>.Instance;

    /// <summary>
    /// This is read from SaveSystem on every access, so after a restart it is the new run's save.
    /// </summary>
    protected static OnlineSaveData Save => PersistentSingleton<SaveSystem>.Instance.GetLastSave();

    /// <summary>
    /// Boots, then starts again on the save with the city tutorial done and the test's change.
    /// </summary>
    protected void BootPastTutorial(Action<OnlineSaveData> change = null)
    {
        // Booting first gives the game a save of its own. RestartWithSave then applies the change
        // to that save.
        Boot();
        RestartWithSave(save =>
        {
            // Tutorials set to false skips the city tutorial on the next start.
            save.Tutorials = false;
            // A null change is allowed and leaves the save as it is, apart from the tutorial flag.
            change?.Invoke(save);
        });
    }

    /// <summary>
    /// As BootPastTutorial, then into the first city with a tap on the menu.
    /// </summary>
    protected void BootIntoCityWith(Action<OnlineSaveData> change)
    {
        BootPastTutorial(change);
        EnterCity();
    }

    protected static void EnterCity()
    {
        // A tap at the centre of the menu opens the first city. The assertion fails if the
        // Location scene never loads.
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        // The second after the scene loads lets the city's UI come up before the test's presses.
        EngineLoop.RunSeconds(1f);
    }
}

/// <summary>
/// Changes to a save that the meta tests start from: what the player would have done before.
/// </summary>
internal static class MetaSave
{
    /// <summary>
    /// The city's building built up to a level, at a free spot of its field.
    /// </summary>
    public static void Build(OnlineSaveData save, string city, string building, int level, float x = 4f, float y = 4f)
    {
        // Single throws if the save has no location with that name, or has two.
        var location = save.Locations.Single(l => l.Name == city);
        // Any existing entry with the same building name is dropped before the new one is
        // appended, so each building appears once, at the given level and spot.
        location.UserBuildings = location.UserBuildings.Where(b => b.Name != building).Append(new UserBuildingSaveData
        {
            Name = building,
            Level = level,
            Position = new SerializableVector3(x, y, 0f)
        }).ToArray();
    }

    /// <summary>
    /// The city's capital, which gives its crowns: 100 coins earned make 2 crowns, 1000 make 3.
    /// </summary>
    public static void Capital(OnlineSaveData save, string city, double capital)
    {
        // The capital is written as given. The crowns follow from it when the game loads the save.
        save.Locations.Single(l => l.Name == city).Capital = capital;
    }
}
