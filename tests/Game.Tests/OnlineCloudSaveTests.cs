/*
 * Checks the cloud save through the settings screen and at startup, against the NakamaServer
 * storage that the test reads and writes directly. CloudSave reads the player's record, and
 * UploadSave writes a record as if another device had uploaded it, so tests can stage a record
 * before a restart. The cloud needs a Facebook login first, which LogInFromPopup gets through the
 * need-Facebook popup. The new-phone test points the persistent data path at a fresh folder so the
 * game starts without prefs or saves.
 */
using System;
using System.Globalization;
using System.IO;
using Cloud;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Nakama;
using Saves;
using UI;
using UnityEngine;
using Utils;
using Xunit;

/// <summary>
/// Job 32: the cloud settings screen's save and load, the autosave switch, and the sync prompt for
/// a cloud save another device made.
/// </summary>
public class OnlineCloudSaveTests : OnlineTest
{
    private static Enums.Popups Popup
    {
        get { return PersistentSingleton<MainUiSystem>.Instance.CurrentPopup; }
    }

    private static int Gems
    {
        get { return PersistentSingleton<ScoreSystem>.Instance.Gems; }
    }

    /// <summary>The save in the player's cloud record, or null.</summary>
    private static OnlineSaveData CloudSave
    {
        get
        {
            // This reads the record of the session's user. It gives null until something has been
            // uploaded.
            string record = NakamaServer.ReadStorage(SessionUser, CloudService.NakamaSaveBucket, CloudService.NakamaSaveCollection, CloudService.NakamaSaveFbRecord);
            return record == null ? null : CloudSaveRecord.FromJson(record);
        }
    }

    /// <summary>Puts a save with these gems in the player's cloud record, as a device uploaded it.</summary>
    private static void UploadSave(string deviceId, int gems)
    {
        var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
        // The JSON round trip makes a separate copy, so changing DeviceId and Gems leaves the
        // game's own save untouched.
        var copy = JsonUtility.FromJson<OnlineSaveData>(JsonUtility.ToJson(save));
        copy.DeviceId = deviceId;
        copy.Gems = gems;
        NakamaServer.WriteStorage(SessionUser, CloudService.NakamaSaveBucket, CloudService.NakamaSaveCollection, CloudService.NakamaSaveFbRecord, new CloudSaveRecord(copy).ToJson());
    }

    /// <summary>On the main menu: opens the cloud settings screen.</summary>
    private static void OpenCloudSettings()
    {
        Input("press ScreenChangeButton.GoToNextScreen @SettingsButton");
        Input("wait 1");
        Input("press ScreenChangeButton.GoToNextScreen @CloudSettingsButton");
        EngineLoop.RunSeconds(0.5f);
    }

    /// <summary>Logs in to Facebook from the main menu's need-Facebook popup.</summary>
    private static void LogInFromPopup()
    {
        // A save press without a login is what raises the need-Facebook popup, and it serves here
        // as the way into the login.
        Input("press SaveSettingsScreen.SaveButton");
        Assert.Equal(Enums.Popups.CloudNeedFacebook, Popup);
        Input("press NeedFacebookPopup.FacebookLogin");
        EngineLoop.RunSeconds(2f);
    }

    [Fact]
    public void SaveUploadsTheCompressedSaveAndAnotherPhoneLoadsIt()
    {
        // The save is edited before the boot, so the first phone starts with 250 gems.
        EditSave(save => save.Gems = 250);
        Boot();
        OpenCloudSettings();
        LogInFromPopup();
        int gems = Gems;

        Input("press SaveSettingsScreen.SaveButton");
        EngineLoop.RunSeconds(0.5f);

        Assert.Equal(Enums.Popups.CloudSaved, Popup);
        // The switch under the popup takes no click.
        Assert.Contains("is under the open popup", Input("click AutosaveToggle"));
        // The autosave pref stays off because the click never reached the switch.
        Assert.False(ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, false));
        // The upload finishes later, so the test waits until the record appears.
        RunUntil(() => CloudSave != null);
        // This time is taken after the upload was seen, which makes it an upper bound for the
        // record's UpdatedAt.
        var uploaded = DateTime.UtcNow;
        Assert.Equal(gems, CloudSave.Gems);
        Input("press MainUiSystem.HideCurrentPopup");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(Enums.Popups.None, Popup);
        // The record carries this device's NakamaUsedId. That is the value the startup offer
        // compares against.
        Assert.Equal(ObscuredPrefs.GetString(PrefNames.NakamaUsedId), CloudSave.DeviceId);

        // A new phone: its own prefs and saves, nobody logged in to Facebook yet.
        FB.ResetAll();
        // The new path gives a second boot with empty prefs and saves on the same server.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(DataPath, "new-phone"));
        Boot();
        OpenCloudSettings();
        LogInFromPopup();
        // The new phone's gems differ from the uploaded ones, so the equality after loading shows
        // the load worked.
        Assert.NotEqual(gems, Gems);

        Input("press SaveSettingsScreen.LoadButton");
        EngineLoop.RunSeconds(1f);
        // Loading asks for confirmation through SaveSync before it replaces the local save.
        Assert.Equal(Enums.Popups.SaveSync, Popup);
        Input("press SaveSyncPopup.YesClick");
        EngineLoop.RunSeconds(2f);

        Assert.Equal(Enums.Popups.CloudLoaded, Popup);
        Assert.Equal(gems, Gems);
        // The record still tells when its save was made.
        Assert.True(DateTime.Parse(CloudSave.UpdatedAt, null, DateTimeStyles.RoundtripKind) <= uploaded);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("press SaveSettingsScreen.SaveButton")]
    [InlineData("press SaveSettingsScreen.LoadButton")]
    [InlineData("click AutosaveToggle")]
    public void WithoutFacebookTheCloudAsksForIt(string press)
    {
        Boot();
        OpenCloudSettings();

        Input(press);

        Assert.Equal(Enums.Popups.CloudNeedFacebook, Popup);
        Assert.False(ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, false));
        AssertNoExceptions();
    }

    [Fact]
    public void AutosaveSwitchedOnUploadsAndKeepsUploadingOnEachSave()
    {
        Boot();
        OpenCloudSettings();
        LogInFromPopup();

        // Switching autosave on after the login also starts an upload, which the wait below waits
        // for.
        Input("click AutosaveToggle");

        Assert.True(ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, false));
        RunUntil(() => CloudSave != null);

        // The next full save (opening a city saves before the scene changes) goes to the cloud
        // record too.
        UploadSave("marker", 0);
        Input("press ScreenChangeButton.GoToNextScreen @CloudSettingsScreen");
        EngineLoop.RunSeconds(1f);
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        RunUntil(() => CloudSave.DeviceId != "marker");

        Restart();
        OpenCloudSettings();
        // The click after the restart switches autosave off. Reading with a default of true proves
        // that a stored false was written.
        Input("click AutosaveToggle");
        Assert.False(ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, true));
        AssertNoExceptions();
    }

    [Fact]
    public void AnotherDevicesCloudSaveIsOfferedAtStartAndYesRestartsWithIt()
    {
        Boot();
        OpenCloudSettings();
        LogInFromPopup();
        // A record from another device, with 777 gems, is written before the restart so the
        // startup can find it.
        UploadSave("another-device", 777);

        Restart();
        EngineLoop.RunSeconds(1f);

        Assert.Equal(Enums.Popups.SaveSync, Popup);
        Input("press SaveSyncPopup.YesClick");
        EngineLoop.RunSeconds(2f);
        Assert.Equal(Enums.Popups.CloudLoaded, Popup);
        Assert.Equal(777, Gems);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void NoOfferForThisDevicesSaveOrOneAlreadyDeclined(bool thisDevice)
    {
        Boot();
        OpenCloudSettings();
        LogInFromPopup();
        // With this device's own id, no offer should come. With another id, the offer is declined
        // once, and the next restart must not offer it again.
        UploadSave(thisDevice ? ObscuredPrefs.GetString(PrefNames.NakamaUsedId) : "another-device", 777);
        if (!thisDevice)
        {
            Restart();
            EngineLoop.RunSeconds(1f);
            Assert.Equal(Enums.Popups.SaveSync, Popup);
            Input("press SaveSyncPopup.NoClick");
        }

        Restart();
        EngineLoop.RunSeconds(1f);

        Assert.NotEqual(Enums.Popups.SaveSync, Popup);
        // The staged 777 gems must never have been loaded.
        Assert.NotEqual(777, Gems);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LoadingWithoutACloudSaveOrServerShowsTheCloudError(bool offline)
    {
        Boot();
        OpenCloudSettings();
        LogInFromPopup();
        // This closes the popup left after the login, so the load press reaches the screen.
        Input("press MainUiSystem.HideCurrentPopup");
        // Offline makes the server unreachable. Online, nothing has been uploaded, so the load
        // finds no record.
        NakamaServer.Offline = offline;

        Input("press SaveSettingsScreen.LoadButton");
        // The six seconds leave time for the failing load to end in the error popup.
        EngineLoop.RunSeconds(6f);

        Assert.Equal(Enums.Popups.CloudError, Popup);
        Input("press MainUiSystem.HideCurrentPopup");
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal(Enums.Popups.None, Popup);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("TurnOnAutoSave", true)]
    [InlineData("TurnOffAutoSave", false)]
    public void AfterAFacebookLoginTheAutosaveQuestionSetsTheSwitch(string answer, bool on)
    {
        EditSave(save => save.Tutorials = false);
        BootIntoProfile();
        LogInFromProfile();
        Assert.Equal(Enums.Popups.CloudAutosave, Popup);

        Input("press AutosaveTogglePopup." + answer);
        EngineLoop.RunSeconds(0.5f);
        // The default is the opposite of the expected value, so the check passes only if the
        // answer stored the pref.
        Assert.Equal(on, ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, !on));
        Assert.Equal(Enums.Popups.None, Popup);
        AssertNoExceptions();
    }
}
