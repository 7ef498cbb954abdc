/*
 * Drives a tower round into game over and checks what the player can do there: take back the top
 * block or continue from a checkpoint for gems, land on the need-money popup when gems run short,
 * replay with a tap, buy boosters, watch a video for gems, or leave for the city, the store or
 * another tower. Each test boots a tower with an optional save tweak, places blocks with Hit,
 * forces a loss with Lose, then feeds named inputs and runs the engine loop before asserting on
 * the panel, the gems, the tower and the game state.
 */
using System.Linq;
using Enums;
using Saves;
using Tower;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;

/// <summary>
/// Jobs 19-20: undo and continue for gems, and the game over screen.
/// </summary>
public class TowerGameOverTests : TowerTest
{
    /// <summary>
    /// Looked up afresh on every access, so no reference is held across the replays and scene loads
    /// some tests cause.
    /// </summary>
    private static TowerGameOverUiSystem Panel => Find<TowerGameOverUiSystem>();

    private void Lose()
    {
        Hit(HitTypes.Miss);
        // The half second lets the miss play out; asserting GameOver here means every caller
        // starts from a confirmed game over.
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(GameStates.GameOver, Find<TowerGameSystem>().CurrentState);
    }

    [Fact]
    public void UndoTakesTheTopBlockBackForGems()
    {
        // With 100 gems the undo can be paid; the drop to 95 below shows it costs 5.
        BootIntoTower(null, save => save.Gems = 100);
        Hit(HitTypes.Perfect);
        Hit(HitTypes.Good);
        var hud = Find<TowerPlayUiSystem>();
        Assert.True(hud.UndoBtn.gameObject.activeSelf);

        // Two hits left three blocks counting the ground; undo takes the last, leaving a count of
        // 2 and a height text of 1.
        Input("press TowerPlayUiSystem.UndoBlock");

        Assert.Equal(2, Tower.Count);
        Assert.Equal(95, Gems);
        Assert.Equal("1", hud.TowerHeightText.text);
        // The next block slides right on the block below the one taken back.
        Assert.Equal(Top.transform.localPosition.y + Settings.StartSize.y, Moving.transform.localPosition.y, 4);
        // A hit after the undo brings the count back to 3, so play goes on normally from the
        // shorter tower.
        Hit(HitTypes.Perfect);
        Assert.Equal(3, Tower.Count);
        AssertNoExceptions();
    }

    [Fact]
    public void ContinueGoesBackToTheCheckpointForGems()
    {
        BootIntoTower(null, save => save.Gems = 100);
        // Six perfects reach height 6, past the checkpoint at height 4 that continue returns to.
        for (int i = 0; i < 6; i++)
        {
            Hit(HitTypes.Perfect);
        }

        Lose();
        Assert.True(Panel.ContinueButton.gameObject.activeSelf);
        // The price shown is 10, the same amount taken from the 100 gems below.
        Assert.Equal("10", Panel.ContinuePrice.Count.text);

        Input("press TowerGameOverUiSystem.ContinueGame");
        // The second lets the return to the checkpoint finish before the state is read.
        EngineLoop.RunSeconds(1f);

        Assert.Equal(GameStates.Play, Find<TowerGameSystem>().CurrentState);
        Assert.Equal(5, Tower.Count);
        Assert.Equal(90, Gems);
        // A count of 5 with a height of 4: Tower.Count includes the ground block.
        Assert.Equal("4", Find<TowerPlayUiSystem>().TowerHeightText.text);
        Assert.False(Panel.MainGroup.gameObject.activeSelf);
        Hit(HitTypes.Perfect);
        Assert.Equal(6, Tower.Count);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("TowerPlayUiSystem.UndoBlock", false)]
    [InlineData("TowerGameOverUiSystem.ContinueGame", true)]
    public void ShortOfGemsTheStoreIsOffered(string handler, bool afterGameOver)
    {
        // Three gems is below both the undo price of 5 and the continue price of 10.
        BootIntoTower(null, save => save.Gems = 3);
        // Continue is offered from a checkpoint, four blocks up.
        int hits = afterGameOver ? 4 : 1;
        for (int i = 0; i < hits; i++)
        {
            Hit(HitTypes.Perfect);
        }

        if (afterGameOver)
        {
            Lose();
        }

        // Short of gems, the handler opens NeedMoney instead of spending anything.
        Input("press " + handler);

        Assert.Equal(Popups.NeedMoney, Find<MainUiSystem>().CurrentPopup);
        var costs = Find<TowerPlayUiSystem>().ActionsCost;
        // The expected offer is the store item GetClosestToPrice picks for the 3 gems held and the
        // action's cost, read from ActionsCost rather than written as a number.
        var offer = PersistentSingleton<ScoreSystem>.Instance.StoreItemsList.GetClosestToPrice(3, afterGameOver ? costs.Continue : costs.Undo);
        Assert.Same(offer, Find<NeedMoneyPopup>().BuyPanel.Item);
        // hits + 1 is the ground plus the placed blocks, so nothing was taken off the tower and no
        // gems were spent.
        Assert.Equal(hits + 1, Tower.Count);
        Assert.Equal(3, Gems);
        AssertNoExceptions();
    }

    [Fact]
    public void GameOverScreenShowsTheRoundAndATapReplays()
    {
        BootIntoTower();
        Hit(HitTypes.Perfect);
        Lose();

        Assert.True(Panel.MainGroup.gameObject.activeSelf);
        Assert.Equal(1f, Panel.MainGroup.alpha);
        Assert.Contains(Panel.TipText.text, Panel.GameOverTips.Tips);
        // One block is below the first checkpoint, so continue is hidden.
        Assert.False(Panel.ContinueButton.gameObject.activeSelf);
        // The same prices, 20 and 15, are charged in BoostersAtGameOverAreBoughtWithGems.
        Assert.Equal("20", Panel.X2BoosterPrice.Count.text);
        Assert.Equal("15", Panel.MoneyRainPrice.Count.text);
        Assert.True(Find<TowerPlayUiSystem>().BestScoreText.gameObject.activeSelf);

        Input("tap 540 960");
        // RunUntil waits up to five seconds for the replay to reach Play; the assertion fails if
        // it never does.
        Assert.True(EngineLoop.RunUntil(() => Find<TowerGameSystem>().CurrentState == GameStates.Play, 5f));
        EngineLoop.RunSeconds(1f);

        Assert.Equal(GameStates.Play, Find<TowerGameSystem>().CurrentState);
        // The new round starts with only the ground block.
        Assert.Single(Tower);
        Assert.False(Panel.MainGroup.gameObject.activeSelf);
        Hit(HitTypes.Perfect);
        Assert.Equal(2, Hits.Count);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(0, 0, true, 5)]
    [InlineData(3, 10, false, 2)]
    [InlineData(3, 400, true, 5)]
    public void ATipShowsEveryFewGamesOrMinutes(int gamesToNextTip, int secondsSinceLastTip, bool shown, int gamesLeft)
    {
        BootIntoTower();
        // Rule shown by the data: with the counter at 0, or with 400 seconds since the last tip, a
        // tip shows and the counter resets to 5; at 3 with only 10 seconds passed, no tip shows
        // and the counter drops to 2.
        PlayerPrefs.SetInt(PrefNames.GamesToNextTip, gamesToNextTip);
        // Zero seconds leaves LastTipShow unset.
        if (secondsSinceLastTip > 0)
        {
            TimeHelper.SetDate(PrefNames.LastTipShow, System.DateTime.UtcNow.AddSeconds(-secondsSinceLastTip));
        }

        Lose();

        Assert.Equal(shown, Panel.TipGroup.gameObject.activeSelf);
        Assert.Equal(gamesLeft, PlayerPrefs.GetInt(PrefNames.GamesToNextTip, -1));
        AssertNoExceptions();
    }

    [Fact]
    public void BoostersAtGameOverAreBoughtWithGems()
    {
        BootIntoTower(null, save =>
        {
            save.Gems = 100;
            // A level 1 Houses building gives the city income, which the money rain pays out of.
            City(save).UserBuildings = new[] {new UserBuildingSaveData {Name = "Houses", Level = 1, Position = new SerializableVector3(2, -4, 0)}};
        });
        var score = PersistentSingleton<ScoreSystem>.Instance;
        Hit(HitTypes.Perfect);
        Lose();
        // The boosters slide in on a press.
        Input("press TowerGameOverUiSystem.ToogleBoosters");
        Assert.True(Panel.X2BoosterButton.gameObject.activeSelf);
        Assert.True(Panel.MoneyRainButton.gameObject.activeSelf);
        Assert.True(Panel.MoneyRainButton.GetComponent<Button>().interactable);

        Input("press TowerGameOverUiSystem.UseX2Booster");
        // Hours of the city's income, doubled now by the booster.
        var coins = Coins();
        // Read after the x2 booster is on, so the amount already includes the doubling.
        var rain = score.GetMoneyRainCoins("Megapolis");
        Assert.True(rain > 0);
        Input("press TowerGameOverUiSystem.UseMoneyRain");

        Assert.True(score.X2BoosterIsActive);
        Assert.False(Panel.X2BoosterButton.GetComponent<Button>().interactable);
        Assert.True(Panel.X2TimeLeftText.gameObject.activeSelf);
        Assert.True(Find<TowerPlayUiSystem>().Booster2X.gameObject.activeSelf);
        // Coins rose by exactly the rain amount, and each booster button is disabled after one
        // use.
        Assert.Equal(coins + rain, Coins());
        Assert.False(Panel.MoneyRainButton.GetComponent<Button>().interactable);
        // 20 for x2 plus 15 for the money rain.
        Assert.Equal(100 - 20 - 15, Gems);
        AssertNoExceptions();
    }

    [Fact]
    public void AVideoAtGameOverGivesGemsOnceAnInterval()
    {
        BootIntoTower();
        Lose();
        Assert.True(Panel.VideoAdButton.gameObject.activeSelf);
        Assert.Equal("+5", Panel.VideoAdPrice.Count.text);

        // The second lets the video finish before the reward is checked.
        Input("press TowerGameOverUiSystem.ShowVideoAd");
        EngineLoop.RunSeconds(1f);

        Assert.Equal(5, Gems);
        Assert.False(Panel.VideoAdButton.gameObject.activeSelf);
        Input("tap 540 960");
        EngineLoop.RunSeconds(1.5f);
        // A second game over within the interval keeps the video button hidden.
        Lose();
        Assert.False(Panel.VideoAdButton.gameObject.activeSelf);
        AssertNoExceptions();
    }

    /// <summary>On a phone in another time zone the interval since the last video is the same.</summary>
    [Fact]
    public void TheVideoIntervalHoldsInAnyTimeZone()
    {
        string zone = System.Environment.GetEnvironmentVariable("TZ");
        // TZ is saved, then set, and the cached zone data cleared so the runtime reads the new
        // zone; the finally block restores both for the tests that follow.
        System.Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        System.TimeZoneInfo.ClearCachedData();
        try
        {
            BootIntoTower();
            // Stored as a round-trip UTC string 400 seconds back, so the button shows only if the
            // elapsed time is measured the same way whatever the local offset.
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(PrefNames.LastTowerAdView, System.DateTime.UtcNow.AddSeconds(-400).ToString("O"));
            Lose();

            Assert.True(Panel.VideoAdButton.gameObject.activeSelf);
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("TZ", zone);
            System.TimeZoneInfo.ClearCachedData();
        }

        AssertNoExceptions();
    }

    [Theory]
    [InlineData("press TowerGameOverUiSystem.BackToCity", "Location", "Megapolis", MenuTabs.None)]
    [InlineData("key Escape", "Location", "Megapolis", MenuTabs.None)]
    [InlineData("press TowerGameOverUiSystem.ReturnToShop", "Location", "Megapolis", MenuTabs.Store)]
    [InlineData("press TowerGameOverUiSystem.ChangeCity Egypt", "Tower", "Egypt", MenuTabs.None)]
    public void GameOverLeadsToTheCityTheStoreOrAnotherTower(string input, string scene, string city, MenuTabs tab)
    {
        BootIntoTower();
        Lose();

        Input(input);
        // Three seconds let the scene load before the checks.
        EngineLoop.RunSeconds(3f);

        Assert.Equal(scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(city, PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);
        // A city scene is checked for its open tab (Store only after ReturnToShop); a tower scene
        // must be a fresh round in Play with a FutureBuilder as its builder.
        if (scene == "Location")
        {
            Assert.Equal(tab, Find<LocationTabsSystem>().CurrentTab);
        }
        else
        {
            Assert.IsType<FutureBuilder>(Builder);
            Assert.Equal(GameStates.Play, Find<TowerGameSystem>().CurrentState);
        }

        AssertNoExceptions();
    }
}
