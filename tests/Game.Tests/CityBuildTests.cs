using System;
using System.Collections.Generic;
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
/// A city opened from a save shaped by the test: the game is started, its save changed as if that
/// had come about while the game was closed, and the first city opened with a tap, as the player
/// does. The city tutorial is done and the later tutorials are seen, so no tutorial holds a tap.
/// </summary>
public abstract class CityTest : GameTest
{
    protected void BootIntoCity(Action<OnlineSaveData> change)
    {
        Boot();
        RestartWithSave(save =>
        {
            save.Tutorials = false;
            save.TutorialScreens = new[] {"BonusesTutorial", "PassiveTutorial"};
            change(save);
        });
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        EngineLoop.RunSeconds(1f);
    }

    protected static LocationSaveData City(OnlineSaveData save, string name = "Megapolis")
    {
        return save.Locations.First(l => l.Name == name);
    }

    /// <summary>A building as the save keeps it, standing on the given tile.</summary>
    protected static UserBuildingSaveData Built(string name, int level, float x, float y)
    {
        return new UserBuildingSaveData {Name = name, Level = level, Position = new SerializableVector3(x, y, 0)};
    }

    /// <summary>A building whose upgrade of the given levels began the given seconds ago.</summary>
    protected static UserBuildingSaveData Upgrading(string name, int level, float x, float y, int levels, double startedAgo, double duration)
    {
        var building = Built(name, level, x, y);
        var start = DateTime.UtcNow.AddSeconds(-startedAgo);
        building.UpgradeInProgress = true;
        building.UpgradeLevels = levels;
        building.UpgradeStartDate = start.ToString("O");
        building.UpgradeEndDate = start.AddSeconds(duration).ToString("O");
        return building;
    }

    protected static UserBuilding Building(string name)
    {
        return PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins().First(b => b.Name == name);
    }

    /// <summary>Where the player sees a building on the screen.</summary>
    protected static string ScreenPoint(Component building)
    {
        var p = Camera.main.WorldToScreenPoint(building.transform.position);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    protected static ScoreSystem Score => PersistentSingleton<ScoreSystem>.Instance;

    protected static double Coins(string city = "Megapolis") => Score.GetCoins(city);

    protected static LocationUiStates CityUi => Find<LocationUiSystem>().State.CurrentState;

    protected static Popups Popup => PersistentSingleton<MainUiSystem>.Instance.CurrentPopup;

    /// <summary>The events of a kind that the game raises from now on.</summary>
    protected static List<T> Heard<T>() where T : IGameEvent
    {
        var heard = new List<T>();
        PersistentSingleton<EventManager>.Instance.AddListener<T>(e => heard.Add(e));
        return heard;
    }

    /// <summary>The panel of the buildings tab that shows the building.</summary>
    protected static BuildingPanel Panel(string building)
    {
        return UnityEngine.Object.FindObjectsOfType<BuildingPanel>().First(p => !(p is PopupBuildingPanel) && p.GetBuilding()?.Name == building);
    }
}

/// <summary>
/// Jobs 7-10: build, move, upgrade with coins, finish an upgrade now.
/// </summary>
public class CityBuildTests : CityTest
{
    [Fact]
    public void ANewBuildingIsPlacedPaidForAndBuiltToLevel1()
    {
        BootIntoCity(save => City(save).Coins = 1000);

        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @Houses");
        Assert.Equal(LocationUiStates.Moving, CityUi);
        Input("drag " + ScreenPoint(Building("Houses")) + " 540 900");

        var houses = Building("Houses").UpgradeComponent;
        Assert.Equal(LocationUiStates.Playing, CityUi);
        Assert.Equal(new Vector3(-2, -2, 0), Building("Houses").IsoObject.position);
        // 20*x^1.5 coins and 10*x^1.5 seconds for level 1.
        Assert.Equal(980, Coins());
        Assert.True(houses.UpgradeInProgress);
        Assert.Equal(10, houses.UpgradeTime, 1);
        Assert.Equal(0, (int) houses.Level);
        EngineLoop.RunSeconds(10.5f);
        Assert.Equal(1, (int) houses.Level);
        Assert.False(houses.UpgradeInProgress);
        AssertNoExceptions();
    }

    /// <summary>
    /// After the game stalls, game time does not run ahead to catch up: a building placed then is
    /// done by its timer no sooner than by its end date.
    /// </summary>
    [Fact]
    public void AfterAStallABuildIsDoneByItsTimerNoSoonerThanByTheClock()
    {
        BootIntoCity(save => { });
        EngineLoop.PaceToWallClock = true;
        EngineLoop.Frame();
        System.Threading.Thread.Sleep(3000);

        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @CityHall");
        Input("drag " + ScreenPoint(Building("CityHall")) + " 540 900");
        var hall = Building("CityHall").UpgradeComponent;
        Assert.True(EngineLoop.RunUntil(() => hall.Level == 1, 10f));
        // To within the work of the frame that placed it.
        Assert.Equal(1, hall.GetLevel(DateTime.UtcNow.AddSeconds(0.5)));
        AssertNoExceptions();
    }

    [Fact]
    public void ADropOnATakenSpotSnapsBackAndCancelParksTheNewBuildingUnpaid()
    {
        BootIntoCity(save =>
        {
            City(save).Coins = 1000;
            City(save).UserBuildings = new[] {Built("CityHall", 2, -2, -2)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @Houses");
        var houses = Building("Houses");
        var picked = houses.IsoObject.position;

        Input("drag " + ScreenPoint(houses) + " " + ScreenPoint(Building("CityHall")));
        Assert.Equal(picked, houses.IsoObject.position);
        Assert.Equal(LocationUiStates.Moving, CityUi);
        Assert.Equal(Find<FieldEditor>().BadPositionColor, houses.Renderer.color);

        Input("press LocationUiSystem.ClosePopup");
        Assert.Equal(LocationUiStates.Playing, CityUi);
        Assert.Equal(new Vector3(-100, -100, 0), houses.IsoObject.position);
        Assert.False(houses.UpgradeComponent.UpgradeInProgress);
        Assert.Equal(1000, Coins());
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(19, false)]
    [InlineData(20, true)]
    public void TheBuildButtonTakesInputOnlyWithTheCoinsForLevel1(double coins, bool enough)
    {
        BootIntoCity(save => City(save).Coins = coins);
        Input("press LocationTabsSystem.set_CurrentTab Build");

        var button = Panel("Houses").UpgradeButton;
        Assert.Equal(enough, button.GetComponent<UnityEngine.UI.Button>().interactable);
        Assert.Equal(enough ? new Color(0.83137256f, 0.33333334f, 0f, 1f) : new Color(0.3019608f, 0.3019608f, 0.3019608f, 1f), button.Background.color);
        Input("press BuildingPanelButton.OnClick @Houses");
        Assert.Equal(enough ? LocationUiStates.Moving : LocationUiStates.Playing, CityUi);
        AssertNoExceptions();
    }

    [Fact]
    public void ABuildingMovesToTheDropAndACancelledMoveStaysWhereItWas()
    {
        BootIntoCity(save => City(save).UserBuildings = new[] {Built("CityHall", 2, -2, -2), Built("Bank", 1, 2, -4)});
        var hall = Building("CityHall");

        Input("tap " + ScreenPoint(hall));
        Assert.Equal(LocationUiStates.Popup, CityUi);
        Input("press LocationUiSystem.MoveBuilding");
        Assert.Equal(LocationUiStates.Moving, CityUi);
        // The bottom menu with its tabs is gone while the building moves.
        Input("wait 0.5");
        Assert.StartsWith("no live button", Input("press LocationTabsSystem.set_CurrentTab Build"));
        Input("drag " + ScreenPoint(hall) + " 300 1000");
        Assert.Equal(LocationUiStates.Playing, CityUi);
        var moved = hall.IsoObject.position;
        Assert.NotEqual(new Vector3(-2, -2, 0), moved);
        // The move is saved at once.
        Assert.Equal(moved.x, City(PersistentSingleton<SaveSystem>.Instance.GetLastSave()).UserBuildings.First(b => b.Name == "CityHall").Position.x);

        Input("tap " + ScreenPoint(hall));
        Input("press LocationUiSystem.MoveBuilding");
        Input("drag " + ScreenPoint(hall) + " " + ScreenPoint(Building("Bank")));
        Input("press LocationUiSystem.ClosePopup");
        Assert.Equal(LocationUiStates.Playing, CityUi);
        Assert.Equal(moved, hall.IsoObject.position);
        Assert.Equal(2, (int) hall.UpgradeComponent.Level);
        AssertNoExceptions();
    }

    [Fact]
    public void LeavingTheGameMidDragCancelsTheMoveAndTheNextMoveWaitsForItsOwnDrag()
    {
        BootIntoCity(save => City(save).UserBuildings = new[] {Built("CityHall", 2, -2, -2)});
        var hall = Building("CityHall");
        Input("tap " + ScreenPoint(hall));
        Input("press LocationUiSystem.MoveBuilding");
        // The finger holds the building when the player leaves the game, and is lifted after.
        var point = Camera.main.WorldToScreenPoint(hall.transform.position);
        Lean.Touch.LeanTouch.SimulateDown(point);
        EngineLoop.RunFrames(2);
        Input("background");
        Input("foreground");
        Lean.Touch.LeanTouch.SimulateUp();
        EngineLoop.RunFrames(2);
        Assert.Equal(LocationUiStates.Playing, CityUi);

        Input("tap " + ScreenPoint(hall));
        Input("press LocationUiSystem.MoveBuilding");
        Input("tap 300 1000");
        Assert.Equal(LocationUiStates.Moving, CityUi);
        Assert.Equal(new Vector3(-2, -2, 0), hall.IsoObject.position);
        AssertNoExceptions();
    }

    /// <summary>A building that names no building takes its object's name, already as it wakes.</summary>
    [Fact]
    public void ABuildingWithoutANameIsTheBuildingItsObjectNames()
    {
        BootIntoCity(save => { });
        var building = new GameObject("Houses").AddComponent<UserBuilding>();

        Assert.Equal(BonusType.PassiveIncome, building.BonusType);
        Assert.NotNull(building.PassiveComponent);
        Assert.Equal("Houses", building.Name);
        AssertNoExceptions();
    }

    /// <summary>
    /// A spawner on the field walks one object at a time along its path, each one's end starting
    /// the next wait; one spawned by a direct call starts no second chain.
    /// </summary>
    [Fact]
    public void TheFieldsSpawnerKeepsOneWalkerAtATimeBesideADirectSpawn()
    {
        BootIntoCity(save => { });
        var walker = new GameObject("Walker");
        walker.AddComponent<IsoTools.IsoObject>();
        new GameObject("Sprite").AddComponent<SpriteRenderer>().transform.SetParent(walker.transform);
        var host = new GameObject("Spawner");
        host.SetActive(false);
        var spawner = host.AddComponent<IsoSpawner>();
        spawner.ObjectsForSpawn = new[] {walker};
        // A walk of 1 s after a wait of 0.5 s.
        spawner.TimeBetweenSpawn = new Vector2(0.5f, 0.5f);
        spawner.Speed = new Vector2(5, 5);
        spawner.Paths = new[] {new IsoSpawner.Waypoint {StartPos = Vector2.zero, EndPos = new Vector2(3, 4)}};
        host.SetActive(true);
        spawner.SpawnRandom();
        EngineLoop.RunSeconds(1.2f);

        int most = 0;
        for (int i = 0; i < 40; i++)
        {
            EngineLoop.RunSeconds(0.1f);
            most = Math.Max(most, UnityEngine.Object.FindObjectsOfType<IsoTools.IsoObject>().Count(o => o.name.StartsWith("Walker(")));
        }

        Assert.Equal(1, most);
        AssertNoExceptions();
    }

    [Fact]
    public void AnUpgradeChargesItsCostAndRaisesTheLevelWhenItsTimeIsUp()
    {
        BootIntoCity(save =>
        {
            City(save).Coins = 1000;
            City(save).UserBuildings = new[] {Built("CityHall", 2, -2, -2)};
        });
        var completed = Heard<BuildingUpgradeCompleteEvent>();
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @CityHall");

        var hall = Building("CityHall").UpgradeComponent;
        // 10*(x-1)^2 coins and 5*x^1.5 seconds (25.98, whole seconds) for level 3.
        Assert.Equal(960, Coins());
        Assert.Equal(25, hall.UpgradeTime, 1);
        Assert.Equal(2, (int) hall.Level);
        EngineLoop.RunSeconds(25.5f);
        Assert.Equal(3, (int) hall.Level);
        var e = Assert.Single(completed);
        Assert.Equal(2, e.LevelOld);
        Assert.Equal(3, e.LevelNew);
        AssertNoExceptions();
    }

    /// <summary>
    /// The multiplier switch goes x1, x10, x100, max and round; the button's run follows it: from
    /// level 2 of the city hall (10*(x-1)^2 a level, at most level 100).
    /// </summary>
    [Theory]
    [InlineData(1, 10000, 10, 5050)]
    [InlineData(2, 4000000, 98, 3283490)]
    [InlineData(3, 10000, 12, 8180)]
    [InlineData(4, 10000, 1, 40)]
    public void TheMultiplierSwitchSetsTheLevelsOfTheRun(int switches, double coins, int levels, double cost)
    {
        BootIntoCity(save =>
        {
            City(save).Coins = coins;
            City(save).UserBuildings = new[] {Built("CityHall", 2, -2, -2)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        for (int i = 0; i < switches; i++)
        {
            Input("press BuildingsTab.SwitchMultiplier");
        }

        Input("press BuildingPanelButton.OnClick @CityHall");
        var hall = Building("CityHall").UpgradeComponent;
        Assert.Equal(levels, hall.UpgradeLevels);
        Assert.Equal(coins - cost, Coins());
        AssertNoExceptions();
    }

    /// <summary>
    /// The next level of the city hall from level 2 (40 coins, 25.98 s) under the modifiers of
    /// the city: a bought cost improvement (x2) halves the price, a built Skyscraper (upgrade time
    /// 1+0.1*level) shortens the time.
    /// </summary>
    [Theory]
    [InlineData(false, 0, 40, 25)]
    [InlineData(true, 0, 20, 25)]
    [InlineData(false, 2, 40, 21)]
    public void ModifiersOfTheCityDivideTheCostAndTheTime(bool costImprovement, int skyscraper, double cost, int seconds)
    {
        BootIntoCity(save =>
        {
            City(save).Coins = 1000;
            var buildings = new List<UserBuildingSaveData> {Built("CityHall", 2, -2, -2)};
            if (skyscraper > 0)
            {
                buildings.Add(Built("Skyscraper", skyscraper, 2, -4));
            }

            City(save).UserBuildings = buildings.ToArray();
            if (costImprovement)
            {
                City(save).ImprovementsRanges = new[] {2, 2};
            }
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @CityHall");

        var hall = Building("CityHall").UpgradeComponent;
        Assert.Equal(1000 - cost, Coins());
        Assert.Equal(seconds, hall.UpgradeTime, 1);
        AssertNoExceptions();
    }

    [Fact]
    public void TheTopLevelEndsTheRunAndTheButtonShowsMax()
    {
        BootIntoCity(save =>
        {
            save.Gems = 100;
            City(save).Coins = 1000000;
            City(save).UserBuildings = new[] {Built("CityHall", 95, -2, -2)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingsTab.SwitchMultiplier");
        Input("press BuildingPanelButton.OnClick @CityHall");

        // Five levels are left below 100: 10*(95^2+...+99^2) coins.
        var hall = Building("CityHall").UpgradeComponent;
        Assert.Equal(5, hall.UpgradeLevels);
        Assert.Equal(1000000 - 10 * (95 * 95 + 96 * 96 + 97 * 97 + 98 * 98 + 99 * 99), Coins());
        Input("press BuildingPanelButton.OnClick @CityHall");
        Assert.Equal(100, (int) hall.Level);
        Assert.True(Panel("CityHall").UpgradeButton.MaxLvlText.gameObject.activeSelf);
        Input("press BuildingPanelButton.OnClick @CityHall");
        Assert.False(hall.UpgradeInProgress);
        AssertNoExceptions();
    }

    [Fact]
    public void GemsFinishARunningUpgradeAtOnce()
    {
        BootIntoCity(save =>
        {
            save.Gems = 10;
            City(save).Coins = 1000;
            City(save).UserBuildings = new[] {Built("Bank", 1, 2, -4)};
        });
        var forced = Heard<BuildingForceUpgradeEvent>();
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @Bank");
        var bank = Building("Bank").UpgradeComponent;
        Assert.True(bank.UpgradeInProgress);

        // 90*2^1.2 = 206 s, of which 60 are free: ceil(20*(206/3600)^0.75) gems.
        Input("press BuildingPanelButton.OnClick @Bank");
        Assert.Equal(7, (int) Score.Gems);
        Assert.Equal(2, (int) bank.Level);
        Assert.False(bank.UpgradeInProgress);
        Assert.Equal(3, Assert.Single(forced).GemsCount);
        AssertNoExceptions();
    }

    /// <summary>
    /// Ten levels of the bank (8715 s, 600 of them free) cost gems in proportion to the time left
    /// past the free part, rounded up: ceil(38.83 * (left - 600) / 8115); nothing in the free part.
    /// </summary>
    [Theory]
    [InlineData(0, 39)]
    [InlineData(4357, 18)]
    [InlineData(8200, 0)]
    public void TheGemPriceFollowsTheTimeLeft(double startedAgo, int gems)
    {
        BootIntoCity(save =>
        {
            save.Gems = 100;
            City(save).UserBuildings = new[] {Upgrading("Bank", 1, 2, -4, 10, startedAgo, 8715)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingPanelButton.OnClick @Bank");

        Assert.Equal(100 - gems, (int) Score.Gems);
        Assert.Equal(11, (int) Building("Bank").UpgradeComponent.Level);
        AssertNoExceptions();
    }

    /// <summary>
    /// Short of gems, the store item offered is the one that covers the shortfall most closely,
    /// or the largest when none covers it (small 50, medium 150, large 500 gems). The run is 99
    /// levels of the bank, 1401 gems.
    /// </summary>
    [Theory]
    [InlineData(1300, "gems_medium")]
    public void ShortOfGemsTheNeedMoneyPopupOffersTheClosestItem(int gems, string item)
    {
        BootIntoCity(save =>
        {
            save.Gems = gems;
            City(save).Coins = 1e9;
            City(save).UserBuildings = new[] {Built("Bank", 1, 2, -4)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        Input("press BuildingsTab.SwitchMultiplier");
        Input("press BuildingsTab.SwitchMultiplier");
        Input("press BuildingPanelButton.OnClick @Bank");
        Assert.Equal(1401, Building("Bank").UpgradeComponent.GetGemsCost());

        Input("press BuildingPanelButton.OnClick @Bank");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(Popups.NeedMoney, Popup);
        Assert.Equal(item, NeedMoneyPopup.Instance.BuyButton.BuyItem.SystemName);
        Assert.Equal(gems, (int) Score.Gems);
        Assert.True(Building("Bank").UpgradeComponent.UpgradeInProgress);
        AssertNoExceptions();
    }

    /// <summary>
    /// The popup's video finishes an upgrade that would cost at most DontWaitGemsLimit (5) gems
    /// for free; a dearer one gets double speed: its end moves to half its time.
    /// </summary>
    [Theory]
    [InlineData(1, false)]
    [InlineData(10, true)]
    public void TheVideoFinishesACheapUpgradeAndSpeedsUpADearOne(int levels, bool doubleSpeed)
    {
        BootIntoCity(save =>
        {
            City(save).Coins = 1e6;
            City(save).UserBuildings = new[] {Built("Bank", 1, 2, -4)};
        });
        Input("press LocationTabsSystem.set_CurrentTab Build");
        if (levels == 10)
        {
            Input("press BuildingsTab.SwitchMultiplier");
        }

        Input("press BuildingPanelButton.OnClick @Bank");
        Input("press LocationTabsSystem.set_CurrentTab None");
        var bank = Building("Bank").UpgradeComponent;
        double time = bank.UpgradeTime;
        Input("tap " + ScreenPoint(Building("Bank")));
        Assert.Equal(LocationUiStates.Popup, CityUi);
        Assert.True(Find<PopupBuildingPanel>().VideoAdButton.gameObject.activeSelf);

        Input("press PopupBuildingPanel.VideoAdForceComplete");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(0, (int) Score.Gems);
        Assert.Equal(doubleSpeed, (bool) bank.UpgradeInProgress);
        Assert.Equal(doubleSpeed, bank.X2Speed);
        Assert.Equal(doubleSpeed ? 1 : 1 + levels, (int) bank.Level);
        if (doubleSpeed)
        {
            Assert.Equal(time / 2, bank.UpgradeTime, 1);
        }

        AssertNoExceptions();
    }
}
