using System;
using System.Linq;
using Assets.Scripts.UI.LocationTabs;
using ClickBonuses;
using Locations;
using Tower;
using UI;
using UI.Buttons;
using UI.LocationTabs;
using UI.SaveSettings;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// What each scene holds: the components whose Start and Update drive it, wired with the game data
/// that the scene would have referenced, created inactive and woken together as a scene load does.
/// Scenes themselves are not written; a persistent object that an earlier load left alive is not
/// made again.
/// </summary>
public static class SceneContents
{
    public static void Build(string sceneName)
    {
        switch (sceneName)
        {
            case "Boot":
                Create<VariantLoader>("VariantLoader");
                break;
            case "MainMenu":
                BuildMainMenu();
                break;
            case "Location":
                BuildLocation();
                break;
            case "Tower":
                BuildTower();
                break;
        }
    }

    private static void BuildMainMenu()
    {
        if (UnityEngine.Object.FindObjectOfType<BuildingsPool>() == null)
        {
            var locations = ResourceLoader.GetData<LocationsList>("LocationsList");
            Create<BuildingsPool>("BuildingsPool", pool =>
            {
                pool.LocationsList = locations;
                pool.BuildingsLists = locations.Locations.Array.Select(l => l.AvailableBuildings)
                    .Append(ResourceLoader.GetData<BuildingsList>("Locations/Buildings_Decorations")).Distinct().ToArray();
                pool.WondersList = ResourceLoader.GetData<BuildingsList>("Locations/Buildings_Wonders");
            });
        }

        if (UnityEngine.Object.FindObjectOfType<DataShareSystem>() == null)
        {
            Create<DataShareSystem>("DataShareSystem");
        }

        if (UnityEngine.Object.FindObjectOfType<MainUiSystem>() == null)
        {
            Create<MainUiSystem>("MainUiSystem", ui =>
            {
                ui.gameObject.AddComponent<Canvas>();
                WireMainUi(ui);
            }, null, true);
        }

        CreateCanvas();
        CreateCamera(new Vector3(Screen.width / 2f, Screen.height / 2f, -10f), Screen.height / 2f);
    }

    /// <summary>
    /// The city: its field and editor, the city UI with its tabs and panels, the click bonuses.
    /// </summary>
    private static void BuildLocation()
    {
        var canvas = CreateCanvas();
        CreateCamera(new Vector3(0f, 0f, -10f), 1000f);
        Create<Field>("Field");
        Create<FieldEditor>("FieldEditor");
        Create<BuildingsOverlaySystem>("BuildingsOverlaySystem", null, canvas);
        Create<LocationTabsSystem>("LocationTabsSystem", tabs =>
        {
            tabs.BuildButton.name = "Building_Button";
            Add<BuildingsTab>(tabs.BuildTab);
            Add<ImprovementsTab>(tabs.UpgradesTab);
            Add<ProfileTab>(tabs.ProfileTab);
        }, canvas);
        Create<LocationUiSystem>("LocationUiSystem", ui =>
        {
            Add<AchievementsUi>(ui.AchievementsPanel);
            Add<LeaderboardUi>(ui.LeaderboardsPanel);
            Add<AvatarsPopup>(ui.AvatarsPanel);
            Add<WorkerWonderPanel>(ui.WorkersPanel);
            Add<SpecialsUi>(ui.SpecialsPanel);
            Add<QuestsPopup>(ui.QuestsPanel);
            Add<PrestigePanel>(ui.PrestigePanel);
            Add<PassiveSidePanel>(ui.PassiveSidePanel);
            Add<X2BoosterIcon>(ui.X2BoosterIcon);
        }, canvas);
        Create<ClickBonusSpawner>("ClickBonusSpawner");
        Create<ClickBonusesUi>("ClickBonusesUi", null, canvas);
    }

    /// <summary>
    /// The tower round: the game system with its background, the camera that follows the tower,
    /// the play and game-over UI.
    /// </summary>
    private static void BuildTower()
    {
        var canvas = CreateCanvas();
        var game = Create<TowerGameSystem>("TowerGameSystem", g => g.Background.gameObject.AddComponent<SpriteRenderer>());
        var camera = new GameObject("Main Camera");
        camera.SetActive(false);
        camera.tag = "MainCamera";
        camera.AddComponent<TowerCamera>().Background = game.Background;
        camera.SetActive(true);
        Create<TowerPlayUiSystem>("TowerPlayUiSystem", null, canvas);
        Create<TowerGameOverUiSystem>("TowerGameOverUiSystem", null, canvas);
    }

    /// <summary>
    /// The menu screens and popups of the persistent UI, each with the component that drives it.
    /// </summary>
    private static void WireMainUi(MainUiSystem ui)
    {
        ui.EmptyScreen.gameObject.AddComponent<RawImage>();
        // The carousel wakes before the menu that reads it, as the scene's script order has it.
        var scroller = Create<SnapScroller>("LocationScroller", s => s.GetComponent<ScrollRect>().content.gameObject.AddComponent<GridLayoutGroup>());
        scroller.transform.SetParent(ui.LocationsSceen, false);
        var menu = ui.LocationsSceen.gameObject.AddComponent<MainMenuSystem>();
        menu.LocationScroller = scroller;
        EngineLoop.FillIn(menu);
        menu.LocationBtn = ResourceLoader.GetData<GameObject>("UI/LocationButton");

        Add<SettingsUiSystem>(ui.SettingsScreen);
        var gifts = ui.GiftsScreen.gameObject.AddComponent<DailyGiftsUiSystem>();
        gifts.GiftSuccessPanel = Add<GiftSuccessPanel>(ui.DailyGiftBoxScreen);
        EngineLoop.FillIn(gifts);
        gifts.GenerateGrid();
        Add<StoreScreen>(ui.StoreScreen);
        Add<PurchaseSuccessPopup>(ui.PurchaseSuccessScreen);
        Add<NeedMoneyPopup>(ui.NeedMoneyScreen);
        Add<MiracleSimplePanel>(ui.WonderScreen);
        Add<SaveSettingsScreen>(ui.CloudSettingsScreen);
        Add<NeedFacebookPopup>(ui.CloudNeedFacebookScreen);
        Add<AutosaveTogglePopup>(ui.CloudAutoSaveScreen);
        Add<SaveSyncPopup>(ui.SaveSyncScreen);
        ui.CityUnlockedPopup.gameObject.AddComponent<CityUnlockPopup>().MainMenu = menu;
        Add<PassiveIncomePopup>(ui.PassiveIncomePopup);

        foreach (var screen in new[] {ui.SettingsScreen, ui.LanguagesScreen, ui.GiftsScreen, ui.StoreScreen, ui.CloudSettingsScreen})
        {
            var back = new GameObject("BackButton", typeof(RectTransform)).AddComponent<ScreenChangeButton>();
            EngineLoop.FillIn(back);
            back.transform.SetParent(screen, false);
            back.Direction = Enums.Direction.Right;
        }
    }

    private static Transform CreateCanvas()
    {
        var canvas = new GameObject("MainCanvas", typeof(RectTransform));
        canvas.tag = "MainCanvas";
        canvas.AddComponent<Canvas>();
        return canvas.transform;
    }

    private static void CreateCamera(Vector3 position, float orthographicSize)
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographicSize = orthographicSize;
        camera.transform.position = position;
    }

    /// <summary>
    /// A new object holding T, its parts made as the scene holds them and wired before it wakes.
    /// </summary>
    private static T Create<T>(string name, Action<T> wire = null, Transform canvas = null, bool rect = false) where T : MonoBehaviour
    {
        var go = rect || canvas != null || typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(typeof(T))
            ? new GameObject(name, typeof(RectTransform))
            : new GameObject(name);
        go.SetActive(false);
        if (canvas != null)
        {
            go.transform.SetParent(canvas, false);
        }

        var component = go.AddComponent<T>();
        EngineLoop.FillIn(component);
        wire?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Adds a script to a part of an object being wired, its own parts made at once.
    /// </summary>
    private static T Add<T>(Component part) where T : MonoBehaviour
    {
        var component = part.gameObject.AddComponent<T>();
        EngineLoop.FillIn(component);
        return component;
    }
}
