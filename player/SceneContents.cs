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
        var field = Create<Field>("Field");
        Create<FieldEditor>("FieldEditor");
        Create<BuildingsOverlaySystem>("BuildingsOverlaySystem", null, canvas);
        var tabsSystem = Create<LocationTabsSystem>("LocationTabsSystem", tabs =>
        {
            tabs.BuildButton.name = "Building_Button";
            // The bottom menu's buttons open their tabs (Build to Upgrades); a tab's close button closes it.
            var buttons = new[] {tabs.BuildButton, tabs.MiraclesButton, tabs.ProfileButton, tabs.StoreButton, tabs.UpgradesTabButton};
            var panels = new[] {tabs.BuildTab, tabs.MiraclesTab, tabs.ProfileTab, tabs.StoreTab, tabs.UpgradesTab};
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetParent(tabs.BottomMenu.transform, false);
                Wire(buttons[i], tabs, "set_CurrentTab", (Enums.MenuTabs) (i + 1));
                Wire(Child(panels[i], "CloseButton"), tabs, "set_CurrentTab", Enums.MenuTabs.None);
            }

            // The city's store tab holds the store's items, as the menu's store screen does.
            StoreItems(tabs.StoreTab);
            var build = Add<BuildingsTab>(tabs.BuildTab);
            build.BuildingPanelPrefab = ResourceLoader.GetData<GameObject>("UI/BuildingPanel");
            Wire(Child(tabs.BuildTab, "MultiplierButton"), build, "SwitchMultiplier");
            Wire(build.MainBuildingPanel.UpgradeButton, build.MainBuildingPanel.UpgradeButton, "OnClick");
            // The improvements tab shows the next open improvements on its panels; its script sits
            // on the tab's button, whose badge counts what can be bought while the tab is closed.
            var improvements = Add<ImprovementsTab>(tabs.UpgradesTabButton);
            foreach (Component part in new Component[] {improvements.LockedPanel, improvements.NeedPrestigeText, improvements.CompletePanel, improvements.RegularPanel, improvements.ProgressText})
            {
                part.transform.SetParent(tabs.UpgradesTab, false);
            }

            improvements.PanelsList = Enumerable.Range(1, 3)
                .Select(i => Create<ImprovementPanel>("Improvement" + i, panel => Wire(panel.ActionButton, panel, "ActivateImprovement"), improvements.RegularPanel)).ToArray();
            // The profile's login panel holds the Facebook reward badge, which hides once the reward
            // is taken; friends' cards come from their prefab.
            var profile = Add<ProfileTab>(tabs.ProfileTab);
            var badge = new GameObject("FacebookReward", typeof(RectTransform));
            badge.transform.SetParent(profile.AnonPanel.transform, false);
            profile.RewardValueText.transform.SetParent(badge.transform, false);
            profile.FriendsScrollPanel.FriendPrefab = ResourceLoader.GetData<GameObject>("UI/FriendPanel");
            // The player's name and picture, which the profile edits.
            profile.PrestigeNA = "Profile/RatingNA";
            Wire(Child(profile.AnonPanel.transform, "LoginButton"), profile, "FacebookLogin");
            Wire(Child(profile.FbNotHaveFriendsPanel.transform, "LogoutButton"), profile, "FacebookLogout");
            Wire(Child(profile.FbFriendsPanel.transform, "LogoutButton"), profile, "FacebookLogout");
            Create<DisplayNameText>("DisplayName", name => Wire(name.gameObject.AddComponent<Text>(), name, "ChangeName"), profile.transform);
            Create<CurrentAvatarPanel>("CurrentAvatar", null, profile.transform);
        }, canvas);
        // The wonders tab holds a panel for each wonder, with the wonder's own button.
        foreach (var wonder in PersistentSingleton<BuildingsPool>.Instance.GetAllWonders())
        {
            var panel = UnityEngine.Object.Instantiate(ResourceLoader.GetData<GameObject>("UI/WonderPanel"), tabsSystem.MiraclesTab);
            panel.name = wonder.Name;
            panel.GetComponent<BuildingPanel>().SetBuilding(wonder);
        }

        var cityUi = Create<LocationUiSystem>("LocationUiSystem", ui =>
        {
            // The header, which the city's screenshot leaves out, holds the share button.
            ui.HeaderTransforms = new[] {(RectTransform) Child(ui, "Header")};
            Add<AchievementsUi>(ui.AchievementsPanel).RowPrefab = ResourceLoader.GetData<GameObject>("UI/AchievementRow");
            // The board's two tabs are one group; a player under the rating threshold has no place.
            var board = Add<LeaderboardUi>(ui.LeaderboardsPanel);
            board.RowPrefab = ResourceLoader.GetData<GameObject>("UI/LeaderboardRow");
            // The board fills the screen and its list fills the board, the rows listed down from
            // its top, scrolling up and down.
            var boardRect = (RectTransform) ui.LeaderboardsPanel.transform;
            boardRect.sizeDelta = new Vector2(Screen.width, Screen.height);
            var list = board.Scroller.ScrollRect;
            list.horizontal = false;
            ((RectTransform) list.transform).sizeDelta = boardRect.sizeDelta;
            list.content.anchorMin = list.content.anchorMax = list.content.pivot = new Vector2(0.5f, 1f);
            list.content.sizeDelta = new Vector2(boardRect.sizeDelta.x, 0f);
            board.TowerTabBtn.group = board.PrestigeTabBtn.group;
            board.PrestigeNA = "Profile/RatingNA";
            var avatars = Add<AvatarsPopup>(ui.AvatarsPanel);
            // The list and its cards' strip hold the cards on screen, placed from the strip's left edge.
            var strip = avatars.Scroller.Content;
            strip.sizeDelta = new Vector2(avatars.Scroller.ElementsOnScreenCount * avatars.Scroller.ElementWidth, strip.sizeDelta.y);
            strip.pivot = new Vector2(0f, 0.5f);
            ((RectTransform) avatars.Scroller.transform).sizeDelta = strip.sizeDelta;
            Wire(avatars.BuyButton, avatars, "OnSelectClick");
            Add<WorkerWonderPanel>(ui.WorkersPanel);
            var specials = Add<SpecialsUi>(ui.SpecialsPanel);
            Special<SpecialNovicePopup>(specials.NoviceSpecial, "special_novice");
            Special<SpecialsPopup>(specials.RegularSpecial, "special_regular");
            Special<SpecialsPopup>(specials.BuyerSpecial, "special_buyer");
            // The quests popup shows the active quests on its rows.
            var quests = Add<QuestsPopup>(ui.QuestsPanel);
            quests.QuestRows = Enumerable.Range(1, 3).Select(i => Create<QuestRow>("QuestRow" + i, row => Wire(row, row, "FinishQuest"), quests.QuestsPanel)).ToArray();
            Add<PrestigePanel>(ui.PrestigePanel);
            Add<PassiveSidePanel>(ui.PassiveSidePanel);
            Add<X2BoosterIcon>(ui.X2BoosterIcon);
            // The building's popup: upgrade, move, finish by a video, close; the other panels close too.
            Wire(ui.BuildingPopup.UpgradeButton, ui.BuildingPopup.UpgradeButton, "OnClick");
            Wire(ui.BuildingPopup.MoveButton, ui, "MoveBuilding");
            Wire(ui.BuildingPopup.VideoAdButton, ui.BuildingPopup, "VideoAdForceComplete");
            foreach (Component panel in new Component[] {ui.BuildingPopup, ui.AchievementsPanel, ui.LeaderboardsPanel, ui.AvatarsPanel, ui.WorkersPanel, ui.SpecialsPanel, ui.QuestsPanel, ui.X2SuccessPanel, ui.PrestigePanel})
            {
                Wire(Child(panel, "CloseButton"), ui, "ClosePopup");
            }

            Wire(ui.CancelMoveButton, ui, "ClosePopup");
            Wire(Child(ui.X2PopupPanel, "WatchButton"), ui, "ShowX2BoosterAd");
            Wire(ui.TowerButton, tabsSystem, "LoadTowerScene");
        }, canvas);
        // The profile's buttons that open the achievements, the leaderboards and the avatars.
        Wire(Child(tabsSystem.ProfileTab, "AchievementsButton"), cityUi, "ShowAchivementsPanel");
        Wire(Child(tabsSystem.ProfileTab, "LeaderboardsButton"), cityUi, "ShowLeaderboardsPanel");
        Wire(Child(tabsSystem.ProfileTab, "AvatarButton"), cityUi, "ShowAvatarsPanel");
        Wire(Child(cityUi.HeaderTransforms[0], "ShareButton"), Create<ShareSystem>("ShareSystem"), "ShareCity");
        // The side button with the way to the next free wonder; a tap shows its tooltip with that
        // wonder's crowns for a while.
        Create<FreeWondersSideButton>("FreeWondersSideButton", side =>
        {
            side.ProgressBar.BackgroundImage.sizeDelta = new Vector2(100f, 10f);
            var tooltip = Add<FreeWondersTooltip>(side.TooltipGroup);
            tooltip.TooltipGroup = side.TooltipGroup;
            tooltip.HideAfterSec = 3f;
            Wire(side, side.TooltipGroup.gameObject, "SetActive", true);
        }, canvas);
        // The buttons at the sides of the city view: quests, specials, the daily gift, workers, x2 video.
        Create<LocationSideButtons>("LocationSideButtons", side =>
        {
            Wire(side.QuestsButton, cityUi, "ShowQuestsPanel");
            Wire(side.SpecialsButton, cityUi, "ShowSpecialsPanel");
            Wire(side.DailyGiftButton, side, "GiftClick");
            Wire(side.WorkersButton, cityUi, "ShowWorkersPanel");
            Wire(side.VideoAdButton, cityUi, "ShowX2VideoPanel");
            Wire(Child(cityUi.X2PopupPanel, "CancelButton"), side, "VideoAdCancelClick");
        }, canvas);
        // The city's name over the field, which the player may change.
        Create<LocationNameText>("LocationName", name => Wire(name.gameObject.AddComponent<Text>(), name, "ChangeLocationName"), canvas);
        // The gems that fly to the gems counter when a reward is claimed.
        Create<GemsPickAnimation>("GemsPickAnimation", gems => gems.BalancePanel.ShowCurrency = Enums.Currency.Gems, canvas);
        Create<ClickBonusSpawner>("ClickBonusSpawner", spawner => spawner.BonusPrefab = ResourceLoader.GetData<GameObject>("ClickBonuses/BonusObject"));
        Create<ClickBonusesUi>("ClickBonusesUi", null, canvas);
        // A debug build's city also shows the figures to the next crown, and the grid's size and
        // switches.
        if (Debug.isDebugBuild)
        {
            Create<LocationDebugInfo>("LocationDebugInfo", null, canvas);
            Create<LocationDebug>("LocationDebug", view =>
            {
                view.World = field.World;
                view.GridDrawer.World = field.World;
                view.Background = field.Background.gameObject;
                view.SizeInput.onEndEdit.AddListener(view.ChangeGridSize);
                foreach (var (name, handler) in new (string, UnityEngine.Events.UnityAction<bool>)[] {("GridToggle", view.ToggleGrid), ("BackgroundToggle", view.ToggleBackground)})
                {
                    Create<Toggle>(name, toggle =>
                    {
                        toggle.group = null;
                        toggle.isOn = true;
                        toggle.onValueChanged.AddListener(handler);
                    }, view.transform);
                }
            }, canvas);
        }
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
        Create<TowerPlayUiSystem>("TowerPlayUiSystem", hud => Wire(hud.UndoBtn, hud, "UndoBlock"), canvas);
        if (Debug.isDebugBuild)
        {
            // A debug build's round also shows its length and coins.
            Create<TowerDebugInfo>("TowerDebugInfo", null, canvas);
        }

        var share = Create<ShareSystem>("ShareSystem");
        Create<TowerGameOverUiSystem>("TowerGameOverUiSystem", ui =>
        {
            // The panel and its tip are groups of their own that show and hide; the system's own
            // object stays on to hear the round's events.
            ui.MainGroup = new GameObject("MainGroup", typeof(RectTransform)).AddComponent<CanvasGroup>();
            ui.MainGroup.transform.SetParent(ui.transform, false);
            ui.TipGroup = new GameObject("TipGroup", typeof(RectTransform)).AddComponent<CanvasGroup>();
            ui.TipGroup.transform.SetParent(ui.MainGroup.transform, false);
            Wire(ui.ContinueButton, ui, "ContinueGame");
            Wire(ui.X2BoosterButton, ui, "UseX2Booster");
            Wire(ui.MoneyRainButton, ui, "UseMoneyRain");
            Wire(Child(ui.MainGroup, "BoostersButton"), ui, "ToogleBoosters");
            Wire(ui.VideoAdButton, ui, "ShowVideoAd");
            Wire(ui.RemoveAdsButton, ui, "ReturnToShop");
            Wire(Child(ui.MainGroup, "CityButton"), ui, "BackToCity");
            ui.ShareButton.SetParent(ui.MainGroup.transform, false);
            Wire(ui.ShareButton, share, "ShareTower");
            // A button for each city's tower, to play there next.
            foreach (var location in ResourceLoader.GetData<LocationsList>("LocationsList").Locations.Array.Where(l => !l.Hidden))
            {
                Wire(Child(ui.MainGroup, location.Name + "Button"), ui, "ChangeCity", location.Name);
            }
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

        var settings = Add<SettingsUiSystem>(ui.SettingsScreen);
        Wire(Child(ui.SettingsScreen, "MusicButton"), settings, "SwitchMusic");
        Wire(Child(ui.SettingsScreen, "SoundButton"), settings, "SwitchSound");
        var gifts = ui.GiftsScreen.gameObject.AddComponent<DailyGiftsUiSystem>();
        gifts.GiftSuccessPanel = Add<GiftSuccessPanel>(ui.DailyGiftBoxScreen);
        // The gift box holds its own wonder card, beside the one of the wonder popup, and the money
        // rain's label of coins.
        gifts.GiftSuccessPanel.MiracleBonus = Create<MiracleSimplePanel>("MiracleBonus", null, ui.DailyGiftBoxScreen);
        Create<Text>("Coins", null, gifts.GiftSuccessPanel.MoneyRainBonus.transform);
        gifts.GiftButton = ResourceLoader.GetData<GameObject>("UI/DailyGiftButton").GetComponent<DailyGiftButton>();
        EngineLoop.FillIn(gifts);
        // The calendar's texts: the claim errors and the countdown.
        gifts.InternetErrorTerm = "DailyGifts/InternetError";
        gifts.TimeErrorTerm = "DailyGifts/TimeError";
        gifts.TimeLeftTerm = "DailyGifts/TimeLeft";
        gifts.GenerateGrid();
        StoreItems(Add<StoreScreen>(ui.StoreScreen).ItemsRows);

        Add<PurchaseSuccessPopup>(ui.PurchaseSuccessScreen);
        Add<NeedMoneyPopup>(ui.NeedMoneyScreen);
        // The wonder popup, which the observer made before this UI finds by its name.
        ui.WonderScreen.name = "GetWonder_Popup";
        PersistentSingleton<WonderPopupObserver>.Instance.WonderPanel = Add<MiracleSimplePanel>(ui.WonderScreen);
        var cloud = Add<SaveSettingsScreen>(ui.CloudSettingsScreen);
        Wire(Child(ui.CloudSettingsScreen, "SaveButton"), cloud, "SaveButton");
        Wire(Child(ui.CloudSettingsScreen, "LoadButton"), cloud, "LoadButton");
        // The cloud screen's autosave switch, which takes the click itself.
        Create<AutosaveToggle>("AutosaveToggle", null, ui.CloudSettingsScreen);
        var needFacebook = Add<NeedFacebookPopup>(ui.CloudNeedFacebookScreen);
        Wire(Child(ui.CloudNeedFacebookScreen, "LoginButton"), needFacebook, "FacebookLogin");
        var autosave = Add<AutosaveTogglePopup>(ui.CloudAutoSaveScreen);
        Wire(Child(ui.CloudAutoSaveScreen, "YesButton"), autosave, "TurnOnAutoSave");
        Wire(Child(ui.CloudAutoSaveScreen, "NoButton"), autosave, "TurnOffAutoSave");
        var sync = Add<SaveSyncPopup>(ui.SaveSyncScreen);
        Wire(Child(ui.SaveSyncScreen, "YesButton"), sync, "YesClick");
        Wire(Child(ui.SaveSyncScreen, "NoButton"), sync, "NoClick");
        var unlocked = ui.CityUnlockedPopup.gameObject.AddComponent<CityUnlockPopup>();
        unlocked.MainMenu = menu;
        Wire(Child(ui.CityUnlockedPopup, "BackButton"), unlocked, "BackToLocations");
        // The popups that a close button hides.
        foreach (var popup in new[] {ui.PurchaseSuccessScreen, ui.NeedMoneyScreen, ui.DailyGiftBoxScreen, ui.GiftSuccessScreen, ui.WonderScreen, ui.CloudNeedFacebookScreen, ui.CloudErrorPopup, ui.CloudSavedPopup, ui.CloudLoadedPopup})
        {
            Wire(Child(popup, "CloseButton"), ui, "HideCurrentPopup");
        }

        var passive = Add<PassiveIncomePopup>(ui.PassiveIncomePopup);
        Wire(Child(ui.PassiveIncomePopup, "OkButton"), passive, "OkClick");
        Wire(Child(ui.PassiveIncomePopup, "CancelButton"), passive, "CancelClick");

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
    /// The store lists its items, each on a panel with its buy button.
    /// </summary>
    private static void StoreItems(Transform rows)
    {
        foreach (var item in ResourceLoader.GetData<StoreItemsList>("Store/Items_StoreTab").StoreItems)
        {
            Create<BuyPanel>(item.SystemName, panel =>
            {
                panel.gameObject.AddComponent<BuyButton>();
                panel.Item = item;
            }, rows);
        }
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
        Wire(button, button, "GoToNextScreen");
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

    /// <summary>
    /// A button of the scene on the given part that calls a handler with the arguments the scene
    /// gives it.
    /// </summary>
    private static void Wire(Component part, UnityEngine.Object target, string handler, params object[] args)
    {
        var button = part.GetComponent<UnityEngine.UI.Button>();
        if (button == null)
        {
            button = part.gameObject.AddComponent<UnityEngine.UI.Button>();
        }

        button.onClick.AddPersistentListener(target, handler, args);
    }

    /// <summary>
    /// A part of its own under another part of the scene.
    /// </summary>
    private static Transform Child(Component parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child.transform;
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
