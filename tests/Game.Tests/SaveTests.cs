/*
 * Tests the game's saving and loading by driving a booted game through inputs and events, then
 * reading back the save file, the copy kept in ObscuredPrefs and the last save the SaveSystem
 * holds. Restart and RestartWithSave reload the game, so a value that survives them was written
 * and read back. A save is written on entering a city, on going to the background, on the autosave
 * clock and on certain game events. At start the file is read first, then the prefs copy, then the
 * defaults. Every test expects no save file right after Boot.
 */
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Avatars;
using Events;
using Saves;
using UnityEngine;
using Utils;
using Xunit;

public class SaveTests : GameTest
{
    /// <summary>
    /// The tests treat this file's existence as proof that a save was written, so each one deletes
    /// it or checks it before the step under test.
    /// </summary>
    private string SavePath
    {
        get { return Path.Combine(DataPath, "file.sv"); }
    }

    private static OnlineSaveData LastSave
    {
        get { return PersistentSingleton<SaveSystem>.Instance.GetLastSave(); }
    }

    private static string PrefsCopy
    {
        // The empty-string default means an empty result shows that no prefs copy was written.
        get { return ObscuredPrefs.GetString(PrefNames.SaveData, string.Empty); }
    }

    /// <summary>
    /// The save text of a started game whose player holds the given gems.
    /// </summary>
    private string SaveWithGems(int gems)
    {
        Boot();
        var save = LastSave;
        save.Gems = gems;
        string json = JsonUtility.ToJson(save);
        // Reset discards the booted game, so the test's own Boot starts fresh and only the
        // returned text carries the gems.
        EngineLoop.Reset();
        return json;
    }

    [Fact]
    public void OpeningACitySavesAndARestartLoadsWhatWasSaved()
    {
        Boot();
        Assert.False(File.Exists(SavePath));

        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Assert.True(File.Exists(SavePath));
        Assert.NotEmpty(PrefsCopy);

        // This event also triggers a save (see TheSaveEventsSaveTheFileAndThePrefsCopy), so the
        // restart loads the new name.
        PersistentSingleton<EventManager>.Instance.TriggerEvent(new DisplayNameChanged("Builder"));
        Restart();

        Assert.Equal("Builder", LastSave.PlayerDisplayName);
        AssertNoExceptions();
    }

    [Fact]
    public void LeavingTheGameInTheCityKeepsItsBuildingsForTheNextStart()
    {
        Boot();
        RestartWithSave(save =>
        {
            save.Tutorials = false;
            save.Locations[0].Coins = 500;
            save.Locations[0].UserBuildings = new[]
            {
                new UserBuildingSaveData {Name = "CityHall", Level = 3, Position = new SerializableVector3(-2, -2, 0)}
            };
        });
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        Input("wait 1");
        // The file is deleted so that the text read after going to the background can only come
        // from that save.
        File.Delete(SavePath);

        Input("background");
        string written = File.ReadAllText(SavePath);
        Restart();

        var city = LastSave.Locations[0];
        Assert.Equal(500, city.Coins);
        var hall = city.UserBuildings.Single(b => b.Name == "CityHall");
        Assert.Equal(3, hall.Level);
        Assert.Equal(-2f, hall.Position.x);
        Assert.Equal(-2f, hall.Position.y);
        // The building's wait start time is written to JSON as a quoted string and must load back
        // with exactly the same text.
        Assert.Contains("\"CoinsWaitingStartTime\":\"" + hall.CoinsWaitingStartTime + "\"", written);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData(true, true, 7)]
    [InlineData(false, true, 9)]
    [InlineData(false, false, 0)]
    public void AStartLoadsTheFileElseThePrefsCopyElseTheDefaults(bool file, bool prefs, int gems)
    {
        // Both texts are made before the Boot under test. Each call boots and resets its own game.
        string fileSave = SaveWithGems(7);
        string prefsSave = SaveWithGems(9);
        // Unparsable text makes the file unusable, so loading has to fall back to the prefs copy.
        // For example, the case (false, true, 9) loads 9 gems from the prefs copy.
        File.WriteAllText(SavePath, file ? fileSave : "{ not a save");
        ObscuredPrefs.SetString(PrefNames.SaveData, prefs ? prefsSave : string.Empty);

        Boot();

        Assert.Equal(gems, (int) Find<ScoreSystem>().Gems);
        AssertNoExceptions();
    }

    [Fact]
    public void TheAutosaveClockSavesEveryFiveMinutes()
    {
        Boot();
        float frameTime = EngineLoop.FrameTime;
        // Ten minutes of the menu in long frames, which the clock adds up as it does short ones.
        EngineLoop.FrameTime = 0.25f;
        try
        {
            // With 0.25 s frames the clock must fire between AutoSaveTime - 1 and AutoSaveTime + 1
            // seconds after boot. This proves it counts seconds, not frames.
            EngineLoop.RunSeconds(SaveSystem.AutoSaveTime - 1);
            Assert.False(File.Exists(SavePath));
            EngineLoop.RunSeconds(2);
            Assert.True(File.Exists(SavePath));
            Assert.NotEmpty(PrefsCopy);

            // After a save the clock starts again, so one more full period writes the deleted file
            // again.
            File.Delete(SavePath);
            EngineLoop.RunSeconds(SaveSystem.AutoSaveTime);
            Assert.True(File.Exists(SavePath));
        }
        finally
        {
            // Restored in finally so that later tests run at the usual frame time even if an
            // assertion fails.
            EngineLoop.FrameTime = frameTime;
        }
    }

    [Fact]
    public void LosingFocusSavesOnlyTheFile()
    {
        Boot();

        Input("background");

        Assert.True(File.Exists(SavePath));
        // Going to the background writes only the file. The prefs copy stays empty.
        Assert.Empty(PrefsCopy);
        AssertNoExceptions();
    }

    [Theory]
    [InlineData("X2BoosterUsed")]
    [InlineData("AvatarSelect")]
    [InlineData("DisplayNameChanged")]
    public void TheSaveEventsSaveTheFileAndThePrefsCopy(string saveEvent)
    {
        Boot();

        // The avatar is taken from the free list so that the selection event carries a real
        // avatar.
        IGameEvent e = saveEvent == "X2BoosterUsed" ? new X2BoosterUsed()
            : saveEvent == "AvatarSelect" ? new AvatarSelectEvent(ResourceLoader.GetData<AvatarList>("Avatars/FreeAvatars").Avatars[1])
            : (IGameEvent) new DisplayNameChanged("Builder");
        PersistentSingleton<EventManager>.Instance.TriggerEvent(e);

        Assert.True(File.Exists(SavePath));
        Assert.NotEmpty(PrefsCopy);
        AssertNoExceptions();
    }

    /// <summary>
    /// A save from another version: an achievement the game no longer has is skipped, and the
    /// wonders of a city it does not hold yet go under the last city it holds.
    /// </summary>
    [Fact]
    public void ASaveWithAnUnknownAchievementAndWithoutTheLastCityLoads()
    {
        Boot();
        // The last achievement the game knows, which gets level 2 in the edited save while every
        // other known one gets 0.
        var known = LastSave.Achievements.Last().Name;
        RestartWithSave(save =>
        {
            // "Retired" is put first, so loading must skip an unknown name before it reaches the
            // known entries.
            save.Achievements = new[] {new AchievementSaveData {Name = "Retired", Level = 1}}
                .Concat(save.Achievements.Select(a => new AchievementSaveData {Name = a.Name, Level = a.Name == known ? 2 : 0})).ToArray();
            // Dropping the last location leaves its wonders with no city in the save. The test
            // expects them all under the last city that remains.
            save.Locations = save.Locations.Take(save.Locations.Length - 1).ToArray();
        });

        var achievement = Find<Achievements.AchievementSystem>().ActiveAchievements.Single(a => a.Data.SystemName == known);
        Assert.Equal(2, achievement.CurrentLevel);
        var wonders = PersistentSingleton<Locations.BuildingsPool>.Instance.GetAllWonders();
        Assert.Equal(ResourceLoader.GetData<Locations.BuildingsList>("Locations/Buildings_Wonders").Buildings.Length, wonders.Count);
        Assert.All(wonders, w => Assert.Equal(LastSave.Locations.Last().Name, w.Location.Name));
        // Loading stays in the main menu. A bad save does not send the game to another scene.
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        AssertNoExceptions();
    }
}
