using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using Events;
using Locations;
using Nakama;
using Saves;
using UI;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Job 11: passive income, picked by a tap, collected by itself, and caught up after time away
/// once the game server's clock agrees.
/// </summary>
public class CityIncomeTests : CityTest
{
    /// <summary>Houses at level 3 collect 6 coins by themselves every 6 s (1 coin a second).</summary>
    private static UserBuildingSaveData Houses(double cycleStartedAgo)
    {
        var houses = Built("Houses", 3, 2, -4);
        houses.CoinsWaitingStartTime = DateTime.UtcNow.AddSeconds(-cycleStartedAgo).ToString("O");
        return houses;
    }

    [Fact]
    public void ATapOnABuildingWithCoinsReadyPicksThemAndStartsTheNextCycle()
    {
        BootIntoCity(save =>
        {
            // The city hall at level 2 makes 10 coins in 10 s, to be picked by hand.
            var hall = Built("CityHall", 2, -2, -2);
            hall.CoinsWaitingStartTime = DateTime.UtcNow.AddSeconds(-60).ToString("O");
            City(save).UserBuildings = new[] {hall};
        });
        var passive = Building("CityHall").PassiveComponent;
        // However long it waited, one cycle is ready.
        Assert.Equal(10, passive.CoinsPool);
        // Under a menu screen the city takes no tap and no press.
        Input("key Escape");
        Assert.EndsWith("under the menu screen Locations", Input("press LocationUiSystem.ShowQuestsPanel"));
        Assert.Equal(LocationUiStates.Playing, CityUi);
        Input("press ScreenChangeButton.GoToNextScreen @SettingsButton");
        Input("tap " + ScreenPoint(Building("CityHall")));
        Assert.Equal(0, Coins());
        Assert.Equal(LocationUiStates.Playing, CityUi);
        Input("press ScreenChangeButton.GoToNextScreen @BackButton");
        Input("wait 1");
        Input("tap 540 960");
        Input("wait 1");
        Assert.Equal(0, Coins());
        Assert.Equal(LocationUiStates.Playing, CityUi);

        Input("tap " + ScreenPoint(Building("CityHall")));
        Assert.Equal(10, Coins());
        Assert.Equal(0, passive.CoinsPool);
        Assert.Equal(LocationUiStates.Playing, CityUi);
        EngineLoop.RunSeconds(10.5f);
        Assert.Equal(10, passive.CoinsPool);
        Assert.Equal(10, Coins());
        AssertNoExceptions();
    }

    [Fact]
    public void AnAutoCollectingBuildingPaysEachCycle()
    {
        BootIntoCity(save => City(save).UserBuildings = new[] {Houses(0)});
        var income = Heard<PassiveIncomeEvent>();

        EngineLoop.RunSeconds(12.5f);
        Assert.Equal(12, Coins());
        Assert.Equal(2, income.Count(e => e.AutoCollect));
        Assert.Equal(0, Building("Houses").PassiveComponent.CoinsPool);
        AssertNoExceptions();
    }

    /// <summary>
    /// Time away is paid in whole cycles, at most 24 hours of them, once the server's time is
    /// checked.
    /// </summary>
    [Theory]
    [InlineData(2, 7200)]
    [InlineData(30, 86400)]
    public void TimeAwayIsCaughtUpToADay(double hoursAway, double coins)
    {
        BootIntoCity(save => City(save).UserBuildings = new[] {Houses(hoursAway * 3600)});
        EngineLoop.RunSeconds(0.5f);

        Assert.InRange(Coins(), coins, coins + 6);
        Assert.True(TimeHelper.GetDate(PrefNames.MaxIncomeDate, DateTime.MinValue) > DateTime.UtcNow.AddMinutes(-1));
        AssertNoExceptions();
    }

    /// <summary>
    /// The server's clock decides what happens to the time away: paid while the device's offset
    /// from it holds (to a minute); dropped, with the new offset kept, when it moved; dropped and
    /// automatic collection turned off when the device's clock is over 7 days behind the latest
    /// income; past 30 days the player is reported for time cheating instead.
    /// </summary>
    [Theory]
    [InlineData(120, 120, 0, true, false, false)]
    [InlineData(120, 0, 0, false, false, false)]
    [InlineData(0, 0, 8, false, true, false)]
    [InlineData(0, 0, 31, false, false, true)]
    public void TheServerClockDecidesTheCatchUp(int serverAhead, int lastOffset, int latestIncomeDaysAhead, bool paid, bool collectionOff, bool banned)
    {
        NakamaServer.ClockOffset = TimeSpan.FromSeconds(serverAhead);
        BootIntoCity(save =>
        {
            City(save).UserBuildings = new[] {Houses(3600)};
            ObscuredPrefs.SetDouble(PrefNames.LastTimeDelta, lastOffset);
            if (latestIncomeDaysAhead > 0)
            {
                TimeHelper.SetDate(PrefNames.MaxIncomeDate, DateTime.UtcNow.AddDays(latestIncomeDaysAhead));
            }
        });
        EngineLoop.RunSeconds(0.5f);

        Assert.Equal(paid, Coins() >= 3600);
        Assert.Equal(collectionOff, PersistentSingleton<SaveSystem>.Instance.GetLastSave().AutocollectOff);
        // The server answers whole seconds, and the device reads its clock after the answer.
        Assert.InRange(ObscuredPrefs.GetDouble(PrefNames.LastTimeDelta, 0), serverAhead - 2, serverAhead + 2);
        var me = NakamaServer.FindUserByDevice(ObscuredPrefs.GetString(PrefNames.NakamaUsedId));
        Assert.Equal(banned, NakamaServer.GetBans(me).Any());
        AssertNoExceptions();
    }

    /// <summary>
    /// Time away after a pause waits for the server's time when the device's clock was set back
    /// past the last check (which it then reads as under three minutes ago): the server sees the
    /// moved clock and the time away is not paid.
    /// </summary>
    [Fact]
    public void AClockSetBackSinceTheLastCheckIsCheckedAfterAPause()
    {
        BootIntoCity(save => City(save).UserBuildings = new[] {Houses(0)});
        EngineLoop.RunSeconds(6.5f);
        Assert.Equal(6, Coins());

        Input("background");
        // An hour away; the last check was made on a device clock an hour ahead of the server's,
        // which the player has since set back.
        Building("Houses").PassiveComponent.SetProgress(DateTime.UtcNow.AddHours(-1), 0);
        ObscuredPrefs.SetDouble(PrefNames.LastTimeDelta, 3600);
        typeof(PassiveCheckService).GetField("_lastCheckTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(PersistentSingleton<PassiveCheckService>.Instance, DateTime.UtcNow.AddHours(1));
        Input("foreground");
        EngineLoop.RunSeconds(0.5f);

        Assert.Equal(6, Coins());
        Assert.InRange(ObscuredPrefs.GetDouble(PrefNames.LastTimeDelta, 0), 0, 2);
        AssertNoExceptions();
    }

    /// <summary>
    /// Without the server the time away waits in a popup: OK asks again (the error view while the
    /// server stays away, the coins once it answers), Cancel gives them up.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OfflineTheCatchUpWaitsInThePopup(bool cancel)
    {
        BootIntoCity(save =>
        {
            City(save).UserBuildings = new[] {Houses(3600)};
            NakamaServer.Offline = true;
        });
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(Popups.PassiveIncome, Popup);
        var popup = PassiveIncomePopup.Instance;
        Assert.Equal(popup.GoodGuy, popup.GuyImage.sprite);
        Assert.Equal(0, Coins());

        Input("press PassiveIncomePopup.OkClick");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(popup.SadGuy, popup.GuyImage.sprite);
        Assert.Equal(0, Coins());

        NakamaServer.Offline = false;
        Input(cancel ? "press PassiveIncomePopup.CancelClick" : "press PassiveIncomePopup.OkClick");
        EngineLoop.RunSeconds(1f);
        Assert.NotEqual(Popups.PassiveIncome, Popup);
        if (cancel)
        {
            Assert.Equal(0, Coins());
        }
        else
        {
            Assert.InRange(Coins(), 3600, 3606);
        }

        AssertNoExceptions();
    }
}
