using System;
using Cloud;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Nakama;
using Saves;
using UI.LocationTabs;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// What the online tests share: the stand-in Facebook user, the game server's account of this
/// device, and a save prepared as an earlier run would have left it.
/// </summary>
public abstract class OnlineTest : GameTest
{
    protected const string FacebookUser = "10000000001";
    protected const string PrestigeBoard = "ec64e429-c6f1-4675-96b2-ca55857c2c95";
    protected const string MegapolisTowerBoard = "e231f8d0-b9c9-4eea-a100-b03feec3ab00";

    protected static string SessionToken
    {
        get { return ObscuredPrefs.GetString(PrefNames.NakamaSessionKey); }
    }

    /// <summary>The server's user of the device id this install logs in with.</summary>
    protected static string DeviceUser
    {
        get { return NakamaServer.FindUserByDevice(ObscuredPrefs.GetString(PrefNames.NakamaUsedId)); }
    }

    /// <summary>The user the game's session belongs to.</summary>
    protected static string SessionUser
    {
        get { return NSession.Restore(SessionToken).Id; }
    }

    /// <summary>Boots once and changes the save, which the next start loads.</summary>
    protected void EditSave(Action<OnlineSaveData> edit)
    {
        Boot();
        var saves = PersistentSingleton<SaveSystem>.Instance;
        var save = saves.GetLastSave();
        edit(save);
        saves.SetLastSave(save);
    }

    /// <summary>
    /// Runs frames until the condition holds. Work on the game's worker threads (compressing a cloud
    /// save) takes real time, while frames here take next to none.
    /// </summary>
    protected static void RunUntil(Func<bool> condition)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            EngineLoop.Frame();
            System.Threading.Thread.Sleep(1);
        }

        Assert.True(condition());
    }

    /// <summary>Opens the city and its profile tab.</summary>
    protected void BootIntoProfile()
    {
        BootIntoCity();
        Input("press LocationTabsSystem.set_CurrentTab Profile");
    }

    /// <summary>Presses the profile tab's Facebook login button.</summary>
    protected static void LogInFromProfile()
    {
        Input("press ProfileTab.FacebookLogin");
        EngineLoop.RunSeconds(2f);
    }
}

/// <summary>
/// Job 30: the device login at start, the session kept for the next start, and the Facebook login
/// and logout from the city's profile tab.
/// </summary>
public class OnlineLoginTests : OnlineTest
{
    [Theory]
    [InlineData(0, true)]
    [InlineData(-2, false)]
    public void BootRegistersTheDeviceAndTheNextStartReusesItsSessionUntilItExpires(int serverClockMinutes, bool reused)
    {
        // A server clock two minutes behind the device's issues a token that has expired by the
        // device's clock at the next start.
        NakamaServer.ClockOffset = TimeSpan.FromMinutes(serverClockMinutes);
        Boot();

        Assert.True(NakamaClient.Connected);
        string user = DeviceUser;
        Assert.NotNull(user);
        Assert.Equal(user, SessionUser);
        string token = SessionToken;

        Restart();

        Assert.True(NakamaClient.Connected);
        Assert.Equal(reused, token == SessionToken);
        Assert.Equal(user, SessionUser);
        AssertNoExceptions();
    }

    [Fact]
    public void FacebookLoginLinksTheAccountPaysOnceAndLogoutReturnsToTheDevice()
    {
        BootIntoProfile();
        var score = PersistentSingleton<ScoreSystem>.Instance;
        int gems = (int)score.Gems;
        string user = DeviceUser;

        LogInFromProfile();

        Assert.True(FB.IsLoggedIn);
        Assert.Equal(user, NakamaServer.FindUserByFacebook(FacebookUser));
        Assert.Equal(gems + score.OtherSettings.GemsByFacebookLogin, (int)score.Gems);
        var profile = Find<ProfileTab>();
        Assert.True(profile.FbNotHaveFriendsPanel.activeSelf);

        Input("press ProfileTab.FacebookLogout");
        EngineLoop.RunSeconds(1f);

        Assert.False(FB.IsLoggedIn);
        Assert.True(NakamaClient.Connected);
        Assert.Equal(user, SessionUser);
        Assert.True(profile.AnonPanel.activeSelf);

        LogInFromProfile();

        Assert.True(FB.IsLoggedIn);
        Assert.Equal(gems + score.OtherSettings.GemsByFacebookLogin, (int)score.Gems);
        AssertNoExceptions();
    }

    [Fact]
    public void FacebookLoginShowsTheFacebookFriendsWhoPlayWithTheirPrestige()
    {
        try
        {
            // A friend has logged in with Facebook on another phone.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.Combine(DataPath, "friend"));
            Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", "20000000002");
            BootIntoProfile();
            LogInFromProfile();
            NakamaServer.WriteLeaderboardRecord(PrestigeBoard, SessionUser, 1234);

            FB.ResetAll();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
            Environment.SetEnvironmentVariable("FACEBOOK_USER_FRIENDS", "20000000002");
            BootIntoProfile();
            LogInFromProfile();
            EngineLoop.RunSeconds(1f);
        }
        finally
        {
            Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
            Environment.SetEnvironmentVariable("FACEBOOK_USER_FRIENDS", null);
        }

        var profile = Find<ProfileTab>();
        Assert.True(profile.FbFriendsPanel.activeSelf);
        var card = profile.FriendsScrollPanel.GetComponentInChildren<FriendPanel>();
        Assert.Equal("12", card.Prestige.text);
        Assert.NotNull(card.Avatar.sprite);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void ACancelledOrFailedFacebookLoginLeavesTheDeviceAccount(bool cancel, bool errorShown)
    {
        BootIntoProfile();
        int gems = (int)PersistentSingleton<ScoreSystem>.Instance.Gems;
        FB.NextLoginCancelled = cancel;
        FB.NextLoginError = cancel ? null : "Login failed";

        LogInFromProfile();

        Assert.False(FB.IsLoggedIn);
        Assert.Null(NakamaServer.FindUserByFacebook(FacebookUser));
        Assert.Equal(gems, (int)PersistentSingleton<ScoreSystem>.Instance.Gems);
        var profile = Find<ProfileTab>();
        Assert.True(profile.AnonPanel.activeSelf);
        Assert.Equal(errorShown, profile.FbLoginError.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void AConnectionLostDuringTheFacebookDialogEndsInTheLoginError()
    {
        BootIntoProfile();
        // The connection drops while the Facebook dialog has the screen.
        PersistentSingleton<EventManager>.Instance.AddListener<Events.FocusLoosedByAppEvent>(e => NakamaServer.Offline = true);

        LogInFromProfile();

        Assert.Null(NakamaServer.FindUserByFacebook(FacebookUser));
        var profile = Find<ProfileTab>();
        Assert.True(profile.AnonPanel.activeSelf);
        Assert.True(profile.FbLoginError.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void FacebookLoginOnASecondDeviceSwitchesToTheAccountItIsLinkedTo()
    {
        BootIntoProfile();
        LogInFromProfile();
        string first = DeviceUser;

        // Another phone: its own prefs and saves, nobody logged in to Facebook yet.
        FB.ResetAll();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.Combine(DataPath, "second"));
        BootIntoProfile();
        Assert.NotEqual(first, DeviceUser);

        LogInFromProfile();

        Assert.True(FB.IsLoggedIn);
        Assert.Equal(first, SessionUser);
        Assert.Equal(FacebookUser, NakamaClient.Self.FacebookId);
        AssertNoExceptions();
    }
}
