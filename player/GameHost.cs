using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lean.Touch;
using Locations;
using Tower;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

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
                string filter = words.Length > 2 && words.Last().StartsWith("@") ? words.Last().Substring(1) : null;
                string result = Press(words[1], filter, words.Skip(2).Take(words.Length - 2 - (filter != null ? 1 : 0)).ToArray());
                EngineLoop.RunFrames(2);
                return result;
            case "drag":
                var from = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                var to = new Vector2(float.Parse(words[3], CultureInfo.InvariantCulture), float.Parse(words[4], CultureInfo.InvariantCulture));
                LeanTouch.SimulateDown(from);
                EngineLoop.RunFrames(2);
                for (int i = 1; i <= 10; i++)
                {
                    LeanTouch.SimulateMove(from + (to - from) * (i / 10f));
                    EngineLoop.RunFrames(1);
                }

                LeanTouch.SimulateUp();
                EngineLoop.RunFrames(3);
                return "dragged " + from + " to " + to;
            case "tap":
                LeanTouch.SimulateTap(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
                EngineLoop.RunFrames(3);
                return "tapped " + words[1] + " " + words[2];
            case "show":
                return Show();
            default:
                return "unknown input: " + line;
        }
    }

    /// <summary>
    /// What the player would see: the scene, the menu screen and popup, and the scene's state.
    /// </summary>
    public static string Show()
    {
        string scene = SceneManager.GetActiveScene().name;
        var ui = UnityEngine.Object.FindObjectOfType<MainUiSystem>();
        string text = "scene " + scene + (ui != null ? ", screen " + ui.CurrentScreen + ", popup " + ui.CurrentPopup : string.Empty);
        var data = UnityEngine.Object.FindObjectOfType<DataShareSystem>();
        var score = UnityEngine.Object.FindObjectOfType<ScoreSystem>();
        if (data == null || score == null)
        {
            return text;
        }

        text += ", gems " + score.Gems;
        if (ui != null && ui.CurrentScreen == Enums.MenuScreens.Locations)
        {
            var locations = ResourceLoader.GetData<LocationsList>("LocationsList").Locations.Array.TakeWhile(l => !l.Hidden);
            text += "\n  locations: " + string.Join(", ", locations.Select(l => l.Name + (l.Unlocked ? "" : " (locked, " + l.UnlockPrice + " crowns)")));
        }

        var location = data.CurrentLocation;
        if (scene == "Location" && location != null)
        {
            text += "\n  " + location.Name + ": coins " + score.GetCoins(location.Name).ToString("F0", CultureInfo.InvariantCulture)
                    + ", crowns " + score.GetCrowns(location.Name).ToString("F2", CultureInfo.InvariantCulture);
            foreach (var b in PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(location.Name))
            {
                var up = b.UpgradeComponent;
                text += "\n  " + b.Name + " level " + up.Level + (up.UpgradeInProgress ? " (upgrading, " + Mathf.CeilToInt(up.TimeLeft) + " s left)" : "")
                        + (b.IsoObject.position.x > -50 ? " at " + b.IsoObject.position + ", on screen " + OnScreen(b.transform.position) : " (not built)");
            }
        }

        var game = UnityEngine.Object.FindObjectOfType<TowerGameSystem>();
        if (scene == "Tower" && game != null && game.ActiveBuilder != null)
        {
            text += "\n  tower " + location.Name + " (" + location.GameMode + "): " + game.CurrentState + ", height " + (game.ActiveBuilder.TowerHeight - 1)
                    + ", best " + score.GetBestScore(location.Name) + ", coins " + score.GetCoins(location.Name).ToString("F0", CultureInfo.InvariantCulture);
        }

        return text;
    }

    private static string OnScreen(Vector3 world)
    {
        var p = Camera.main.WorldToScreenPoint(world);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    /// <summary>
    /// Calls a handler by name ("Type.Method"), as a scene button's onClick would, on the live
    /// object of that type.
    /// </summary>
    public static string Press(string handler, string filter, params string[] args)
    {
        int dot = handler.LastIndexOf('.');
        string typeName = handler.Substring(0, dot);
        string methodName = handler.Substring(dot + 1);
        var target = UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour))
            .FirstOrDefault(o => (o.GetType().Name == typeName || o.GetType().FullName == typeName) && (filter == null || Refers((Component) o, filter)));
        if (target == null)
        {
            return "no live " + typeName + (filter != null ? " for " + filter : "");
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
        return "pressed " + handler + (filter != null ? " for " + filter : "");
    }

    /// <summary>
    /// Whether a button is the one for the named thing: its object's path names it, or one of its
    /// fields holds an object of that name (the building a panel shows, say).
    /// </summary>
    private static bool Refers(Component component, string name)
    {
        for (var t = component.transform; t != null; t = t.parent)
        {
            if (t.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }

        for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(component) is UnityEngine.Object value && value != null && value.name.Replace("(Clone)", "") == name)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
