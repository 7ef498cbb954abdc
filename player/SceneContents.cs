using System;
using System.Linq;
using Assets.Scripts.UI.LocationTabs;
using ClickBonuses;
using Locations;
using Store;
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
            // No city is open yet: the scene leaves the current location empty.
            Create<DataShareSystem>("DataShareSystem", data =>
            {
                UnityEngine.Object.DestroyImmediate(data.CurrentLocation.gameObject);
                data.CurrentLocation = null;
            });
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
        var tabsSystem = Create<LocationTabsSystem>("LocationTabsSystem", tabs =>
        {
            tabs.BuildButton.name = "Building_Button";
            Add<BuildingsTab>(tabs.BuildTab);
            // The improvements tab shows the next open improvements on its panels.
            var improvements = Add<ImprovementsTab>(tabs.UpgradesTab);
            improvements.PanelsList = Enumerable.Range(1, 3)
                .Select(i => Create<ImprovementPanel>("Improvement" + i, null, improvements.RegularPanel)).ToArray();
            // The profile's login panel holds the Facebook reward badge, which hides once the reward
            // is taken; friends' cards come from their prefab.
            var profile = Add<ProfileTab>(tabs.ProfileTab);
            var badge = new GameObject("FacebookReward", typeof(RectTransform));
            badge.transform.SetParent(profile.AnonPanel.transform, false);
            profile.RewardValueText.transform.SetParent(badge.transform, false);
            profile.FriendsScrollPanel.FriendPrefab = ResourceLoader.GetData<GameObject>("UI/FriendPanel");
            // The player's name and picture, which the profile edits.
            profile.PrestigeNA = "Profile/RatingNA";
            Create<DisplayNameText>("DisplayName", name => name.gameObject.AddComponent<Text>(), profile.transform);
            Create<CurrentAvatarPanel>("CurrentAvatar", null, profile.transform);
        }, canvas);
        // The wonders tab holds a panel for each wonder, with the wonder's own button.
        foreach (var wonder in PersistentSingleton<BuildingsPool>.Instance.GetAllWonders())
        {
            var panel = UnityEngine.Object.Instantiate(ResourceLoader.GetData<GameObject>("UI/WonderPanel"), tabsSystem.MiraclesTab);
            panel.name = wonder.Name;
            panel.GetComponent<BuildingPanel>().SetBuilding(wonder);
        }

        var locationUi = Create<LocationUiSystem>("LocationUiSystem", ui =>
        {
            ui.HeaderTransforms = new[] {new GameObject("Header", typeof(RectTransform)).GetComponent<RectTransform>()};
            ui.HeaderTransforms[0].SetParent(ui.transform, false);
            Add<AchievementsUi>(ui.AchievementsPanel);
            Add<LeaderboardUi>(ui.LeaderboardsPanel).RowPrefab = ResourceLoader.GetData<GameObject>("UI/LeaderboardRow");
            Add<AvatarsPopup>(ui.AvatarsPanel);
            Add<WorkerWonderPanel>(ui.WorkersPanel);
            var specials = Add<SpecialsUi>(ui.SpecialsPanel);
            Special<SpecialNovicePopup>(specials.NoviceSpecial, "special_novice");
            Special<SpecialsPopup>(specials.RegularSpecial, "special_regular");
            Special<SpecialsPopup>(specials.BuyerSpecial, "special_buyer");
            // The quests popup shows the active quests on its rows.
            var quests = Add<QuestsPopup>(ui.QuestsPanel);
            quests.QuestRows = Enumerable.Range(1, 3).Select(i => Create<QuestRow>("QuestRow" + i, null, quests.QuestsPanel)).ToArray();
            Add<PrestigePanel>(ui.PrestigePanel);
            Add<PassiveSidePanel>(ui.PassiveSidePanel);
            Add<X2BoosterIcon>(ui.X2BoosterIcon);
        }, canvas);
        // The header, which the city's screenshot leaves out, holds the share button.
        var share = Create<ShareSystem>("ShareSystem");
        Create<UnityEngine.UI.Button>("ShareButton", null, locationUi.HeaderTransforms[0]).onClick.AddListener(share.ShareCity);
        // The buttons at the sides of the city view: quests, specials, the daily gift, workers, x2 video.
        Create<LocationSideButtons>("LocationSideButtons", null, canvas);
        // The city's name over the field, which the player may change.
        Create<LocationNameText>("LocationName", name => name.gameObject.AddComponent<Text>(), canvas);
        // The gems that fly to the gems counter when a reward is claimed.
        Create<GemsPickAnimation>("GemsPickAnimation", gems => gems.BalancePanel.ShowCurrency = Enums.Currency.Gems, canvas);
        Create<ClickBonusSpawner>("ClickBonusSpawner", spawner => spawner.BonusPrefab = ResourceLoader.GetData<GameObject>("ClickBonuses/BonusObject"));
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
        var share = Create<ShareSystem>("ShareSystem");
        Create<TowerGameOverUiSystem>("TowerGameOverUiSystem", ui =>
        {
            // The panel and its tip are groups of their own that show and hide; the system's own
            // object stays on to hear the round's events.
            ui.MainGroup = new GameObject("MainGroup", typeof(RectTransform)).AddComponent<CanvasGroup>();
            ui.MainGroup.transform.SetParent(ui.transform, false);
            ui.TipGroup = new GameObject("TipGroup", typeof(RectTransform)).AddComponent<CanvasGroup>();
            ui.TipGroup.transform.SetParent(ui.MainGroup.transform, false);
            // The panel's share button.
            ui.ShareButton.SetParent(ui.MainGroup.transform, false);
            ui.ShareButton.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(share.ShareTower);
        }, canvas);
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
        // The gift box holds its own wonder card, beside the one of the wonder popup, and the money
        // rain's label of coins.
        gifts.GiftSuccessPanel.MiracleBonus = Create<MiracleSimplePanel>("MiracleBonus", null, ui.DailyGiftBoxScreen);
        Create<Text>("Coins", null, gifts.GiftSuccessPanel.MoneyRainBonus.transform);
        EngineLoop.FillIn(gifts);
        // The calendar's texts: the claim errors and the countdown.
        gifts.InternetErrorTerm = "DailyGifts/InternetError";
        gifts.TimeErrorTerm = "DailyGifts/TimeError";
        gifts.TimeLeftTerm = "DailyGifts/TimeLeft";
        gifts.GenerateGrid();
        // The store lists its items, each on a panel with its buy button.
        var store = Add<StoreScreen>(ui.StoreScreen);
        foreach (var item in ResourceLoader.GetData<StoreItemsList>("Store/Items_StoreTab").StoreItems)
        {
            Create<BuyPanel>(item.SystemName, panel =>
            {
                panel.gameObject.AddComponent<BuyButton>();
                panel.Item = item;
            }, store.ItemsRows);
        }

        Add<PurchaseSuccessPopup>(ui.PurchaseSuccessScreen);
        Add<NeedMoneyPopup>(ui.NeedMoneyScreen);
        // The wonder popup, which the observer made before this UI finds by its name.
        ui.WonderScreen.name = "GetWonder_Popup";
        PersistentSingleton<WonderPopupObserver>.Instance.WonderPanel = Add<MiracleSimplePanel>(ui.WonderScreen);
        Add<SaveSettingsScreen>(ui.CloudSettingsScreen);
        // The cloud screen's autosave switch, which takes the click itself.
        Create<AutosaveToggle>("AutosaveToggle", null, ui.CloudSettingsScreen);
        Add<NeedFacebookPopup>(ui.CloudNeedFacebookScreen);
        Add<AutosaveTogglePopup>(ui.CloudAutoSaveScreen);
        Add<SaveSyncPopup>(ui.SaveSyncScreen);
        ui.CityUnlockedPopup.gameObject.AddComponent<CityUnlockPopup>().MainMenu = menu;
        Add<PassiveIncomePopup>(ui.PassiveIncomePopup);

        foreach (var screen in new[] {ui.SettingsScreen, ui.LanguagesScreen, ui.GiftsScreen, ui.StoreScreen, ui.CloudSettingsScreen})
        {
            ScreenButton(screen, "BackButton", Enums.MenuScreens.Locations, Enums.Direction.Right);
        }

        // The menu's own buttons that open the other screens.
        ScreenButton(ui.LocationsSceen, "SettingsButton", Enums.MenuScreens.Settings, Enums.Direction.Left);
        ScreenButton(ui.LocationsSceen, "StoreButton", Enums.MenuScreens.Store, Enums.Direction.Left);
        ScreenButton(menu.GiftButton.transform, "GiftsButton", Enums.MenuScreens.Gifts, Enums.Direction.Left);
        ScreenButton(ui.SettingsScreen, "LanguagesButton", Enums.MenuScreens.Languages, Enums.Direction.Left);
        ScreenButton(ui.SettingsScreen, "CloudSettingsButton", Enums.MenuScreens.CloudSettings, Enums.Direction.Left);
        ui.LoadingScreenPrefab = ResourceLoader.GetData<GameObject>("UI/LoadingScreen");
    }

    /// <summary>
    /// A button on a screen that slides another screen in.
    /// </summary>
    private static void ScreenButton(Transform screen, string name, Enums.MenuScreens target, Enums.Direction direction)
    {
        var button = new GameObject(name, typeof(RectTransform)).AddComponent<ScreenChangeButton>();
        EngineLoop.FillIn(button);
        button.transform.SetParent(screen, false);
        button.TargetScreen = target;
        button.Direction = direction;
    }

    /// <summary>
    /// A special offer's panel: its store item, and the buy button that buys it.
    /// </summary>
    private static void Special<T>(CanvasGroup panel, string itemName) where T : SpecialsPopup
    {
        var popup = Add<T>(panel);
        popup.Item = ResourceLoader.GetData<StoreItem>("Store/Items/" + itemName);
        popup.BuyButton.gameObject.AddComponent<BuyButton>().BuyItem = popup.Item;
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
