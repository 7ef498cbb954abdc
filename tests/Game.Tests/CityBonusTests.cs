using System;
using ClickBonuses;
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using Saves;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Jobs 15-16: click bonuses on the field, the x2 booster.
/// </summary>
public class CityBonusTests : CityTest
{
    /// <summary>Houses at level 3 collect 6 coins by themselves every 6 s.</summary>
    private static UserBuildingSaveData Houses()
    {
        var houses = Built("Houses", 3, 2, -4);
        houses.CoinsWaitingStartTime = DateTime.UtcNow.ToString("O");
        return houses;
    }

    [Fact]
    public void AClickBonusDropsWhenDueAndATapPaysIt()
    {
        BootIntoCity(save =>
        {
            // One crown, the least for bonuses; no income yet, so the bonus is gems or the tower's.
            City(save).Capital = 10;
            TimeHelper.SetDate(PrefNames.ClickBonusNextSpawnTime, DateTime.UtcNow.AddMinutes(-1));
        });
        var used = Heard<ClickBonusUsedEvent>();
        EngineLoop.RunSeconds(1f);
        var bonus = Find<ClickBonusObject>();
        Assert.NotNull(bonus);

        Input("tap " + ScreenPoint(bonus));
        var e = Assert.Single(used);
        if (e.Bonus.BonusType == Enums.ClickBonuses.Gems)
        {
            Assert.InRange((int) Score.Gems, 1, 3);
        }
        else
        {
            Assert.Equal(Enums.ClickBonuses.TowerX2, e.Bonus.BonusType);
            Assert.True(Score.TowerBonusIsActive("Megapolis"));
        }

        EngineLoop.RunSeconds(1f);
        Assert.Null(Find<ClickBonusObject>());
        // The next one comes in 1 to 3 minutes.
        var next = TimeHelper.GetDate(PrefNames.ClickBonusNextSpawnTime, DateTime.MinValue);
        Assert.InRange(next, DateTime.UtcNow.AddSeconds(50), DateTime.UtcNow.AddMinutes(3));
        AssertNoExceptions();
    }

    /// <summary>The gems of a bonus fly to the counter each from its own point around the bonus.</summary>
    [Fact]
    public void TheGemsOfABonusFlyFromPointsAroundIt()
    {
        BootIntoCity(save => ObscuredPrefs.SetString(PrefNames.ClickBonusUnused, "{\"Type\":1,\"Value\":9}"));
        EngineLoop.RunSeconds(1f);
        var bonus = Find<ClickBonusObject>();
        Vector2 from = bonus.transform.position;
        var animation = Find<UI.LocationTabs.GemsPickAnimation>();
        Vector2 line = (Vector2) animation.TargetPos.position - from;

        Input("tap " + ScreenPoint(bonus));
        EngineLoop.RunSeconds(0.5f);

        var gems = new System.Collections.Generic.List<Vector2>();
        foreach (Transform gem in animation.ObjectsParent)
        {
            if (gem.gameObject.activeSelf)
            {
                gems.Add((Vector2) gem.position - from);
            }
        }

        Assert.Equal(3, gems.Count);
        // Not all on the one path from the bonus to the counter.
        Assert.Contains(gems, g => Mathf.Abs(line.x * g.y - line.y * g.x) / line.magnitude > 1f);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(9, false)]
    [InlineData(10, true)]
    public void ClickBonusesDropFromTheFirstCrown(double capital, bool drops)
    {
        BootIntoCity(save =>
        {
            City(save).Capital = capital;
            TimeHelper.SetDate(PrefNames.ClickBonusNextSpawnTime, DateTime.UtcNow.AddMinutes(-1));
        });
        EngineLoop.RunSeconds(1f);
        Assert.Equal(drops, Find<ClickBonusObject>() != null);
        AssertNoExceptions();
    }

    /// <summary>
    /// A bonus left unpicked comes back as it was; a tap pays it: coins, gems, the tower's coins
    /// multiplied for a time, or an upgrade finished at once.
    /// </summary>
    [Theory]
    [InlineData("{\"Type\":0,\"Value\":120}", 120, 0, 1, false)]
    [InlineData("{\"Type\":1,\"Value\":3}", 0, 3, 1, false)]
    [InlineData("{\"Type\":2,\"Value\":3,\"Duration\":300}", 0, 0, 3, false)]
    [InlineData("{\"Type\":3,\"Building\":\"Bank\"}", 0, 0, 1, true)]
    public void EachKindOfClickBonusPaysItsReward(string kept, double coins, int gems, float tower, bool upgraded)
    {
        BootIntoCity(save =>
        {
            City(save).UserBuildings = new[] {Upgrading("Bank", 1, -2, -2, 10, 0, 8715)};
            ObscuredPrefs.SetString(PrefNames.ClickBonusUnused, kept);
        });
        EngineLoop.RunSeconds(1f);

        Input("tap " + ScreenPoint(Find<ClickBonusObject>()));
        Assert.Equal(coins, Coins());
        Assert.Equal(gems, (int) Score.Gems);
        Assert.Equal(tower > 1, Score.TowerBonusIsActive("Megapolis"));
        Assert.Equal(tower, Score.GetTowerBonusValue("Megapolis"));
        Assert.Equal(upgraded, !Building("Bank").UpgradeComponent.UpgradeInProgress);
        Assert.Equal(upgraded ? 11 : 1, (int) Building("Bank").UpgradeComponent.Level);
        Assert.Equal(string.Empty, ObscuredPrefs.GetString(PrefNames.ClickBonusUnused, string.Empty));
        AssertNoExceptions();
    }

    [Fact]
    public void WhenTheBoosterRunsOutIncomeIsSingleAgain()
    {
        BootIntoCity(save =>
        {
            City(save).UserBuildings = new[] {Houses()};
            // Two hours (a daily gift's), of which 9 s are left.
            save.X2BoosterDurationSeconds = 7200;
            save.X2BoosterUseTime = DateTime.UtcNow.AddSeconds(-7191).ToString("O");
        });
        Assert.True(Score.X2BoosterIsActive);
        EngineLoop.RunSeconds(6.5f);
        Assert.Equal(12, Coins());

        // The booster's clock runs in game time, ahead of the wall clock here.
        EngineLoop.RunSeconds(6f);
        Assert.Equal(12 + 6, Coins());
        AssertNoExceptions();
    }
}
