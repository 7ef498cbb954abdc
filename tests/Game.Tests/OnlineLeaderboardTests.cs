using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Nakama;
using Tower;
using UI;
using UI.LocationTabs;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Job 31: the prestige best sent when it changes, the tower best at game over, and the city's
/// leaderboard panel listing the global prestige board and the city's tower board with my place.
/// </summary>
public class OnlineLeaderboardTests : OnlineTest
{
    /// <summary>Other players' records: the first has the best score, each next one step less.</summary>
    private static void SeedBoard(string board, int count, long best, long step)
    {
        for (int i = 0; i < count; i++)
        {
            string user = NakamaServer.CreateUser(board + "-bot" + i, "Bot " + i);
            NakamaServer.WriteLeaderboardRecord(board, user, best - i * step, "US", "{\"DisplayName\":\"Bot " + i + "\",\"Avatar\":\"\"}");
        }
    }

    /// <summary>A save whose Megapolis has earned the capital of four crowns.</summary>
    private void EditSaveWithFourCrowns()
    {
        EditSave(save => Array.Find(save.Locations, l => l.Name == "Megapolis").Capital = 10000);
    }

    /// <summary>The height the leaderboard's list takes for that many rows.</summary>
    private static float ListHeight(LeaderboardUi board, int rows)
    {
        return (board.Scroller.RowHeight + board.Scroller.Spacing) * rows - board.Scroller.Spacing;
    }

    private static LeaderboardUi OpenLeaderboard()
    {
        Input("press LocationTabsSystem.set_CurrentTab Profile");
        Input("press LocationUiSystem.ShowLeaderboardsPanel");
        EngineLoop.RunSeconds(1f);
        return Find<LeaderboardUi>();
    }

    /// <summary>From the city: a tower round with a tap every half second until it is over.</summary>
    private static void PlayTowerRound()
    {
        Input("press LocationTabsSystem.LoadTowerScene");
        Assert.True(GameHost.RunUntilScene("Tower"));
        EngineLoop.RunSeconds(1f);
        Assert.True(EngineLoop.RunUntil(() =>
        {
            Input("tap 540 960");
            EngineLoop.RunSeconds(0.5f);
            return Find<TowerGameSystem>().CurrentState == Enums.GameStates.GameOver;
        }));
        EngineLoop.RunSeconds(1f);
    }

    [Fact]
    public void PrestigeIsSentAndTheGlobalBoardListsItWithMyPlace()
    {
        SeedBoard(PrestigeBoard, 150, 100000, 10);
        EditSaveWithFourCrowns();
        BootIntoCity();

        EngineLoop.RunSeconds(61f);
        Assert.Equal(400, NakamaServer.GetLeaderboardRecord(PrestigeBoard, DeviceUser).Score);

        var board = OpenLeaderboard();
        Assert.True(board.MainPanel.gameObject.activeSelf);
        Assert.Equal(ListHeight(board, 151), board.Scroller.ScrollRect.content.sizeDelta.y);
        Assert.Equal("151.", board.MeRow.PlaceText.text);
        Assert.Equal("4.00", board.MeRow.ScoreText.text);
        // The rows that fit the board's height show; a swipe up scrolls the list on.
        Assert.Contains("leaderboard: 1. Bot 0 1000.00, 2. ", Input("show"));
        Assert.Contains(", 17. Bot 16 998.40; me 151.", Input("show"));
        Input("swipe 540 300 540 1500");
        Assert.Contains("leaderboard: 11. Bot 10 999.00, 12. ", Input("show"));
        AssertNoExceptions();
    }

    [Fact]
    public void TheTowerBestIsSentAtGameOverAndTheCityBoardShowsMyPlace()
    {
        SeedBoard(MegapolisTowerBoard, 3, 60, 25);
        EditSave(save => save.Tutorials = false);
        BootIntoCity();

        PlayTowerRound();
        int best = PersistentSingleton<ScoreSystem>.Instance.GetBestScore("Megapolis");
        Assert.True(best > 0);
        Assert.Equal(best, NakamaServer.GetLeaderboardRecord(MegapolisTowerBoard, DeviceUser).Score);

        Input("press TowerGameOverUiSystem.BackToCity");
        Assert.True(GameHost.RunUntilScene("Location"));
        EngineLoop.RunSeconds(1f);
        var board = OpenLeaderboard();
        Input("click TowerTabBtn");
        EngineLoop.RunSeconds(1f);

        Assert.True(board.TowersTooltip.gameObject.activeSelf);
        Assert.Equal(ListHeight(board, 4), board.Scroller.ScrollRect.content.sizeDelta.y);
        int place = 1 + Array.FindAll(new[] {60, 35, 10}, score => score >= best).Length;
        Assert.Equal(place + ".", board.MeRow.PlaceText.text);

        // Back to the prestige tab in the same visit: with crowns under the rating threshold my row
        // there has no place.
        NakamaServer.WriteLeaderboardRecord(PrestigeBoard, DeviceUser, 100);
        Input("click PrestigeTabBtn");
        EngineLoop.RunSeconds(1f);
        Assert.True(board.PrestigeTabBtn.isOn);
        Assert.False(board.TowerTabBtn.isOn);
        Assert.Equal("Profile/RatingNA", board.MeRow.PlaceText.text);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(3.995, false)]
    [InlineData(3.5, true)]
    public void PrestigeIsSentOnlyWhenItMovedMoreThanAHundredth(double lastSent, bool sent)
    {
        EditSaveWithFourCrowns();
        ObscuredPrefs.SetDouble(PrefNames.LastPrestigeSended, lastSent);
        BootIntoCity();

        // Leaving the game sends a changed prestige at once, as the minute's timer does.
        EngineLoop.SetFocus(false);
        EngineLoop.RunSeconds(0.5f);

        Assert.Equal(sent, NakamaServer.GetLeaderboardRecord(PrestigeBoard, DeviceUser) != null);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(100, 100)]
    [InlineData(150, 150)]
    [InlineData(250, 200)]
    public void TheBoardReadsASecondPageOnlyAfterAFullFirstOne(int players, int listed)
    {
        SeedBoard(PrestigeBoard, players, 100000, 10);
        BootIntoCity();

        var board = OpenLeaderboard();

        Assert.Equal(ListHeight(board, listed), board.Scroller.ScrollRect.content.sizeDelta.y);
        Assert.Equal("Bot 0", board.Scroller.ScrollRect.content.GetChild(0).GetComponent<LeaderboardRow>().NameText.text);
        AssertNoExceptions();
    }

    [Fact]
    public void AnUnreachableServerShowsTheBoardsError()
    {
        SeedBoard(PrestigeBoard, 10, 100000, 10);
        BootIntoCity();
        NakamaServer.Offline = true;

        var board = OpenLeaderboard();
        EngineLoop.RunSeconds(5f);

        Assert.True(board.ErrorPanel.gameObject.activeSelf);
        Assert.False(board.MainPanel.gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void ATowerBestTheServerMissedIsSentAtTheNextGameOver()
    {
        EditSave(save => save.Tutorials = false);
        BootIntoCity();
        NakamaServer.Offline = true;
        PlayTowerRound();
        int best = PersistentSingleton<ScoreSystem>.Instance.GetBestScore("Megapolis");
        Assert.Null(NakamaServer.GetLeaderboardRecord(MegapolisTowerBoard, DeviceUser));

        NakamaServer.Offline = false;
        Input("press TowerGameOverUiSystem.BackToCity");
        Assert.True(GameHost.RunUntilScene("Location"));
        PlayTowerRound();

        Assert.Equal(PersistentSingleton<ScoreSystem>.Instance.GetBestScore("Megapolis"), NakamaServer.GetLeaderboardRecord(MegapolisTowerBoard, DeviceUser).Score);
        Assert.True(best > 0);
        AssertNoExceptions();
    }
}
