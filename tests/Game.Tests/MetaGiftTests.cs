/*
 * Checks the daily gift through the main menu. ClaimToday opens the gifts screen with the gift
 * button and presses today's day. BootOnNextDay sets the last claim so that another claim is due
 * before the test's own save changes run. The cases cover the first gift, each kind of reward,
 * money rain split across two cities, the streak and its reset, and the refusals when the server's
 * clock (NakamaServer.ClockOffset) is too far off or the server is offline (NakamaServer.Offline).
 */
using System;
using System.Linq;
using Enums;
using Locations;
using Nakama;
using Saves;
using Store;
using UI;
using UI.Buttons;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Job 21: the daily gift claimed from the gifts screen after the server-time check, its rewards,
/// the streak, and the refusals.
/// </summary>
public class MetaGiftTests : MetaTest
{
    private static DailyGiftsService Gifts => PersistentSingleton<DailyGiftsService>.Instance;

    /// <summary>
    /// The menu's gift button opens the calendar; today's day is pressed.
    /// </summary>
    private static void ClaimToday()
    {
        // Input returns a report of what it did; "pressed" at the start shows that the button was
        // really pressed and not blocked.
        Assert.StartsWith("pressed", Input("press ScreenChangeButton.GoToNextScreen @GiftsButton"));
        Assert.Equal(MenuScreens.Gifts, Find<MainUiSystem>().CurrentScreen);
        // The 0.6 s wait lets the screen change finish before the day button is pressed.
        EngineLoop.RunSeconds(0.6f);
        Input("press DailyGiftButton.OnClick");
        EngineLoop.RunSeconds(1f);
    }

    /// <summary>
    /// The next gift's time has come: the day after the last claim.
    /// </summary>
    private void BootOnNextDay(Action<OnlineSaveData> change)
    {
        // The last claim is set to GetToday() before the test's changes run, so a change may still
        // override it.
        BootPastTutorial(save =>
        {
            save.GiftLastUseTime = TimeHelper.GetToday().ToString("O");
            change(save);
        });
    }

    [Fact]
    public void TodaysGiftIsGivenOnceAfterTheServerTimeCheck()
    {
        BootPastTutorial();
        Assert.True(Gifts.CanActivate);

        ClaimToday();

        // The first gift gives 5 gems, moves CurrentDay from 1 to 2 and starts a streak of 1.
        Assert.Equal(5, (int) Score.Gems);
        Assert.Equal(Popups.DailyBox, Find<MainUiSystem>().CurrentPopup);
        Assert.True(Find<GiftSuccessPanel>().GemsBonus.gameObject.activeSelf);
        Assert.Equal(2, (int) Gifts.CurrentDay);
        Assert.Equal(1, (int) Gifts.GiftsStreak);
        // The box covers the screen under it.
        Assert.Contains("under the open popup", Input("press ScreenChangeButton.GoToNextScreen @BackButton"));

        Input("press MainUiSystem.HideCurrentPopup");
        EngineLoop.RunSeconds(0.5f);
        // Today's button is no longer interactable, so the second press gives nothing: still 5
        // gems and day 2.
        Assert.EndsWith("not interactable", Input("press DailyGiftButton.OnClick"));
        EngineLoop.RunSeconds(1f);
        Assert.Equal(5, (int) Score.Gems);
        Assert.Equal(2, (int) Gifts.CurrentDay);

        // After a restart, the claim is still spent and the day stays 2.
        Restart();
        Assert.False(Gifts.CanActivate);
        Assert.Equal(2, (int) Gifts.CurrentDay);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(2, DailyGiftTypes.BoosterX2)]
    [InlineData(4, DailyGiftTypes.MoneyRain)]
    [InlineData(7, DailyGiftTypes.Wonder)]
    public void EachKindOfGiftGivesItsReward(int day, DailyGiftTypes type)
    {
        // GiftsReceived sets which day's gift is due. The cases pair day 2 with BoosterX2, day 4
        // with MoneyRain and day 7 with Wonder, as 830 checks.
        BootOnNextDay(save =>
        {
            save.GiftsReceived = day;
            MetaSave.Build(save, "Megapolis", "Houses", 1);
        });
        Assert.Equal(type, Gifts.CurrentGift.GiftType);
        var pool = PersistentSingleton<BuildingsPool>.Instance;

        ClaimToday();

        var panel = Find<GiftSuccessPanel>();
        // Exceptions are checked here too, right after the claim and before the checks for each
        // kind of gift.
        AssertNoExceptions();
        switch (type)
        {
            case DailyGiftTypes.BoosterX2:
                Assert.True(Score.X2BoosterIsActive);
                // The gift's booster lasts 2 hours, 7200 s.
                Assert.Equal(2 * 3600, (double) Score.X2BoosterDurationSeconds, 0);
                break;
            case DailyGiftTypes.MoneyRain:
                Assert.True(panel.MoneyRainBonus.activeSelf);
                Assert.True(Score.GetMoneyRainCoins("Megapolis") > 0);
                // The city's coins equal the money rain coins, so the rain was the only income.
                Assert.Equal(Score.GetMoneyRainCoins("Megapolis"), Score.GetCoins("Megapolis"));
                break;
            case DailyGiftTypes.Wonder:
                Assert.True(panel.MiracleBonus.gameObject.activeSelf);
                Assert.Equal(1, pool.GetAllWonders().Sum(w => w.UpgradesUnlocked));
                break;
        }

        // The day moves on by one and wraps after the seventh: 2 gives 3, 4 gives 5, and 7 gives 7
        // % 7 + 1 = 1.
        Assert.Equal(day % 7 + 1, (int) Gifts.CurrentDay);
        AssertNoExceptions();
    }

    [Fact]
    public void MoneyRainWithSeveralCitiesGoesToTheChosenCity()
    {
        // Megapolis is unlocked through Capital and Egypt through Build, which makes the two
        // unlocked cities checked at 867.
        BootOnNextDay(save =>
        {
            save.GiftsReceived = 4;
            MetaSave.Capital(save, "Megapolis", 100);
            MetaSave.Build(save, "Egypt", "Farm", 1);
        });
        Assert.Equal(2, ResourceLoader.GetData<LocationsList>("LocationsList").GetUnlockedLocations().Count);
        double megapolis = Score.GetCoins("Megapolis");

        ClaimToday();

        var picker = Find<GiftSuccessPanel>().MoneyRainLocationsBonus;
        Assert.True(picker.gameObject.activeSelf);
        var cities = picker.LocationScroller.content.GetComponentsInChildren<UnityEngine.UI.Button>();
        Assert.Equal(2, cities.Length);
        // The second city button is taken to be Egypt; the rain must go there and leave
        // Megapolis's coins as they were.
        cities[1].onClick.Invoke();
        EngineLoop.RunSeconds(1f);

        Assert.True(Score.GetMoneyRainCoins("Egypt") > 0);
        Assert.Equal(Score.GetMoneyRainCoins("Egypt"), Score.GetCoins("Egypt"));
        Assert.Equal(megapolis, Score.GetCoins("Megapolis"));
        Assert.Equal(Popups.None, Find<MainUiSystem>().CurrentPopup);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(1, 2, 3)]
    [InlineData(3, 1, 2)]
    public void TheStreakGrowsDayAfterDayAndAMissedDayStartsAgain(int daysSinceLastGift, int streakAfter, int dayAfter)
    {
        BootPastTutorial();
        ClaimToday();
        // AddDays(1 - daysSinceLastGift) gives GetToday() for 1 and two days earlier for 3.
        RestartWithSave(save => save.GiftLastUseTime = TimeHelper.GetToday().AddDays(1 - daysSinceLastGift).ToString("O"));

        ClaimToday();

        Assert.Equal(streakAfter, (int) Gifts.GiftsStreak);
        Assert.Equal(dayAfter, (int) Gifts.CurrentDay);
        // The first claim gives 5 gems. If the streak goes on, day 2's gift is the booster, which
        // brings no gems, so the total stays 5. If a day was missed, the streak starts again at
        // day 1, whose 5 gems make 10.
        Assert.Equal(dayAfter == 3 ? 5 : 10, (int) Score.Gems);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(120, false, "DailyGifts/TimeError")]
    [InlineData(-120, false, "DailyGifts/TimeError")]
    [InlineData(60, false, null)]
    [InlineData(0, true, "DailyGifts/InternetError")]
    public void AClockFarFromServerTimeOrNoServerShowsTheErrorAndGivesNothing(int serverAheadMinutes, bool offline, string error)
    {
        BootPastTutorial();
        // ClockOffset is how far the server's time is ahead of the device's. 60 minutes either way
        // is accepted and 120 is refused, and offline gives the internet error instead.
        NakamaServer.ClockOffset = TimeSpan.FromMinutes(serverAheadMinutes);
        NakamaServer.Offline = offline;

        ClaimToday();

        var ui = Find<DailyGiftsUiSystem>();
        // A refused claim gives no gems, leaves the day at 1, opens no popup and shows the error
        // text.
        Assert.Equal(error == null ? 5 : 0, (int) Score.Gems);
        Assert.Equal(error == null ? 2 : 1, (int) Gifts.CurrentDay);
        Assert.Equal(error == null ? Popups.DailyBox : Popups.None, Find<MainUiSystem>().CurrentPopup);
        Assert.Equal(error != null, ui.ErrorGroup.gameObject.activeSelf);
        if (error != null)
        {
            Assert.Equal(error, ui.ErrorText.text);
        }

        AssertNoExceptions();
    }
}
