/*
 * Checks the rules behind a tower round by playing scripted hits and reading the results: streak
 * counts per grade, regrowth of a cut block after a perfect streak, block speed by height, streak
 * and improvement, coin pay with boosters, and where continue is offered and which blocks it
 * keeps. Cities differ in their settings, so several tests run under two cities and compare
 * against Settings rather than fixed sizes.
 */
using System;
using System.Linq;
using Enums;
using Tower;
using UI;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// The rules the tower rounds rest on: grading, streaks, block growth, speed, coins, checkpoints.
/// </summary>
public class TowerRulesTests : TowerTest
{
    [Theory]
    [InlineData("PPP", "1 2 3")]
    [InlineData("PPG", "1 2 1")]
    [InlineData("GGP", "1 2 1")]
    [InlineData("PPN", "1 2 0")]
    [InlineData("NGG", "0 1 2")]
    public void AStreakCountsRepeatsOfOneGrade(string grades, string streaks)
    {
        BootIntoTower();
        foreach (char g in grades)
        {
            // P maps to Perfect, G to Good and any other letter to Normal.
            Hit(g == 'P' ? HitTypes.Perfect : g == 'G' ? HitTypes.Good : HitTypes.Normal);
        }

        // A streak rises while one grade repeats and restarts at 1 when it changes; a Normal hit
        // never starts one, as "NGG" gives 0 1 2 and "PPN" gives 1 2 0.
        Assert.Equal(streaks, string.Join(" ", Hits.Select(h => h.StreakCount)));
        int last = Hits.Last().StreakCount;
        // The text is checked only for a live streak, shown as for example "3x".
        if (last > 0)
        {
            Assert.Equal(last + "x", Find<TowerPlayUiSystem>().StreakCountText.text);
        }

        AssertNoExceptions();
    }

    [Theory]
    [InlineData("Megapolis", 6)]
    [InlineData("Egypt", 3)]
    public void APerfectStreakGrowsACutBlockBack(string city, int perfectsToGrow)
    {
        BootIntoTower(city == "Megapolis" ? null : city);
        // A Normal hit cuts the block, so the next moving block is narrower than 1.
        Hit(HitTypes.Normal);
        float cut = Moving.transform.localScale.x;
        Assert.True(cut < 1f);

        // Runs perfectsToGrow - 1 times without growth; only the last perfect of the run, the 6th
        // in Megapolis or the 3rd in Egypt, adds ExtendSize.
        for (int i = 1; i < perfectsToGrow; i++)
        {
            Hit(HitTypes.Perfect);
            Assert.Equal(cut, Moving.transform.localScale.x, 4);
        }

        Hit(HitTypes.Perfect);

        Assert.Equal(cut + Settings.ExtendSize, Moving.transform.localScale.x, 4);
        // The placed top and the next moving block share the grown scale.
        Assert.Equal(Moving.transform.localScale, Top.transform.localScale);
        // Never past the start size.
        Assert.True(Moving.transform.localScale.z <= Settings.StartSize.z);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("Megapolis", false, 0, 1.53f)]
    [InlineData("Megapolis", false, 2, 1.63f)]
    [InlineData("Italy", true, 0, 0.765f)]
    public void TheBlockSpeedsUpWithHeightAndStreakAndTheImprovementSlowsIt(string city, bool slowdown, int perfects, float speed)
    {
        // The save keeps bought improvements as index ranges: the second one (SlowdownBlocks).
        BootIntoTower(city == "Megapolis" ? null : city, slowdown ? save => City(save, city).ImprovementsRanges = new[] {1, 1} : null);
        for (int i = 0; i < perfects; i++)
        {
            Hit(HitTypes.Perfect);
        }

        var from = Moving.transform.localPosition;
        EngineLoop.RunSeconds(0.2f);
        var moved = (Moving.transform.localPosition - from).magnitude;

        // Distance over 0.2 seconds, so 1.53 gives 0.306 units, to three places.
        Assert.Equal(speed * 0.2f, moved, 3);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(HitTypes.Perfect, false, 1f, 4)]
    [InlineData(HitTypes.Normal, true, 1f, 3)]
    [InlineData(HitTypes.Good, false, 3f, 7)]
    [InlineData(HitTypes.Perfect, true, 3f, 21)]
    public void AHitPaysItsGradesCoinsTimesTheBoosters(HitTypes grade, bool x2, float towerBonus, int coins)
    {
        BootIntoTower(null, save =>
        {
            if (x2)
            {
                // The x2 booster runs for an hour from now.
                save.X2BoosterUseTime = DateTime.UtcNow.ToString("O");
                save.X2BoosterDurationSeconds = 3600;
            }

            if (towerBonus > 1f)
            {
                City(save).TowerBonusEndTime = DateTime.UtcNow.AddHours(1).ToString("O");
                City(save).TowerBonusValue = towerBonus;
            }
        });

        // The first block's coins: the grade's formula at height 1 (Perfect 3.5, Good 2.3,
        // Normal 1.2), times x2 and the tower bonus, rounded up.
        Hit(grade);

        // Traced: Perfect 3.5 rounds up to 4; Normal 1.2 × 2 = 2.4 gives 3; Good 2.3 × 3 = 6.9
        // gives 7; Perfect 3.5 × 2 × 3 = 21.
        Assert.Equal(coins, Coins());
        // The tower bonus is used up by the round.
        Assert.False(PersistentSingleton<ScoreSystem>.Instance.TowerBonusIsActive("Megapolis"));
        AssertNoExceptions();
    }

    [Fact]
    public void ContinueIsNotOfferedBelowACheckpoint()
    {
        BootIntoTower(null, save => save.Gems = 100);
        // Three blocks stay below the checkpoint at height 4, so the miss offers no continue.
        for (int i = 0; i < 3; i++)
        {
            Hit(HitTypes.Perfect);
        }

        Hit(HitTypes.Miss);

        Assert.False(Find<TowerGameOverUiSystem>().ContinueButton.gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void ABlockCutTooSmallEndsTheRoundAndContinueDropsIt()
    {
        BootIntoTower(null, save => save.Gems = 100);
        for (int i = 0; i < 4; i++)
        {
            Hit(HitTypes.Perfect);
        }

        // The tap is timed so the piece left is narrower than MinBlockSize, which the sliver check
        // below confirms.
        TapWhen(d => d > 1f - Settings.MinBlockSize * 0.9f && d < 1f);

        Assert.Single(GameOvers);
        var sliver = Top;
        Assert.True(sliver.transform.localScale.x < Settings.MinBlockSize);
        Assert.DoesNotContain(sliver, Tower);
        // The sliver is not counted: the ground plus four placed blocks.
        Assert.Equal(5, Tower.Count);

        Input("press TowerGameOverUiSystem.ContinueGame");

        // After continue no block under the minimum size is left anywhere in the scene.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<TextureHelper>(), b => b.transform.localScale.x < Settings.MinBlockSize);
        Assert.Equal(5, Tower.Count);
        Assert.True(Tower.All(b => b.activeSelf));
        Hit(HitTypes.Perfect);
        Assert.Equal(6, Tower.Count);
        AssertNoExceptions();
    }

    [Fact]
    public void APhysicsTowerContinuesFromItsStandingBlocks()
    {
        BootIntoTower("Italy", save => save.Gems = 100);
        for (int i = 0; i < 5; i++)
        {
            Hit(HitTypes.Perfect);
        }

        // An offset of 0.6 to 0.9 leaves the block overhanging so it falls; the second lets the
        // fall end the round.
        TapWhen(d => d > 0.6f && d < 0.9f);
        EngineLoop.RunSeconds(1f);
        Assert.Single(GameOvers);
        Assert.True(Find<TowerGameOverUiSystem>().ContinueButton.gameObject.activeSelf);

        Input("press TowerGameOverUiSystem.ContinueGame");

        // The fallen block is gone; the ground and the five placed blocks stand.
        Assert.Equal(6, Tower.Count);
        // Skips the ground and requires every placed block active and above y = 0.
        Assert.True(Tower.Skip(1).All(b => b.activeSelf && b.transform.localPosition.y > 0f));
        Hit(HitTypes.Perfect);
        // Three and a half seconds show the new block stands: no second game over and still in
        // Play.
        EngineLoop.RunSeconds(3.5f);
        Assert.Single(GameOvers);
        Assert.Equal(GameStates.Play, Find<TowerGameSystem>().CurrentState);
        AssertNoExceptions();
    }
}
