/*
 * Drives the game's profile features through scripted presses, swipes and typed text, then checks
 * the save, which panels are visible, and what survives a restart. Each test starts from a
 * MetaTest boot helper, which shapes the save before the city opens. ShowAvatar is shared with the
 * store tests, which use it to reach a priced avatar. The rate-prompt tests write the first-start
 * and last-view times into ObscuredPrefs after booting and before EnterCity, so the times are in
 * place when the city is entered.
 */
using System;
using System.Linq;
using Avatars;
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using Locations;
using UI;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Xunit;

/// <summary>
/// Jobs 25, 26 and 27: avatars, the profile with its name edits, and the rate-the-game prompt.
/// </summary>
public class MetaProfileTests : MetaTest
{
    /// <summary>
    /// The avatars popup, opened from the profile and swiped to the named avatar the shorter way
    /// round: a swipe to the left moves one card forward, one to the right one card back.
    /// </summary>
    internal static AvatarsPopup ShowAvatar(string avatar)
    {
        Input("press LocationTabsSystem.set_CurrentTab Profile");
        Input("press LocationUiSystem.ShowAvatarsPanel");
        var popup = Find<AvatarsPopup>();
        // The avatars of every group are flattened into one ordered list. The swipe count below
        // treats this list as a ring of indices.
        var avatars = ResourceLoader.GetData<AvatarsFullList>("Avatars/_AvatarsList").List.SelectMany(l => l.Avatars.Array).Select(a => a.SystemName).ToList();
        // The forward distance is taken modulo the list size. Count is added first so that the
        // dividend is never negative, because C#'s % keeps the dividend's sign. Example with 10
        // avatars: the target is at 2 and the selected one at 8, so (2 - 8 + 10) % 10 = 4 steps
        // forward.
        int forward = (avatars.IndexOf(avatar) - avatars.IndexOf(popup.Scroller.GetSelected<AvatarPanel>().AvatarData.SystemName) + avatars.Count) % avatars.Count;
        // The loop swipes the shorter way round. With 10 avatars, a forward distance of 4 gives
        // Min(4, 6) = 4 swipes, and a forward distance of 8 gives Min(8, 2) = 2 swipes.
        for (int i = 0; i < Math.Min(forward, avatars.Count - forward); i++)
        {
            // The first string swipes from x 600 to x 540, which is a left swipe and moves
            // forward. The second swipes right and moves back. At exactly half the ring, either
            // way is as short, and forward is chosen.
            Input(forward <= avatars.Count / 2 ? "swipe 600 960 540 960" : "swipe 540 960 600 960");
            // The wait lets the scroller settle on a card before the next swipe or the final read.
            Input("wait 1");
        }

        // The assertion fails the caller at once if the swipes landed on another card.
        Assert.Equal(avatar, popup.Scroller.GetSelected<AvatarPanel>().AvatarData.SystemName);
        return popup;
    }

    [Fact]
    public void ASelectedAvatarIsSavedAndShownOnTheProfile()
    {
        // An empty change gives the default save, only past the tutorial.
        BootIntoCityWith(save => { });
        Input("press LocationTabsSystem.set_CurrentTab Profile");
        // The half second lets the tab switch finish before the avatars panel is opened from it.
        EngineLoop.RunSeconds(0.5f);
        ShowAvatar("CommonGirl1");
        // The bottom menu takes no press under the avatars.
        Assert.EndsWith("not interactable", Input("press LocationTabsSystem.set_CurrentTab Build"));

        // Selecting a free avatar both saves it and returns the location UI to its Playing state,
        // as checked below.
        Input("press AvatarsPopup.OnSelectClick");

        Assert.Equal("CommonGirl1", Save.SelectedAvatar);
        Assert.Equal(LocationUiStates.Playing, Find<LocationUiSystem>().State.CurrentState);
        // The restart shows that the selection was written to the save, not only held in memory.
        Restart();
        Assert.Equal("CommonGirl1", Save.SelectedAvatar);
        AssertNoExceptions();
    }

    [Fact]
    public void APricedAvatarIsBoughtWithGemsThenSelected()
    {
        // The player has 60 gems against RichGuy's price of 50, so 10 should remain after the buy.
        BootIntoCityWith(save => save.Gems = 60);
        var popup = ShowAvatar("RichGuy");
        Assert.True(popup.GemsCostPanel.gameObject.activeSelf);
        Assert.Equal("50", popup.GemsCostPanel.Count.text);

        Input("press AvatarsPopup.OnSelectClick");

        Assert.Equal(10, (int) Score.Gems);
        Assert.Contains("RichGuy", Save.Purchases);
        // The first press only buys: the popup stays open in the Avatars state. A second press
        // selects the avatar, and the unchanged 10 gems show it is not charged again.
        Assert.Equal(LocationUiStates.Avatars, Find<LocationUiSystem>().State.CurrentState);
        Input("press AvatarsPopup.OnSelectClick");
        Assert.Equal("RichGuy", Save.SelectedAvatar);
        Assert.Equal(10, (int) Score.Gems);
        AssertNoExceptions();
    }

    /// <summary>
    /// Each row gives the capital that sets Megapolis' crowns (100 make 2, 1000 make 3), the view
    /// the locked or open card should show, and the prestige number the need panel must read.
    /// </summary>
    [Theory]
    [InlineData("MayorGirl", 100, "prestige", 3)]
    [InlineData("MayorGirl", 1000, "select", 0)]
    [InlineData("Gladiator", 1000, "city prestige", 1)]
    [InlineData("SecretAgent", 10, "secret", 0)]
    [InlineData("SecretAgent", 100, "select", 0)]
    public void AnAvatarIsLockedByItsPrestigeOrSecretUntilReached(string avatar, double capital, string view, int prestige)
    {
        BootIntoCityWith(save => MetaSave.Capital(save, "Megapolis", capital));
        var avatars = ResourceLoader.GetData<AvatarsFullList>("Avatars/_AvatarsList").List.SelectMany(l => l.Avatars.Array).ToList();

        string before = Save.SelectedAvatar;
        var popup = ShowAvatar(avatar);

        // The data's Unlocked flag agrees with the screen only in the "select" rows.
        Assert.Equal(view == "select", avatars.Single(a => a.SystemName == avatar).Unlocked);
        Assert.Equal(view == "select", popup.BuyButton.gameObject.activeSelf);
        if (view == "select")
        {
            Assert.True(popup.SelectLabel.gameObject.activeSelf);
            Assert.False(popup.GemsCostPanel.gameObject.activeSelf);
        }

        Assert.Equal(view == "secret", popup.SecretAvatarText.gameObject.activeSelf);
        // Both "prestige" and "city prestige" end in "prestige", so the need panel shows for
        // either one. The two checks below tell which text and which required number appear.
        Assert.Equal(view.EndsWith("prestige"), popup.NeedPrestigePanel.gameObject.activeSelf);
        if (view.EndsWith("prestige"))
        {
            Assert.Equal(view == "prestige", popup.PrestigeAllText.gameObject.activeSelf);
            Assert.Equal(view == "city prestige", popup.PrestigeCityText.gameObject.activeSelf);
            Assert.Equal(prestige.ToString(), popup.NeedPrestigeValue.Count.text);
        }

        // A press on a locked avatar must leave the earlier selection in place.
        Input("press AvatarsPopup.OnSelectClick");
        Assert.Equal(view == "select" ? avatar : before, Save.SelectedAvatar);
        AssertNoExceptions();
    }

    /// <summary>
    /// With capital 100, the rating shows the not-available text whatever the rating. With capital
    /// 1000, a rating of 0 shows "&gt;200" and a rating of 42 shows 42.
    /// </summary>
    [Theory]
    [InlineData(100, 0, "Profile/RatingNA")]
    [InlineData(1000, 0, ">200")]
    [InlineData(1000, 42, "42")]
    public void TheProfileShowsThePlayersStats(double capital, int rating, string ratingText)
    {
        BootIntoCityWith(save =>
        {
            MetaSave.Capital(save, "Megapolis", capital);
            // Three houses are built so that the income text has a known value, which is asserted
            // as "1".
            MetaSave.Build(save, "Megapolis", "Houses", 3);
            save.LeaderboardCurrentResult = rating;
        });

        Input("press LocationTabsSystem.set_CurrentTab Profile");
        EngineLoop.RunSeconds(0.5f);

        var profile = Find<ProfileTab>();
        // Prestige is shown with two decimals, using the same crowns total that ScoreSystem
        // reports.
        Assert.Equal(Score.AllCrowns.ToString("F2"), profile.PrestigeText.text);
        Assert.Equal(NumberFormat.ToFormattedString(capital, '.', 0), profile.CityCoinsText.text);
        Assert.Equal("1", profile.CpsText.text);
        Assert.Equal(ratingText, profile.RatingText.text);
        AssertNoExceptions();
    }

    /// <summary>
    /// The rows show the name being trimmed, a bad word masked with asterisks of the same length,
    /// and the length cut to 20 characters ("A name much longer t" is 20). A blank name is ignored.
    /// </summary>
    [Theory]
    [InlineData("  Builder Bob ", "Builder Bob")]
    [InlineData("You idiot", "You *****")]
    [InlineData("A name much longer than twenty letters", "A name much longer t")]
    [InlineData("   ", "")]
    public void TheDisplayNameIsFilteredCutAndSavedAndAnEmptyOneIgnored(string typed, string saved)
    {
        BootIntoCityWith(save => { });
        Input("press LocationTabsSystem.set_CurrentTab Profile");
        EngineLoop.RunSeconds(0.5f);

        string before = Save.PlayerDisplayName;
        Input("press DisplayNameText.ChangeName");
        // The typing reply starts with "typed" only when a text field took the input.
        Assert.StartsWith("typed", Input("type " + typed));

        // An empty expected name stands for "unchanged", so it is replaced by the name read before
        // the edit.
        saved = saved == string.Empty ? before : saved;
        Assert.Equal(saved, Save.PlayerDisplayName);
        Assert.Equal(saved, Find<DisplayNameText>().GetComponent<Text>().text);
        Restart();
        Assert.Equal(saved, Save.PlayerDisplayName);
        AssertNoExceptions();
    }

    /// <summary>
    /// City names are also cut to 20 characters. The masked row also expects the rest in lower
    /// case: "CRAP TOWN" becomes "**** town".
    /// </summary>
    [Theory]
    [InlineData("Sunny Side", "Sunny Side")]
    [InlineData("CRAP TOWN", "**** town")]
    [InlineData("A city name much longer", "A city name much lon")]
    [InlineData(" ", "")]
    public void TheCityNameIsFilteredCutAndKeptAndAnEmptyOneIgnored(string typed, string kept)
    {
        BootIntoCityWith(save => { });

        Input("press LocationNameText.ChangeLocationName");
        Input("type " + typed);

        Assert.Equal(kept, Field.Instance.UserDisplayName);
        // With no user name, the label falls back to the text "Locations/Megapolis".
        Assert.Equal(kept == string.Empty ? "Locations/Megapolis" : kept, Find<LocationNameText>().GetComponent<Text>().text);
        // Sending the game to the background before the restart lets the city's name reach the
        // saved Megapolis location that is read afterwards.
        Input("background");
        Restart();
        Assert.Equal(kept, Save.Locations.Single(l => l.Name == "Megapolis").UserDisplayName);
        AssertNoExceptions();
    }

    [Fact]
    public void ACityNameTypedThenDismissedIsNotKept()
    {
        BootIntoCityWith(save => { });

        Input("press LocationNameText.ChangeLocationName");
        // The player types a name and closes the keyboard without confirming it.
        TouchScreenKeyboard.Finish("Sunny Side", true);
        // Two frames give the game time to see the keyboard's finished state and react to it.
        EngineLoop.RunFrames(2);

        Assert.Equal(string.Empty, Field.Instance.UserDisplayName);
        Assert.Equal("Locations/Megapolis", Find<LocationNameText>().GetComponent<Text>().text);
        AssertNoExceptions();
    }

    [Fact]
    public void TheRatePromptComesAfterTheFirstHoursAndRatingOpensTheStoreForGood()
    {
        BootPastTutorial();
        // The first start is moved six hours back. That is past the threshold, which the theory
        // below puts between 1 and 5 hours.
        ObscuredPrefs.SetString(PrefNames.FirstStartTime, DateTime.UtcNow.AddHours(-6).ToString("O"));
        EnterCity();
        EngineLoop.RunSeconds(1f);

        var rate = Find<RateGameScreen>();
        Assert.NotNull(rate);
        // While the rate screen is open, MainUiSystem reports it as the Tutorial popup.
        Assert.Equal(Popups.Tutorial, Find<MainUiSystem>().CurrentPopup);
        Input("press RateGameScreen.ShowRateSuccess");
        Input("press RateGameScreen.RateSuccess");
        EngineLoop.RunSeconds(1f);

        // Rating opens the store page built from the app's identifier.
        Assert.Equal("market://details?id=" + Application.identifier, Application.LastOpenedUrl);
        Assert.Null(Find<RateGameScreen>());
        Assert.Equal(Popups.None, Find<MainUiSystem>().CurrentPopup);
        // RateGame turned false means the prompt is switched off for good.
        Assert.False(Save.RateGame);
        Input("background");
        Restart();
        // Even with the last view 30 days back, well past the interval the theory shows, the
        // prompt must not come again after rating.
        ObscuredPrefs.SetString(PrefNames.LastRatePopupView, DateTime.UtcNow.AddDays(-30).ToString("O"));
        EnterCity();
        Assert.Null(Find<RateGameScreen>());
        AssertNoExceptions();
    }

    [Fact]
    public void TheFirstStartTimeReadBackFromThePrefsFileStillBringsThePrompt()
    {
        BootPastTutorial();
        ObscuredPrefs.SetString(PrefNames.FirstStartTime, DateTime.UtcNow.AddHours(-6).ToString("O"));
        // The restart between writing the pref and entering the city makes the first-start time
        // come back from the prefs file rather than from memory.
        Restart();
        EnterCity();
        EngineLoop.RunSeconds(1f);

        Assert.NotNull(Find<RateGameScreen>());
        AssertNoExceptions();
    }

    [Fact]
    public void NotLikingTheGameOpensTheMailAndThePromptComesAgainLater()
    {
        BootPastTutorial();
        ObscuredPrefs.SetString(PrefNames.FirstStartTime, DateTime.UtcNow.AddHours(-6).ToString("O"));
        EnterCity();
        EngineLoop.RunSeconds(1f);

        Input("press RateGameScreen.ShowRateFail");
        Input("press RateGameScreen.RateFail");
        EngineLoop.RunSeconds(1f);

        Assert.StartsWith("mailto:", Application.LastOpenedUrl);
        Assert.Null(Find<RateGameScreen>());
        // RateGame stays true after a dislike, which keeps the prompt eligible to return later.
        Assert.True(Save.RateGame);
        AssertNoExceptions();
    }

    /// <summary>
    /// Rows: 1 hour is too early, and 5 hours is enough. High capital shows the prompt after only 1
    /// hour. After 30 days, a prompt seen 24 hours ago blocks a new one, while one seen 7 days ago
    /// does not. A value of -1 means no earlier view, so no last-view pref is written.
    /// </summary>
    [Theory]
    [InlineData(1, 0, -1, false)]
    [InlineData(5, 0, -1, true)]
    [InlineData(1, 100000, -1, true)]
    [InlineData(30 * 24, 0, 24, false)]
    [InlineData(30 * 24, 0, 7 * 24, true)]
    public void TheRatePromptWaitsForTheFirstHoursOrPrestigeThenForItsInterval(int hoursSinceFirstStart, double capital, int hoursSinceLastPrompt, bool shown)
    {
        BootPastTutorial(save => MetaSave.Capital(save, "Megapolis", capital));
        ObscuredPrefs.SetString(PrefNames.FirstStartTime, DateTime.UtcNow.AddHours(-hoursSinceFirstStart).ToString("O"));
        if (hoursSinceLastPrompt >= 0)
        {
            ObscuredPrefs.SetString(PrefNames.LastRatePopupView, DateTime.UtcNow.AddHours(-hoursSinceLastPrompt).ToString("O"));
        }

        EnterCity();
        EngineLoop.RunSeconds(1f);

        Assert.Equal(shown, Find<RateGameScreen>() != null);
    }
}
