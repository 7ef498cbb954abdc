/*
 * Tests the debug views that a debug build puts into the city and tower scenes, and the simulation
 * classes that compute a building's income, costs, modifiers and crowns from the BuidingParams
 * asset. City tests edit the last save and boot into Megapolis with chosen buildings. Simulation
 * tests build SimulateBuilding and SimulateScore objects directly. SimulateModificatorSystem holds
 * the registered modifiers across tests, so each simulation test clears it before and after, in
 * finally.
 */
using System;
using System.Globalization;
using Locations;
using Saves;
using Simulation;
using Tower;
using UI;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Job 35: the debug views a debug build's scenes hold; job 36: the economy simulation, driven
/// with the game's BuidingParams. The build here is a debug one.
/// </summary>
public class ToolsTests : GameTest
{
    public ToolsTests()
    {
        // xUnit builds a new instance for each test, so the variable is set before every Boot.
        Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", "1");
    }

    private static ScoreSystem Score
    {
        get { return PersistentSingleton<ScoreSystem>.Instance; }
    }

    /// <summary>A city whose Megapolis has these buildings built and this capital earned.</summary>
    private void BootIntoCityWith(double capital, params (string Name, int Level, float X)[] buildings)
    {
        Boot();
        var saves = PersistentSingleton<SaveSystem>.Instance;
        // The save is edited and stored back with SetLastSave before BootIntoCity, so the city
        // loads these buildings and this capital.
        var save = saves.GetLastSave();
        save.Tutorials = false;
        // Array.Find returns null when no location is named Megapolis, so the next line would
        // throw.
        var city = Array.Find(save.Locations, l => l.Name == "Megapolis");
        city.Capital = capital;
        city.UserBuildings = Array.ConvertAll(buildings, b => new UserBuildingSaveData
        {
            Name = b.Name,
            Level = b.Level,
            Position = new SerializableVector3(b.X, 4f, 0f),
            // Income starts over when the city opens (a start ahead of the clock is reset).
            CoinsWaitingStartTime = DateTime.UtcNow.AddHours(1).ToString("O")
        });
        saves.SetLastSave(save);
        BootIntoCity();
    }

    private static UserBuilding Building(string name)
    {
        return PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation("Megapolis").Find(b => b.Name == name);
    }

    [Fact]
    public void LocationDebugInfoShowsTheTimeToTheNextCrown()
    {
        BootIntoCityWith(100, ("Houses", 1, 4f));

        var info = Find<LocationDebugInfo>();

        // 100 coins earned make 2 crowns; the third needs 900 more: 0.9 tower rounds of 1000 coins
        // (15 s each), or 2700 s of Houses' 2 coins every 6 s.
        Assert.Equal(0.9.ToFormattedString(), info.NeedTowerGamesText.text);
        Assert.Equal(TimeHelper.FormatTime(13.5), info.TowerGamesTimeText.text);
        Assert.Equal(TimeHelper.FormatTime(2700.0), info.CpsTimeText.text);
        Assert.Equal(VariantLoader.Variant, info.VariantText.text);

        AssertNoExceptions();
    }

    [Fact]
    public void LocationDebugResizesTheGridAndTogglesItsParts()
    {
        BootIntoCityWith(0, ("Houses", 1, 4f));
        var field = Find<Field>();
        float tileSize = field.World.tileSize;
        var debug = Find<LocationDebug>();
        // The field shows the tile size in the current culture. The typed value below uses the
        // invariant one, so the parse must accept it.
        Assert.Equal(tileSize.ToString(CultureInfo.CurrentCulture), debug.SizeInput.text);

        Input("click SizeInput");
        Input("type " + (tileSize * 2).ToString(CultureInfo.InvariantCulture));
        Input("click GridToggle");
        Input("click BackgroundToggle");

        Assert.Equal(tileSize * 2, field.World.tileSize);
        // Doubling the tile size doubles the background's x and y scale and leaves z at 1.
        Assert.Equal(new Vector3(2f, 2f, 1f), field.Background.transform.localScale);
        Assert.False(debug.GridDrawer.gameObject.activeSelf);
        Assert.False(field.Background.gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void TowerDebugInfoShowsARoundsLengthAndCoins()
    {
        BootIntoCityWith(0);
        Input("press LocationTabsSystem.LoadTowerScene");
        Assert.True(GameHost.RunUntilScene("Tower"));
        var info = Find<TowerDebugInfo>();
        EngineLoop.RunSeconds(1f);
        double coins = Score.GetCoins("Megapolis");

        // The tap is repeated every half second until the round ends. RunUntil returning true
        // means the game-over state was reached.
        Assert.True(EngineLoop.RunUntil(() =>
        {
            Input("tap 540 960");
            EngineLoop.RunSeconds(0.5f);
            return Find<TowerGameSystem>().CurrentState == Enums.GameStates.GameOver;
        }));
        EngineLoop.RunSeconds(1f);

        double earned = Score.GetCoins("Megapolis") - coins;
        float length = float.Parse(info.GameLength.text.TrimEnd('s'), CultureInfo.CurrentCulture);
        Assert.True(earned > 0 && length > 1f);
        Assert.Equal(earned.ToFormattedString('.', 2), info.CoinsPerGame.text);
        // The rate is taken at the last coins, over the whole seconds played by then; the 15 s
        // figure follows from it.
        int seconds = (int) Math.Round(earned / double.Parse(info.CoinsPerSec.text, CultureInfo.InvariantCulture));
        // The whole seconds are found back from the shown rate. For example, 30 coins at a rate of
        // 3.00 gives 10 s, which must lie between 1 and the round length rounded up.
        Assert.InRange(seconds, 1, Mathf.CeilToInt(length));
        Assert.Equal((earned / seconds).ToFormattedString('.', 2), info.CoinsPerSec.text);
        Assert.Equal((earned / seconds * 15).ToFormattedString('.', 2), info.Coins15Sec.text);
        AssertNoExceptions();
    }

    [Fact]
    public void TheSimulationComputesWhatTheCityComputesFromTheSameParams()
    {
        BootIntoCityWith(0, ("Houses", 2, 4f), ("Bank", 1, 8f));
        SimulateModificatorSystem.Clear();
        try
        {
            // The README's example: 100 coins buy the Houses two levels, the Bank is built, an
            // hour passes.
            var parameters = LoadParams();
            var houses = new SimulateBuilding("Houses", parameters.GetByName("Houses"));
            var bank = new SimulateBuilding("Bank", parameters.GetByName("Bank"));
            var bankBonus = new SimulateModificator();
            bankBonus.Init(1, bank.Parameters.Modifier, bank.Parameters.ModificatorType, bank, null);
            SimulateModificatorSystem.AddMod(bankBonus);
            var score = new SimulateScore();
            score.AddCoins(100);
            // The Houses are upgraded for as long as the coins cover the next level's cost. The
            // loop ends at level 2 with 24 coins left.
            while (score.Coins >= houses.GetCoinsCostOnNextLevel())
            {
                score.RemoveCoins(houses.GetCoinsCostOnNextLevel());
                houses.Upgrade();
            }

            bank.Upgrade();
            // One hour of the Houses' income adds 2400 coins, which makes the expected 24 + 2400.
            score.AddCoins(houses.Cps * 3600);

            // The city with the same buildings earns and charges the same.
            var live = Building("Houses");
            Assert.Equal(2, houses.Level);
            Assert.Equal(live.PassiveComponent.Cps, houses.Cps, 6);
            // The city's upgrade cost is floored before it is compared, as the simulation gives
            // whole coins.
            Assert.Equal(Math.Floor(live.UpgradeComponent.GetUpgradeCostToNextLevel(DateTime.UtcNow)), houses.GetCoinsCostOnNextLevel());
            Assert.Equal(51, houses.GetUpgradeTimeOnNextLevel());
            Assert.Equal(24 + 2400, score.Coins, 6);
            // Crowns follow the coins earned, not the coins held. 100 + 2400 = 2500 earned is a
            // four-digit total, giving 3 + 2500/10000 = 3.25.
            Assert.Equal(3.25f, score.GetCrowns(), 4);
        }
        finally
        {
            SimulateModificatorSystem.Clear();
        }
    }

    /// <summary>The game's BuidingParams, read from its data bundle as a tool would read it.</summary>
    private static BuildingParams LoadParams()
    {
        // Reading assetBundle from the request waits for the load to finish, so the bundle is
        // ready on return.
        var bundle = AssetBundle.LoadFromFileAsync(System.IO.Path.Combine(Application.streamingAssetsPath, "gamedata")).assetBundle;
        return bundle.LoadAsset<BuildingParams>("BuidingParams");
    }

    /// <summary>A modifier of a building's own kind and formula, with no target when null.</summary>
    private static SimulateModificator ModifierOf(SimulateBuilding source, SimulateBuilding target)
    {
        var mod = new SimulateModificator();
        mod.Init(1, source.Parameters.Modifier, source.Parameters.ModificatorType, source, target);
        // The modifier is added to the shared static system, which is how targets find it, so the
        // callers clear that system in finally.
        SimulateModificatorSystem.AddMod(mod);
        return mod;
    }

    [Theory]
    [InlineData(0, 20.0)]
    [InlineData(1, 13.33)]
    [InlineData(2, 10.0)]
    public void ASimulatedModifierWorksOnItsTargetOnlyOnceItsSourceIsBuilt(int canalLevel, double marketCycle)
    {
        var parameters = LoadParams();
        SimulateModificatorSystem.Clear();
        try
        {
            // The Canal shortens the Market's cycle by 1 + 0.5 per level; the Farm is no target.
            var market = new SimulateBuilding("Market", parameters.GetByName("Market"));
            var farm = new SimulateBuilding("Farm", parameters.GetByName("Farm"));
            var canal = new SimulateBuilding("Canal", parameters.GetByName("Canal"));
            ModifierOf(canal, market);
            // With the Canal unbuilt, the Market keeps its 20 s cycle. Level 1 divides it by 1.5
            // to about 13.33 s and level 2 by 2 to 10 s, while the Farm stays at 12 s.
            for (int i = 0; i < canalLevel; i++)
            {
                canal.Upgrade();
            }

            Assert.Equal(marketCycle, market.GetPassiveTime(), 2);
            Assert.Equal(12.0, farm.GetPassiveTime(), 2);
        }
        finally
        {
            SimulateModificatorSystem.Clear();
        }
    }

    [Fact]
    public void AutoCollectByAModifierNeedsItsSourceBuilt()
    {
        var parameters = LoadParams();
        SimulateModificatorSystem.Clear();
        try
        {
            var market = new SimulateBuilding("Market", parameters.GetByName("Market"));
            var collector = new SimulateBuilding("Collector", new BuidingParameters {ModificatorType = Enums.ModificatorTypes.AutoCollect});
            // A null target here still reaches the Market once the collector is built, and no
            // auto-collect applies before that.
            ModifierOf(collector, null);
            Assert.False(market.AutoCollectWithMods);

            collector.Upgrade();

            Assert.True(market.AutoCollectWithMods);
        }
        finally
        {
            SimulateModificatorSystem.Clear();
        }
    }

    [Theory]
    [InlineData("5", 0.8, 1.1, 10.0, 2.0)]
    [InlineData("5", 0.5, 3.0, 15.0, 3.0)]
    [InlineData("0.5", 1.0, 1.0, 20.0, 20.0)]
    public void IncomeBonusesApplyOnlyTogetherAboveOneAndShortCyclesScaleUp(string cycle, double passiveBonus, double allBonus, double coins, double cps)
    {
        SimulateModificatorSystem.Clear();
        try
        {
            var building = new SimulateBuilding("Mill", new BuidingParameters {PassiveCoins = new Formula("10"), PassiveTime = new Formula(cycle)});
            foreach (var bonus in new[] {(Enums.ModificatorTypes.PassiveCoins, passiveBonus), (Enums.ModificatorTypes.AllCoins, allBonus)})
            {
                var mod = new SimulateModificator();
                // These modifiers have no formula, source or target, so they apply to every
                // building.
                mod.Init(bonus.Item2, null, bonus.Item1, null, null);
                SimulateModificatorSystem.AddMod(mod);
            }

            building.Upgrade();

            Assert.Equal(coins, building.GetPassiveCoins());
            Assert.Equal(cps, building.Cps, 6);
        }
        finally
        {
            SimulateModificatorSystem.Clear();
        }
    }

    [Theory]
    [InlineData(12345, 0, 4.1234f)]
    [InlineData(9, 0, 0.9f)]
    [InlineData(12345, 12000, 4.1234f)]
    public void SimulatedCrownsCountTheCapitalsDigitsAndSpendingKeepsThem(double earned, double spent, float crowns)
    {
        var score = new SimulateScore();

        score.AddCoins(earned);
        score.RemoveCoins(spent);

        Assert.Equal(earned - spent, score.Coins);
        Assert.Equal(crowns, score.GetCrowns(), 4);
    }
}
