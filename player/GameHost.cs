using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lean.Touch;
using Locations;
using Tower;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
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
                var from = Point(words, 1);
                var to = Point(words, 3);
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
            case "swipe":
                // A swipe over a scrolling list on screen drags the list, as the event system sends
                // it to the list's object: the topmost one under the finger, else the one on screen
                // (the city carousel); elsewhere the finger swipes.
                var lists = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IDragHandler>()
                    .Select(h => ((Component) h).gameObject).Where(o => o.activeInHierarchy).Distinct().ToList();
                var start = Point(words, 1);
                var list = Topmost(lists.Where(o => Covers(o, start)).ToList()) ?? lists.FirstOrDefault();
                if (list != null)
                {
                    DragList(list, Point(words, 1), Point(words, 3));
                }
                else
                {
                    LeanTouch.SimulateSwipe(Point(words, 1), Point(words, 3));
                }

                EngineLoop.RunFrames(3);
                return "swiped " + words[1] + " " + words[2] + " to " + words[3] + " " + words[4];
            case "tap":
                // An open popup's full-screen blocker takes the tap, and so does a menu screen over
                // the city, so it is over the GUI; a tutorial's screens let the taps it asks for through.
                var menu = UnityEngine.Object.FindObjectOfType<MainUiSystem>();
                LeanTouch.SimulateTap(Point(words, 1), OpenPopup(menu) != null || MenuOverCity(menu));
                EngineLoop.RunFrames(3);
                return "tapped " + words[1] + " " + words[2];
            case "background":
                // The player switches to another app, then back, as the device tells the game.
                EngineLoop.SetFocus(false);
                EngineLoop.SetPause(true);
                return "the game is in the background";
            case "foreground":
                EngineLoop.SetPause(false);
                EngineLoop.SetFocus(true);
                EngineLoop.RunFrames(2);
                return "the game is in the foreground";
            case "click":
                return Click(words[1]);
            case "type":
                // The player types into the on-screen keyboard the game opened and confirms.
                string typed = line.Trim().Length > 4 ? line.Trim().Substring(5) : string.Empty;
                if (!TouchScreenKeyboard.Finish(typed))
                {
                    return "no keyboard is open";
                }

                EngineLoop.RunFrames(2);
                return "typed \"" + typed + "\"";
            case "show":
                return Show();
            default:
                return "unknown input: " + line;
        }
    }

    /// <summary>
    /// Drags a list's object from one screen point to another, a step a frame, until it ends the
    /// drag itself; each of its drag handlers hears each step, as the event system sends them.
    /// </summary>
    private static void DragList(GameObject list, Vector2 from, Vector2 to)
    {
        var data = new PointerEventData(EventSystem.current) {pressPosition = from, position = from, pointerDrag = list};
        foreach (var handler in list.GetComponents<IBeginDragHandler>())
        {
            handler.OnBeginDrag(data);
        }

        for (int i = 1; i <= 10 && data.pointerDrag != null; i++)
        {
            var next = from + (to - from) * (i / 10f);
            data.delta = next - data.position;
            data.position = next;
            foreach (var handler in list.GetComponents<IDragHandler>())
            {
                handler.OnDrag(data);
            }

            EngineLoop.RunFrames(1);
        }

        if (data.pointerDrag != null)
        {
            foreach (var handler in list.GetComponents<IEndDragHandler>())
            {
                handler.OnEndDrag(data);
            }
        }
    }

    /// <summary>
    /// Whether an object's rect holds a screen point.
    /// </summary>
    private static bool Covers(GameObject part, Vector2 point)
    {
        var corners = new Vector3[4];
        ((RectTransform) part.transform).GetWorldCorners(corners);
        return point.x >= corners[0].x && point.x <= corners[2].x && point.y >= corners[0].y && point.y <= corners[2].y;
    }

    /// <summary>
    /// The one of these objects that the screen draws last, on top of the others; null for none.
    /// </summary>
    private static GameObject Topmost(List<GameObject> parts)
    {
        return parts.Count == 0 ? null : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
            .SelectMany(root => root.GetComponentsInChildren<Transform>(true)).LastOrDefault(t => parts.Contains(t.gameObject))?.gameObject;
    }

    /// <summary>
    /// The app leaves as a phone's does: it loses focus and is paused, then quits.
    /// </summary>
    public static void Quit()
    {
        EngineLoop.SetFocus(false);
        EngineLoop.SetPause(true);
        EngineLoop.Quit();
    }

    /// <summary>
    /// The screen point written as the two words from the given one on.
    /// </summary>
    private static Vector2 Point(string[] words, int first)
    {
        return new Vector2(float.Parse(words[first], CultureInfo.InvariantCulture), float.Parse(words[first + 1], CultureInfo.InvariantCulture));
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
        // What the player hears: the music (the looping audio), the volumes the settings set.
        var music = UnityEngine.Object.FindObjectsOfType<AudioSource>().LastOrDefault(s => s.loop);
        text += "\n  music " + (music != null && music.clip != null ? music.clip.name + (music.isPlaying ? "" : " (paused)") : "none")
                + ", music volume " + EazyTools.SoundManager.SoundManager.globalMusicVolume.ToString(CultureInfo.InvariantCulture)
                + ", sound volume " + EazyTools.SoundManager.SoundManager.globalUISoundsVolume.ToString(CultureInfo.InvariantCulture);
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
            var cityUi = UnityEngine.Object.FindObjectOfType<UI.LocationTabs.LocationUiSystem>();
            text += cityUi != null && cityUi.State != null ? ", city ui " + cityUi.State.CurrentState : "";
            // The profile: the player's name and picture, the name given to the city.
            var save = PersistentSingleton<Saves.SaveSystem>.Instance.GetLastSave();
            text += "\n  player " + save.PlayerDisplayName + ", avatar " + save.SelectedAvatar + ", city named " + Field.Instance.UserDisplayName;
            foreach (var b in PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(location.Name))
            {
                var up = b.UpgradeComponent;
                text += "\n  " + b.Name + " level " + up.Level + (up.UpgradeInProgress ? " (upgrading, " + Mathf.CeilToInt(up.TimeLeft) + " s left)" : "")
                        + (b.IsoObject.position.x > -50 ? " at " + b.IsoObject.position + ", on screen " + OnScreen(b.transform.position) : " (not built)");
            }

            // The way to the next free wonder, as its side button's bar shows it, and its crowns
            // while the tooltip shows them.
            var free = UnityEngine.Object.FindObjectOfType<Assets.Scripts.UI.LocationTabs.FreeWondersSideButton>();
            text += free != null ? "\n  next free wonder " + (free.TooltipGroup.gameObject.activeInHierarchy ? "at " + free.TooltipGroup.GetComponent<UI.LocationTabs.FreeWondersTooltip>().Count.Count.text + " crowns, " : "")
                                   + Mathf.RoundToInt(free.ProgressBar.ProgressImage.rect.width) + "% of the way" : "";
            var debug = UnityEngine.Object.FindObjectOfType<LocationDebugInfo>();
            text += debug != null ? "\n  debug: " + debug.NeedTowerGamesText.text + " rounds to the next crown, " + debug.TowerGamesTimeText.text + " by rounds, "
                                    + debug.CpsTimeText.text + " by income, variant " + debug.VariantText.text : "";
            var bonus = UnityEngine.Object.FindObjectOfType<ClickBonuses.ClickBonusObject>();
            text += bonus != null ? "\n  a click bonus on screen " + OnScreen(bonus.transform.position) : "";

            // The leaderboard panel, when it is open: its rows on screen, top down, and the player's own.
            var board = UnityEngine.Object.FindObjectOfType<UI.LocationTabs.LeaderboardUi>();
            if (board != null && board.MainPanel.gameObject.activeInHierarchy)
            {
                var rows = board.Scroller.ScrollRect.content.GetComponentsInChildren<UI.LocationTabs.LeaderboardRow>()
                    .OrderByDescending(r => ((RectTransform) r.transform).anchoredPosition.y);
                text += "\n  leaderboard: " + string.Join(", ", rows.Select(Row))
                        + (board.MePanel.gameObject.activeSelf ? "; me " + Row(board.MeRow) : "");
            }
        }

        var game = UnityEngine.Object.FindObjectOfType<TowerGameSystem>();
        if (scene == "Tower" && game != null && game.ActiveBuilder != null)
        {
            text += "\n  tower " + location.Name + " (" + location.GameMode + "): " + game.CurrentState + ", height " + (game.ActiveBuilder.TowerHeight - 1)
                    + ", best " + score.GetBestScore(location.Name) + ", coins " + score.GetCoins(location.Name).ToString("F0", CultureInfo.InvariantCulture);
            var hud = UnityEngine.Object.FindObjectOfType<TowerPlayUiSystem>();
            text += hud.StreakGroup.gameObject.activeSelf ? ", streak " + hud.StreakTypeText.text + (hud.StreakCountText.gameObject.activeSelf ? " " + hud.StreakCountText.text : "") : "";
            text += PersistentSingleton<Ads.AdService>.Instance.BannerOnScreen ? ", ad banner shown" : "";
            var debug = UnityEngine.Object.FindObjectOfType<TowerDebugInfo>();
            text += debug != null ? "\n  debug: round " + debug.GameLength.text + ", coins per round " + debug.CoinsPerGame.text + ", coins/s " + debug.CoinsPerSec.text
                                    + ", per 15 s " + debug.Coins15Sec.text : "";
            var over = UnityEngine.Object.FindObjectOfType<TowerGameOverUiSystem>();
            if (over.MainGroup.gameObject.activeSelf)
            {
                text += "\n  game over screen: " + hud.BestScoreText.text + (over.TipGroup.gameObject.activeSelf ? ", tip " + over.TipText.text : "")
                        + (over.ContinueButton.gameObject.activeSelf ? ", continue " + over.ContinuePrice.Count.text + " gems" : "")
                        + (over.VideoAdButton.gameObject.activeSelf ? ", video " + over.VideoAdPrice.Count.text + " gems" : "")
                        + ", x2 " + (score.X2BoosterIsActive ? over.X2TimeLeftText.text + " left" : over.X2BoosterPrice.Count.text + " gems")
                        + ", money rain " + over.MoneyRainBonus.Count.text + " for " + over.MoneyRainPrice.Count.text + " gems"
                        + (over.MoneyRainButton.GetComponent<UnityEngine.UI.Button>().interactable ? "" : " (used or nothing earned)");
            }
        }

        return text;
    }

    private static string Row(UI.LocationTabs.LeaderboardRow row)
    {
        return row.PlaceText.text + " " + row.NameText.text + " " + row.ScoreText.text;
    }

    private static string OnScreen(Vector3 world)
    {
        var p = Camera.main.WorldToScreenPoint(world);
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    /// <summary>
    /// Presses the button that the scene wires to a handler ("Type.Method" with the arguments the
    /// scene gives it), as a finger would: only a live, shown and interactable one, and nothing
    /// else is called.
    /// </summary>
    public static string Press(string handler, string filter, params string[] args)
    {
        int dot = handler.LastIndexOf('.');
        string typeName = handler.Substring(0, dot);
        string methodName = handler.Substring(dot + 1);
        string what = handler + (filter != null ? " for " + filter : "");
        var buttons = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>()
            .Where(b => b.gameObject.activeInHierarchy && Calls(b, typeName, methodName, args, filter)).ToList();
        if (buttons.Count == 0)
        {
            return "no live button for " + what;
        }

        string why = Reach(buttons, out var button);
        if (why != null)
        {
            return what + ": the button " + why;
        }

        button.onClick.Invoke();
        return "pressed " + what;
    }

    /// <summary>
    /// The popup of the menu's queue that is open, other than a tutorial, whose screens let through
    /// what they ask for.
    /// </summary>
    private static CanvasGroup OpenPopup(MainUiSystem ui)
    {
        return ui != null && ui.CurrentPopup != Enums.Popups.None && ui.CurrentPopup != Enums.Popups.Tutorial
            ? (CanvasGroup) typeof(MainUiSystem).GetField("_currentPopup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui)
            : null;
    }

    /// <summary>
    /// Whether a menu screen lies over the city, where it takes what a finger does.
    /// </summary>
    private static bool MenuOverCity(MainUiSystem ui)
    {
        return ui != null && SceneManager.GetActiveScene().name == "Location" && ui.CurrentScreen != Enums.MenuScreens.Empty;
    }

    /// <summary>
    /// Finds the first of these parts that a finger reaches, or says why none: an open popup covers
    /// what is not on it, a menu screen over the city what is not the menu's own, and a part takes a
    /// click only when it and the groups it sits in are interactable, as Unity's
    /// Selectable.IsInteractable has it.
    /// </summary>
    private static string Reach<T>(List<T> parts, out T reached) where T : Component
    {
        var ui = UnityEngine.Object.FindObjectOfType<MainUiSystem>();
        var popup = OpenPopup(ui);
        bool menuOverCity = MenuOverCity(ui);
        var shown = parts.Where(p => popup != null ? p.GetComponentsInParent<CanvasGroup>().Contains(popup)
                                                   : !menuOverCity || p.GetComponentsInParent<MainUiSystem>().Contains(ui)).ToList();
        reached = shown.FirstOrDefault(p => !(p is UnityEngine.UI.Selectable s && !s.interactable) && p.GetComponentsInParent<CanvasGroup>().All(g => g.interactable));
        if (shown.Count == 0)
        {
            return popup != null ? "is under the open popup " + popup.name : "is under the menu screen " + ui.CurrentScreen;
        }

        return reached == null ? "is not interactable" : null;
    }

    /// <summary>
    /// Whether a button's click calls the handler with these arguments (a call the scene holds, or a
    /// listener a script added), where the button or the handler's object is the one for the named
    /// thing.
    /// </summary>
    private static bool Calls(UnityEngine.UI.Button button, string typeName, string methodName, string[] args, string filter)
    {
        var onClick = button.onClick;
        var targets = Enumerable.Range(0, onClick.GetPersistentEventCount())
            .Where(i => onClick.GetPersistentMethodName(i) == methodName && onClick.GetPersistentArguments(i).SequenceEqual(args, StringComparer.OrdinalIgnoreCase))
            .Select(i => onClick.GetPersistentTarget(i))
            .Concat(onClick.GetRuntimeListeners().Where(l => l.Method.Name == methodName && args.Length == 0).Select(l => l.Target as UnityEngine.Object));
        return targets.Any(t => t != null && (t.GetType().Name == typeName || t.GetType().FullName == typeName)
                                && (filter == null || t is Component c && Refers(c, filter) || Refers(button, filter)));
    }

    /// <summary>
    /// Clicks a button that a script made while playing, with a listener of its own: the live one
    /// whose object is named so.
    /// </summary>
    private static string Click(string name)
    {
        var parts = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Cast<Component>()
            .Where(b => b.gameObject.activeInHierarchy && b.name.Replace("(Clone)", "") == name).ToList();
        if (parts.Count == 0)
        {
            // A part that takes the click itself (a switch drawn by its script) gets it from the
            // event system.
            parts = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IPointerClickHandler>().Cast<Component>()
                .Where(h => h.gameObject.activeInHierarchy && h.name == name).ToList();
        }

        if (parts.Count == 0)
        {
            return "no live button " + name;
        }

        string why = Reach(parts, out var part);
        if (why != null)
        {
            return name + " " + why;
        }

        if (part is UnityEngine.UI.Button button)
        {
            button.onClick.Invoke();
        }
        else
        {
            ((IPointerClickHandler) part).OnPointerClick(new PointerEventData(EventSystem.current));
        }

        EngineLoop.RunFrames(2);
        return "clicked " + name;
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
