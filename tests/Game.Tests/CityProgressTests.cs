using System;
using System.Linq;
using Enums;
using Events;
using Locations;
using Saves;
using UI;
using UI.LocationTabs;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Jobs 12-14: improvements bought with prestige, wonders, prestige and unlocking cities.
/// </summary>
public class CityProgressTests : CityTest
{
    /// <summary>The city hall at level 2 with 10 coins ready to be picked by a tap.</summary>
    private static UserBuildingSaveData HallWithCoinsReady()
    {
        var hall = Built("CityHall", 2, -2, -2);
        hall.CoinsWaitingStartTime = DateTime.UtcNow.AddSeconds(-60).ToString("O");
        return hall;
    }

    private static ImprovementPanel ImprovementPanel(int row)
    {
        return Find<ImprovementsTab>().PanelsList[row];
    }

    private static WonderBuilding Wonder(string name)
    {
        return PersistentSingleton<BuildingsPool>.Instance.GetAllWonders().First(w => w.Name == name);
    }

    [Fact]
    public void AnImprovementBoughtWithPrestigeAppliesItsModifierAndIsKept()
    {
        BootIntoCity(save =>
        {
            City(save).Capital = 10;
            City(save).UserBuildings = new[] {Built("CityHall", 2, -2, -2)};
        });
        var hall = Building("CityHall").PassiveComponent;
        Assert.Equal(10, hall.GetPassiveCoins(DateTime.UtcNow));
        // The tab's button counts the two that one crown can buy while the tab is closed.
        var badge = Find<ImprovementsTab>().CountPanel;
        Assert.Equal("2", badge.CountText.text);

        Input("press LocationTabsSystem.set_CurrentTab Upgrades");
        Assert.Equal("0/3", Find<ImprovementsTab>().ProgressText.text);
        // The first one doubles all the city's coins.
        Input("press ImprovementPanel.ActivateImprovement @Improvement1");
        Assert.Equal(20, hall.GetPassiveCoins(DateTime.UtcNow));
        Assert.Equal("1/3", Find<ImprovementsTab>().ProgressText.text);
        Assert.Equal(ModificatorTypes.PassiveCoins, ImprovementPanel(0).Data.ModType);
        // The next one needs two crowns: its button does not take the press.
        Assert.EndsWith("not interactable", Input("press ImprovementPanel.ActivateImprovement @Improvement2"));
        Assert.Equal("1/3", Find<ImprovementsTab>().ProgressText.text);
        Input("press LocationTabsSystem.set_CurrentTab None");
        Assert.Equal("1", badge.CountText.text);

        Restart();
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        EngineLoop.RunSeconds(1f);
        Assert.Equal(new[] {true, false, false}, City(PersistentSingleton<SaveSystem>.Instance.GetLastSave()).Improvements);
        Assert.Equal(20, Building("CityHall").PassiveComponent.GetPassiveCoins(DateTime.UtcNow));
        AssertNoExceptions();
    }

    /// <summary>
    /// The tab opens at 1 crown (StartPrestige). Each improvement waits for its own prestige
    /// (1, 1, 2), and the one for the city hall's coins also for the city hall to be built.
    /// </summary>
    [Theory]
    [InlineData(9, 2, null)]
    [InlineData(10, 0, new[] {true, false, false})]
    [InlineData(10, 2, new[] {true, true, false})]
    [InlineData(100, 2, new[] {true, true, true})]
    public void ImprovementsWaitForPrestigeAndForTheirBuilding(double capital, int hallLevel, bool[] open)
    {
        BootIntoCity(save =>
        {
            City(save).Capital = capital;
            City(save).UserBuildings = new[] {Built("CityHall", hallLevel, -2, -2)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Upgrades");

        var tab = Find<ImprovementsTab>();
        Assert.Equal(open == null, tab.LockedPanel.gameObject.activeSelf);
        if (open != null)
        {
            Assert.Equal(open, tab.PanelsList.Select(p => p.ActionButton.interactable).ToArray());
        }

        AssertNoExceptions();
    }

    [Fact]
    public void APrestigeThresholdGivesAWonderCardThatBuildsTheWonder()
    {
        BootIntoCity(save =>
        {
            // 0.89 crowns; the first free wonder comes at 1.
            City(save).Capital = 9;
            City(save).UserBuildings = new[] {HallWithCoinsReady()};
        });
        var sky = Wonder("Skyscraper");

        Input("tap " + ScreenPoint(Building("CityHall")));
        EngineLoop.RunSeconds(0.5f);
        // Only the Skyscraper's city is open, so the card is the Skyscraper's.
        Assert.Equal(1, sky.UpgradesUnlocked);
        Assert.Equal(1, (int) Score.NextWonderIndex);
        Assert.Equal(Popups.WonderReceived, Popup);
        Assert.Equal(sky.Icon, Find<MiracleSimplePanel>().Icon.sprite);
        Input("press MainUiSystem.HideCurrentPopup");
        // Once its tooltip has gone, a tap on the side button shows it again, with the next free
        // wonder's crowns.
        EngineLoop.RunSeconds(3.5f);
        Assert.Contains("next free wonder 5% of the way", Input("show"));
        Assert.Equal("pressed GameObject.SetActive for FreeWondersSideButton", Input("press GameObject.SetActive True @FreeWondersSideButton"));
        Assert.Contains("next free wonder at 3 crowns, 5% of the way", Input("show"));

        Input("press LocationTabsSystem.set_CurrentTab Miracles");
        Input("press WonderBuildingButton.OnClick @Skyscraper");
        Input("drag " + ScreenPoint(sky) + " 700 1100");
        Assert.Equal(0, sky.UpgradesUnlocked);
        Assert.True(sky.UpgradeComponent.UpgradeInProgress);
        Assert.Equal("Megapolis", sky.Location.Name);
        EngineLoop.RunSeconds(30.5f);
        Assert.Equal(1, (int) sky.UpgradeComponent.Level);

        // The Pyramid has no card: its button is not taken.
        Input("press LocationTabsSystem.set_CurrentTab Miracles");
        Assert.EndsWith("not interactable", Input("press WonderBuildingButton.OnClick @Pyramid"));
        Assert.Equal(LocationUiStates.Playing, CityUi);
        AssertNoExceptions();
    }

    /// <summary>
    /// A card goes to a wonder of an open city that can still take one: none when the only such
    /// wonder is at its top level.
    /// </summary>
    [Theory]
    [InlineData(4, 1)]
    [InlineData(5, 0)]
    public void AWonderAtItsTopLevelGetsNoCard(int skyscraperLevel, int cards)
    {
        BootIntoCity(save =>
        {
            City(save).Capital = 9;
            City(save).UserBuildings = new[] {HallWithCoinsReady(), Built("Skyscraper", skyscraperLevel, 2, -4)};
        });
        var cardsGiven = Heard<NewWonderEvent>();

        Input("tap " + ScreenPoint(Building("CityHall")));
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(cards, Wonder("Skyscraper").UpgradesUnlocked);
        Assert.Equal(cards, cardsGiven.Count);
        Assert.Equal(cards > 0 ? Popups.WonderReceived : Popups.None, Popup);
        AssertNoExceptions();
    }

    [Fact]
    public void WorkersBuildAWonderLevelForGemsThatCostMoreEachTimeToday()
    {
        BootIntoCity(save =>
        {
            save.Gems = 200;
            City(save).UserBuildings = new[] {Built("Skyscraper", 1, 2, -4)};
            // The workers come with three crowns.
            City(save).Capital = 1000;
        });
        var sky = Wonder("Skyscraper");
        // The workers' side button slides in a moment after the city opens.
        Input("wait 2");
        Input("press LocationUiSystem.ShowWorkersPanel");
        Assert.Equal(LocationUiStates.Workers, CityUi);

        // 50*x gems for the x-th level bought today.
        Input("click Skyscraper");
        Assert.Equal(2, (int) sky.UpgradeComponent.Level);
        Assert.Equal(150, (int) Score.Gems);
        Input("click Skyscraper");
        Assert.Equal(3, (int) sky.UpgradeComponent.Level);
        Assert.Equal(50, (int) Score.Gems);
        Assert.Equal(150, Assets.Scripts.UI.LocationTabs.WorkerWonderPanel.GetGemsCost(sky));

        Input("click Skyscraper");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(3, (int) sky.UpgradeComponent.Level);
        Assert.Equal(Popups.NeedMoney, Popup);
        AssertNoExceptions();
    }

    [Fact]
    public void CoinsRaiseCrownsAndCrossingAnUnlockPriceLeadsToTheNewCity()
    {
        BootIntoCity(save =>
        {
            // 1.89 crowns, past the first free wonder; Egypt opens at 2.
            City(save).Capital = 90;
            City(save).Coins = 100;
            save.NextWonderIndex = 1;
            City(save).UserBuildings = new[] {HallWithCoinsReady()};
        });

        Input("tap " + ScreenPoint(Building("CityHall")));
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(100, Score.GetCapital("Megapolis"));
        Assert.Equal(2f, Score.GetCrowns("Megapolis"));
        Assert.True(Score.LocationsList.GetByName("Egypt").Unlocked);
        Assert.Equal(Popups.CityUnlocked, Popup);

        Input("press CityUnlockPopup.BackToLocations");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(MenuScreens.Locations, PersistentSingleton<MainUiSystem>.Instance.CurrentScreen);
        Assert.Equal(1, Find<MainMenuSystem>().LocationScroller.CurrentIndex);

        // Back in the city, spending takes coins, not crowns.
        Input("swipe 300 960 800 960");
        EngineLoop.RunSeconds(1f);
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        EngineLoop.RunSeconds(1f);
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @CityHall");
        Assert.Equal(70, Coins());
        Assert.Equal(2f, Score.GetCrowns("Megapolis"));
        AssertNoExceptions();
    }
}
