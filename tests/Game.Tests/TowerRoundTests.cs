using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Enums;
using Events;
using Saves;
using Tower;
using UI;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// A tower round reached as the player reaches it: from a city, through the Play Tower button,
/// with the city tutorial done. The hits and game overs the round raises are recorded.
/// </summary>
public abstract class TowerTest : GameTest
{
    protected readonly List<BlockHitEvent> Hits = new List<BlockHitEvent>();
    protected readonly List<GameOverEvent> GameOvers = new List<GameOverEvent>();

    /// <summary>
    /// Boots, lets the test set up the save (then starts again on it), opens the named city (the
    /// first one by a tap on the menu when null) and its tower.
    /// </summary>
    protected void BootIntoTower(string location = null, Action<OnlineSaveData> setUp = null)
    {
        Boot();
        var saves = PersistentSingleton<SaveSystem>.Instance;
        saves.GetLastSave().Tutorials = false;
        if (setUp != null)
        {
            var save = saves.GetLastSave();
            setUp(save);
            saves.SetLastSave(save);
            Restart();
        }

        if (location == null)
        {
            Input("tap 540 960");
        }
        else
        {
            // What the menu does for an unlocked city.
            PersistentSingleton<SceneSystem>.Instance.LoadLocation(PersistentSingleton<ScoreSystem>.Instance.LocationsList.GetByName(location));
        }

        Assert.True(GameHost.RunUntilScene("Location"));
        EngineLoop.RunSeconds(1f);
        Input("press LocationTabsSystem.LoadTowerScene");
        Assert.True(GameHost.RunUntilScene("Tower"));
        EngineLoop.RunSeconds(1f);
        var events = PersistentSingleton<EventManager>.Instance;
        events.AddListener<BlockHitEvent>(Hits.Add);
        events.AddListener<GameOverEvent>(GameOvers.Add);
    }

    protected static AbstractTowerBuilder Builder => Find<TowerGameSystem>().ActiveBuilder;

    protected static BuildingSettings Settings => Builder.Settings;

    /// <summary>The block on top of the tower.</summary>
    protected static GameObject Top => Field<GameObject>("_prevCube");

    /// <summary>The block that slides.</summary>
    protected static GameObject Moving => Field<GameObject>("_currentCube");

    protected static List<GameObject> Tower => Field<List<GameObject>>("_tower");

    /// <summary>How far the sliding block is off the top block, on the worse axis.</summary>
    protected static float Offset
    {
        get
        {
            var d = Moving.transform.localPosition - Top.transform.localPosition;
            return Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.z));
        }
    }

    protected static T Field<T>(string name)
    {
        return (T) typeof(AbstractTowerBuilder).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Builder);
    }

    /// <summary>
    /// Waits (in finer frames) until the sliding block is off the top by an offset of the given
    /// grade, taps, and lets the block settle; the offset it was tapped at.
    /// </summary>
    protected static float Hit(HitTypes grade)
    {
        var s = Settings;
        var scale = Moving.transform.localScale;
        float small = Mathf.Min(scale.x, scale.z), large = Mathf.Max(scale.x, scale.z);
        Func<float, bool> inWindow;
        switch (grade)
        {
            case HitTypes.Perfect:
                inWindow = d => d < s.PerfectDelta * 0.9f;
                break;
            case HitTypes.Good:
                inWindow = d => d > s.PerfectDelta * 1.05f && d < s.GoodDelta * 0.95f;
                break;
            case HitTypes.Normal:
                inWindow = d => d > s.GoodDelta * 1.5f && d < small * 0.4f;
                break;
            default:
                inWindow = d => d > large * 1.02f;
                break;
        }

        float offset = 0f;
        TapWhen(d => inWindow(offset = d));
        return offset;
    }

    /// <summary>Taps once the sliding block's offset is as asked, and lets the block settle.</summary>
    protected static void TapWhen(Func<float, bool> offset)
    {
        Aim(offset);
        Input("tap 540 960");
        EngineLoop.RunSeconds(0.5f);
    }

    /// <summary>Runs finer frames until the sliding block's offset is as asked.</summary>
    protected static void Aim(Func<float, bool> offset)
    {
        float frame = EngineLoop.FrameTime;
        EngineLoop.FrameTime = frame / 4f;
        try
        {
            Assert.True(EngineLoop.RunUntil(() => offset(Offset), 20f));
        }
        finally
        {
            EngineLoop.FrameTime = frame;
        }
    }

    protected static int Gems => PersistentSingleton<ScoreSystem>.Instance.Gems;

    protected static LocationSaveData City(OnlineSaveData save, string name = "Megapolis")
    {
        return save.Locations.First(l => l.Name == name);
    }

    protected static double Coins(string city = "Megapolis") => PersistentSingleton<ScoreSystem>.Instance.GetCoins(city);
}

/// <summary>
/// Jobs 17-18: a round of each game mode, played with taps.
/// </summary>
public class TowerRoundTests : TowerTest
{
    [Fact]
    public void StackRoundPaysEachHitEndsOnAMissAndKeepsTheBest()
    {
        BootIntoTower();

        // A perfect block is set square on the one below, a good one is left where it landed.
        Hit(HitTypes.Perfect);
        Assert.Equal(0f, Top.transform.localPosition.x, 4);
        float offset = Hit(HitTypes.Good);
        Assert.Equal(offset, Mathf.Abs(Top.transform.localPosition.z), 4);
        Assert.Equal(1f, Top.transform.localScale.z, 4);
        offset = Hit(HitTypes.Normal);
        Assert.Equal(new[] {HitTypes.Perfect, HitTypes.Good, HitTypes.Normal}, Hits.Select(h => h.HitType));
        // The overhang of a normal one is cut off and falls.
        Assert.Equal(1f - offset, Top.transform.localScale.x, 3);
        var piece = Find<FallingBlock>();
        Assert.True(piece.transform.position.y < Top.transform.position.y);
        Assert.Equal("3", Find<TowerPlayUiSystem>().TowerHeightText.text);
        // Perfect 3+0.5x, Good 2+0.3x, Normal 1+0.2x at heights 1, 2, 3, each rounded up.
        Assert.Equal(4 + 3 + 2, Coins());

        Hit(HitTypes.Miss);
        Assert.Single(GameOvers);
        Assert.Equal(GameStates.GameOver, Find<TowerGameSystem>().CurrentState);
        Assert.Equal(3, PersistentSingleton<ScoreSystem>.Instance.GetBestScore("Megapolis"));
        AssertNoExceptions();

        Restart();
        Assert.Equal(3, PersistentSingleton<ScoreSystem>.Instance.GetBestScore("Megapolis"));
        Assert.Equal(9, Coins());
    }

    [Fact]
    public void BlockReduceRoundShrinksTheNextBlockToTheCentre()
    {
        BootIntoTower("Egypt");
        Assert.IsType<FutureBuilder>(Builder);

        Hit(HitTypes.Perfect);
        float offset = Hit(HitTypes.Normal);
        Assert.Equal(HitTypes.Normal, Hits.Last().HitType);
        // Both sides lose the offset and the block moves back over the centre; nothing falls.
        Assert.Equal(new Vector3(1f - offset, Settings.StartSize.y, 1f - offset), Moving.transform.localScale);
        Assert.Equal(0f, Top.transform.localPosition.x, 3);
        Assert.Equal(0f, Top.transform.localPosition.z, 3);
        Assert.Null(Find<FallingBlock>());

        Hit(HitTypes.Miss);
        Assert.Equal(GameStates.GameOver, Find<TowerGameSystem>().CurrentState);
        Assert.Equal(2, PersistentSingleton<ScoreSystem>.Instance.GetBestScore("Egypt"));
        AssertNoExceptions();
    }

    [Fact]
    public void PhysicsRoundDropsBlocksAndEndsWhenTheTowerFalls()
    {
        BootIntoTower("Italy");
        Assert.IsType<CollapsingTowerBuilder>(Builder);

        Aim(d => d < Settings.PerfectDelta * 0.9f);
        Input("tap 540 960");
        // The block is let go above the tower; a tap before it lands is not taken (the new block
        // starts past the edge: it would be a miss).
        var dropped = Top;
        Assert.True(dropped.transform.localPosition.y > Settings.StartSize.y);
        Input("tap 540 960");
        Assert.Single(Hits);
        Assert.Empty(GameOvers);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(Settings.StartSize.y / 2f, dropped.transform.localPosition.y, 3);
        // The next block slides GapY above the landed one.
        float gap = ((CollapsingTowerBuilder) Builder).GapY;
        Assert.Equal(Settings.StartSize.y + gap, Moving.transform.localPosition.y - dropped.transform.localPosition.y, 3);
        Hit(HitTypes.Perfect);
        Assert.Equal(2, Hits.Count);

        // A block set down with its centre past the edge falls off, and the round ends.
        TapWhen(d => d > 0.6f && d < 0.9f);
        Assert.Equal(HitTypes.Normal, Hits.Last().HitType);
        EngineLoop.RunSeconds(1f);
        Assert.Single(GameOvers);
        Assert.Equal(GameStates.GameOver, Find<TowerGameSystem>().CurrentState);
        AssertNoExceptions();
    }
}
