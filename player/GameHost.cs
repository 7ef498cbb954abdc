using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays Unity's part for the game: creates what the boot scene holds, creates each scene's own
/// objects when that scene loads, runs the frame loop and turns typed lines into the player's input.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// A new world: the boot scene's objects are created and start the game.
    /// </summary>
    public static void Boot()
    {
        EngineLoop.Reset();
        SceneManager.SceneBuilder = SceneContents.Build;
        SceneContents.Build(SceneManager.BootScene);
    }

    /// <summary>
    /// Runs frames until the named scene is active; false if it did not come in time.
    /// </summary>
    public static bool RunUntilScene(string sceneName, float maxSeconds = 30f)
    {
        return EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == sceneName, maxSeconds);
    }

    /// <summary>
    /// Carries out one line of input and says what it did.
    /// </summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return null;
        }

        switch (words[0].ToLowerInvariant())
        {
            case "wait":
                float seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                EngineLoop.RunSeconds(seconds);
                return "waited " + seconds + " s";
            case "key":
                Input.Press((KeyCode) Enum.Parse(typeof(KeyCode), words[1], true));
                EngineLoop.RunFrames(2);
                return "pressed key " + words[1];
            case "press":
                string result = Press(words[1], words.Skip(2).ToArray());
                EngineLoop.RunFrames(2);
                return result;
            case "scene":
                return "scene " + SceneManager.GetActiveScene().name;
            default:
                return "unknown input: " + line;
        }
    }

    /// <summary>
    /// Calls a handler by name ("Type.Method"), as a scene button's onClick would, on the live
    /// object of that type.
    /// </summary>
    public static string Press(string handler, params string[] args)
    {
        int dot = handler.LastIndexOf('.');
        string typeName = handler.Substring(0, dot);
        string methodName = handler.Substring(dot + 1);
        var target = UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour))
            .FirstOrDefault(o => o.GetType().Name == typeName || o.GetType().FullName == typeName);
        if (target == null)
        {
            return "no live " + typeName;
        }

        var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
        if (method == null)
        {
            return "no handler " + handler + " taking " + args.Length + " argument(s)";
        }

        var parameters = method.GetParameters();
        var values = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
        {
            var type = parameters[i].ParameterType;
            values[i] = type.IsEnum ? Enum.Parse(type, args[i], true) : Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
        }

        method.Invoke(target, values);
        return "pressed " + handler;
    }
}
