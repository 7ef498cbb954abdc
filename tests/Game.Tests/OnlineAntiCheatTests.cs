using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using Nakama;
using Saves;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Job 33: gems spent beyond those received and an offline clock moved away from the server's end
/// in a ban or lost income; job 34: the player's country, from the geo service or its fallbacks,
/// on the account and on leaderboard records.
/// </summary>
public class OnlineAntiCheatTests : OnlineTest
{
    /// <summary>
    /// Megapolis with Houses (auto-collect) built two hours ago and collecting for the last hour,
    /// so opening the city prepares an hour's income, which waits for the server's time.
    /// </summary>
    private void EditSaveWithOfflineIncome()
    {
        EditSave(save =>
        {
            save.Tutorials = false;
            var now = DateTime.UtcNow;
            Array.Find(save.Locations, l => l.Name == "Megapolis").UserBuildings = new[]
            {
                new UserBuildingSaveData
                {
                    Name = "Houses",
                    Position = new SerializableVector3(4f, 4f, 0f),
                    Level = 1,
                    UpgradeStartDate = now.AddHours(-2).ToString("O"),
                    UpgradeEndDate = now.AddHours(-2).AddSeconds(10).ToString("O"),
                    CoinsWaitingStartTime = now.AddHours(-1).ToString("O")
                }
            };
        });
    }

    [Theory]
    [InlineData(600, false)]
    [InlineData(601, true)]
    public void GemsSpentOverReceivedByMoreThan500BanThePlayerAndDropTheSession(int spentBefore, bool banned)
    {
        BootIntoProfile();
        // Gems spent earlier that no source gave; the Facebook reward of 100 is the next change.
        ObscuredPrefs.SetInt(PrefNames.GemsSink, spentBefore);
        int disconnects = 0;
        Action<string, string> count = (kind, message) => disconnects += message.StartsWith("Nakama Disconnected") ? 1 : 0;
        Debug.Logged += count;

        LogInFromProfile();

        Debug.Logged -= count;
        var bans = NakamaServer.GetBans(DeviceUser);
        Assert.Equal(banned ? 1 : 0, bans.Count);
        Assert.Equal(banned ? 1 : 0, disconnects);
        if (banned)
        {
            Assert.Contains("\"Reason\": 0", bans[0]);
            Assert.Contains("Gems Diff: 501", bans[0]);
        }

        AssertNoExceptions();
    }

    [Theory]
    [InlineData(0, 0, true, false, false)]
    [InlineData(8, 0, false, true, false)]
    [InlineData(31, 0, false, false, true)]
    [InlineData(0, 120, false, false, false)]
    public void OfflineIncomeIsCheckedAgainstTheServersClock(int daysBehindLastIncome, int serverAheadMinutes, bool paid, bool autocollectOff, bool banned)
    {
        NakamaServer.ClockOffset = TimeSpan.FromMinutes(serverAheadMinutes);
        EditSaveWithOfflineIncome();
        // The last income was paid that many days ahead of the device's clock: it was set back.
        if (daysBehindLastIncome > 0)
        {
            TimeHelper.SetDate(PrefNames.MaxIncomeDate, DateTime.UtcNow.AddDays(daysBehindLastIncome));
        }

        BootIntoCity();
        EngineLoop.RunSeconds(1f);

        Assert.Equal(paid, PersistentSingleton<ScoreSystem>.Instance.GetCoins("Megapolis") >= 1000);
        Assert.Equal(autocollectOff, PersistentSingleton<SaveSystem>.Instance.GetLastSave().AutocollectOff);
        var bans = NakamaServer.GetBans(DeviceUser);
        Assert.Equal(banned, bans.Any(b => b.Contains("\"Reason\": 1")));
        if (serverAheadMinutes > 0)
        {
            // The new offset is kept, so the next check passes if the clock stays (the server
            // tells whole seconds).
            Assert.InRange(ObscuredPrefs.GetDouble(PrefNames.LastTimeDelta, 0), serverAheadMinutes * 60 - 1, serverAheadMinutes * 60 + 1);
        }

        AssertNoExceptions();
    }

    [Fact]
    public void TheGeoServicesCountryGoesOnTheAccountAndTheLeaderboard()
    {
        EditSave(save => Array.Find(save.Locations, l => l.Name == "Megapolis").Capital = 10000);
        using (var geo = new HttpListener())
        {
            int port = FreePort();
            geo.Prefixes.Add("http://127.0.0.1:" + port + "/");
            geo.Start();
            Task.Run(() =>
            {
                while (geo.IsListening)
                {
                    var context = geo.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes("{\"ip\":\"198.51.100.7\",\"country_code\":\"DE\",\"country_name\":\"Germany\"}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            Environment.SetEnvironmentVariable("WWW_HOST_MAP", "freegeoip.net=127.0.0.1:" + port);
            try
            {
                // The lookup is a real request: game time goes at the wall clock's pace meanwhile.
                EngineLoop.PaceToWallClock = true;
                Boot();
                EngineLoop.RunUntil(() => ObscuredPrefs.GetString(PrefNames.MyLastCountry) != string.Empty, 6f);
            }
            finally
            {
                EngineLoop.PaceToWallClock = false;
                Environment.SetEnvironmentVariable("WWW_HOST_MAP", null);
            }
        }

        EngineLoop.RunSeconds(0.5f);
        Assert.Equal("DE", ObscuredPrefs.GetString(PrefNames.MyLastCountry));
        Assert.Equal("DE", NakamaServer.GetSelf(DeviceUser).Location);
        // Leaving the game sends the changed prestige.
        EngineLoop.SetFocus(false);
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal("DE", NakamaServer.GetLeaderboardRecord(PrestigeBoard, DeviceUser).Location);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("DE", "DE")]
    [InlineData(null, "INT")]
    public void WithoutAGeoServiceTheCountryIsTheLastKnownOneOrInt(string cached, string country)
    {
        // A new process knows no lookup but the one in its prefs (the detector keeps the last one
        // in a static field, which an earlier test's world would have left).
        typeof(Cloud.CountryDetector).GetField("_geoData", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        if (cached != null)
        {
            // A lookup of two hours ago, so this start asks again, and fails.
            ObscuredPrefs.SetString(PrefNames.GeoData, "{\"Ip\":\"198.51.100.7\",\"CountryCode\":\"" + cached + "\",\"CountryName\":\"\"}");
            ObscuredPrefs.SetString(PrefNames.LastGeoRequestTime, DateTime.UtcNow.AddHours(-2).ToString("O"));
        }

        Boot();

        Assert.Equal(country, ObscuredPrefs.GetString(PrefNames.MyLastCountry, "INT"));
        Assert.Equal(country, NakamaServer.GetSelf(DeviceUser).Location);
        AssertNoExceptions();
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
