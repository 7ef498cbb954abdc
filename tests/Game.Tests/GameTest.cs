using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Nakama;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts in a new stand-in world with its prefs and saves in a temporary folder, an
/// empty game server with its own folder beside it, and no Facebook login.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;
    private readonly string _serverPath;

    protected GameTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        _serverPath = DataPath + "-server";
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", null);
        Environment.SetEnvironmentVariable("NAKAMA_SERVER_PATH", _serverPath);
        Debug.WriteToConsole = false;
        EngineLoop.PaceToWallClock = false;
        EngineLoop.Reset();
        NakamaServer.Reset();
        FB.ResetAll();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try
        {
            Directory.Delete(DataPath, true);
            Directory.Delete(_serverPath, true);
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// Starts the game as the player does and waits on the main menu.
    /// </summary>
    protected void Boot()
    {
        GameHost.Boot();
        Assert.True(GameHost.RunUntilScene("MainMenu"));
        EngineLoop.RunSeconds(0.5f);
    }

    /// <summary>
    /// Starts again on the same device, as after the system ended the game: prefs and save files
    /// stay, the world is new. (No OnApplicationQuit: its flags would outlive the world here, as
    /// statics, where a new process has them fresh.)
    /// </summary>
    protected void Restart()
    {
        Boot();
    }

    /// <summary>
    /// Saves the game as it stands with a change to the save (a date, a flag, a balance), as if
    /// that had come about while the game was closed, and starts again on it.
    /// </summary>
    protected void RestartWithSave(Action<Saves.OnlineSaveData> change)
    {
        var saves = Utils.PersistentSingleton<Saves.SaveSystem>.Instance;
        saves.SaveOnlyToFile();
        var save = saves.GetLastSave();
        change(save);
        saves.SetLastSave(save);
        Restart();
    }

    /// <summary>
    /// Boots and opens the unlocked first city with a tap on the main menu, as the player does.
    /// </summary>
    protected void BootIntoCity()
    {
        Boot();
        Input("tap 540 960");
        Assert.True(GameHost.RunUntilScene("Location"));
        EngineLoop.RunSeconds(1f);
    }

    /// <summary>
    /// One line of the player's input, as the start takes it.
    /// </summary>
    protected static string Input(string line)
    {
        return GameHost.Execute(line);
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// No script threw on the way, as Unity would have logged it.
    /// </summary>
    protected static void AssertNoExceptions()
    {
        Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n\n", EngineLoop.Exceptions.Select(e => e.ToString())));
    }
}
