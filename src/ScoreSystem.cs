/*
 * Keeps the player's currencies and fires events when they change: coins, lifetime capital and
 * best tower score for each location, plus one global gem count. Awake loads the config data and
 * creates empty maps, Init fills them from an online save, and OnEnable subscribes handlers that
 * send rewards and costs through AddCoins, AddGems and RemoveCurrency. AddCoins works out
 * fractional crowns from capital on a log10 scale and unlocks wonders when total prestige reaches
 * thresholds in OtherSettings. The x2 coin booster and the per-location tower bonuses are stored
 * as wall-clock times and mirrored by Clock objects that advance each frame and are re-synced on
 * focus and resume.
 */
using System;
using System.Collections.Generic;
using Locations;
using UnityEngine;
using Gamelogic.Extensions;
using Store;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using Events;
using Saves;
using UnityEngine.Assertions;
using Utils;
using ObscuredInt = CodeStage.AntiCheat.ObscuredTypes.ObscuredInt;


public class ScoreSystem : PersistentSingleton<ScoreSystem>
{
    /// <summary>
    /// Config assets; each is taken from the inspector if assigned, otherwise loaded in Awake from
    /// the matching resource path below.
    /// </summary>
    public ActionsCost ActionsCost;
    public StoreItemsList StoreItemsList;
    public LocationsList LocationsList;
    public OtherSettings OtherSettings;
    private EventManager _eventManager;
    private ModificatorSystem _mods;
    /// <summary>
    /// Coins that can be spent, keyed by location name; spending lowers this map but never
    /// _capital.
    /// </summary>
    private Dictionary<string, ObscuredDouble> _coins;
    /// <summary>
    /// Coins earned over time per location, which only ever grows in AddCoins; GetCrowns derives
    /// crowns and prestige from it, so spending never lowers prestige.
    /// </summary>
    private Dictionary<string, ObscuredDouble> _capital;
    private ObscuredInt _gems;
	/// <summary>
	/// When the gems spent, as recorded in prefs, exceed the gems recorded as gained by more than
	/// this, AddGems raises GemsCheatedEvent.
	/// </summary>
	private const int GemsCheatThreshold = 500;
    private Dictionary<string, ObscuredInt> _bestScores;
    /// <summary>
    /// Start of the current x2 booster window; it is DateTime.MinValue when the save held no
    /// parsable time, which puts the booster's end far in the past.
    /// </summary>
    private DateTime _x2BoosterUseTime;
    private CustomModifier _x2Modificator;
    private Clock _x2Clock;

    private Dictionary<string, DateTime> _towerBonusEndTimes;
	private Dictionary<string, float> _towerBonusValues;
    /// <summary>
    /// Entries are created as null in Init and set back to null when a tower clock expires.
    /// </summary>
    private Dictionary<string, CustomModifier> _towerBonuses;
    private Dictionary<string, Clock> _towerModClocks;
    private const string ActionCostPath = "Store/ActionsCost";
    private const string StoreItemsPath = "Store/Items_StoreTab";
    private const string LocationsPath = "LocationsList";
    private const string OtherSettingsPath = "OtherSettings";

    /// <summary>
    /// Largest whole power of ten a double can hold: log10(Double.MaxValue) is about 308.25, so
    /// this is 308. GetCrowns returns the bare exponent from this level up.
    /// </summary>
    private readonly int _maxPrestige = (int)Math.Floor(Math.Log10(Double.MaxValue));
    /// <summary>
    /// Coins earned from block hits since the last GameStartEvent; MoneyRainIsActive reads it.
    /// </summary>
    public double CoinsInCurrentGame { get; private set; }

    /// <summary>
    /// Sum of crowns over every location in _capital, rounded to two decimals; the whole part is
    /// the total prestige that AddCoins compares against wonder thresholds.
    /// </summary>
    public double AllCrowns
    {
        get
        {
            // Each GetCrowns result is already rounded, so the final Math.Round only removes drift
            // from adding floats.
            var res = 0d;
            foreach (var city in _capital.Keys)
            {
                res += GetCrowns(city);
            }
            return Math.Round(res, 2);
        }
    }

    public ObscuredInt Gems
    {
        get { return _gems; }
        private set { _gems = value; }
    }

    [HideInInspector]
    public ObscuredDouble X2BoosterDurationSeconds { get; private set; }

    /// <summary>
    /// Derived entirely from the stored start time and duration, so it stays correct across
    /// restarts and does not depend on the Clock.
    /// </summary>
    public bool X2BoosterIsActive
    {
        get { return X2BoosterTimeLeft.TotalMilliseconds > 0; }
    }

    public TimeSpan X2BoosterTimeLeft
    {
        get
        {
            // With a start time of 10:00 UTC and 3600 seconds, the end is 11:00; at 10:45 the time
            // left is 15 minutes, and after 11:00 it is TimeSpan.Zero.
            var end = _x2BoosterUseTime.AddSeconds(X2BoosterDurationSeconds).ToUniversalTime();
            var timeLeft = end - DateTime.UtcNow;
            if (timeLeft.TotalMilliseconds >= 0)
                return timeLeft;
            return TimeSpan.Zero;
        }
    }

    public DateTime X2BoosterUseTime
    {
        get { return _x2BoosterUseTime; }
    }

    public ObscuredBool MoneyRainIsActive
    {
        // True only between GameStartEvent and a call to ActivateMoneyRain, and only once this
        // game has earned coins.
        get { return _moneyRainIsActive && CoinsInCurrentGame > 0d; }
        private set { _moneyRainIsActive = value; }
    }

    public ObscuredBool FacebookRewardReceived { get; private set; }

    public ObscuredInt NextWonderIndex { get; private set; }

    /// <summary>
    /// Total-prestige level at which the next wonder unlocks, read from the threshold list at
    /// NextWonderIndex.
    /// </summary>
    public int NextFreeWonderPrestige
    {
        get { return OtherSettings.WondersPrestigeLevels.GetIntValue(NextWonderIndex); }
    }

    /// <summary>
    /// Threshold of the wonder already unlocked, or 0 before the first one, so the UI can show
    /// progress between two levels.
    /// </summary>
    public int PrevFreeWonderPrestige
    {
        get
        {
            return (int) NextWonderIndex - 1 < 0
                ? 0
                : OtherSettings.WondersPrestigeLevels.GetIntValue((int) NextWonderIndex - 1);
        }
    }

    /// <summary>
    /// Only loads config and allocates the maps; they stay empty until Init runs, and until then
    /// GetCoins and the other lookups throw for any city.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if (ActionsCost == null)
            ActionsCost = ResourceLoader.GetData<ActionsCost>(ActionCostPath);

        if (StoreItemsList == null)
            StoreItemsList = ResourceLoader.GetData<StoreItemsList>(StoreItemsPath);

        if (LocationsList == null)
            LocationsList = ResourceLoader.GetData<LocationsList>(LocationsPath);

        if (OtherSettings == null)
            OtherSettings = ResourceLoader.GetData<OtherSettings>(OtherSettingsPath);

        // Allocated once and cleared in Init, so a reload reuses the same instances.
        _coins = new Dictionary<string, ObscuredDouble>();
        _capital = new Dictionary<string, ObscuredDouble>();
        _bestScores = new Dictionary<string, ObscuredInt>();

        _towerBonusEndTimes = new Dictionary<string, DateTime>();
        _towerBonuses = new Dictionary<string, CustomModifier>();
        _towerModClocks = new Dictionary<string, Clock>();
        _towerBonusValues = new Dictionary<string, float>();
    }

    /// <summary>
    /// Replaces all state with the save's contents and must run before any currency lookup or event
    /// handler touches a location.
    /// </summary>
    public void Init(OnlineSaveData saveData)
    {
        Gems = saveData.Gems;

        // The gems-gained total in prefs is seeded with the loaded balance only when no value
        // exists yet (the -1 default), so later loads do not reset the cheat counters.
        int gemsSourceValue = ObscuredPrefs.GetInt(PrefNames.GemsSource, -1);
        if (gemsSourceValue < 0)
        {
            ObscuredPrefs.SetInt(PrefNames.GemsSource, Gems);
        }

        FacebookRewardReceived = saveData.FacebookRewardReceived;
        NextWonderIndex = saveData.NextWonderIndex;

        X2BoosterDurationSeconds = saveData.X2BoosterDurationSeconds;
        // An empty or unparsable time leaves the booster inactive rather than failing the load.
        if (!DateTime.TryParse(saveData.X2BoosterUseTime, out _x2BoosterUseTime))
        {
            _x2BoosterUseTime = DateTime.MinValue;
        }

        // Clearing first matters because the Add calls below throw ArgumentException on a key that
        // is already there, so two saved locations with the same name also fail.
        _coins.Clear();
        _capital.Clear();
        _bestScores.Clear();

        _towerBonusEndTimes.Clear();
        _towerBonuses.Clear();
        _towerModClocks.Clear();
        _towerBonusValues.Clear();

        foreach (var loc in saveData.Locations)
        {
            _coins.Add(loc.Name, loc.Coins);
            _capital.Add(loc.Name, loc.Capital);
            _bestScores.Add(loc.Name, loc.BestScore);

            // Null placeholders make the key exist for each location, so UpdateTowerBonusTimer can
            // index _towerModClocks without a check.
            _towerBonuses.Add(loc.Name, null);
            _towerModClocks.Add(loc.Name, null);

            DateTime endTime;
            if (!DateTime.TryParse(loc.TowerBonusEndTime, out endTime))
            {
                endTime = DateTime.MinValue;
            }
            // Stored in UTC because TowerBonusTimeLeft subtracts DateTime.UtcNow.
            endTime = endTime.ToUniversalTime();
            _towerBonusEndTimes.Add(loc.Name, endTime);
            _towerBonusValues.Add(loc.Name, loc.TowerBonusValue);
        }

        // Builds or removes the modifier and clocks to match the loaded end times.
        UpdateX2Timer();
        UpdateTowerBonusTimer();
    }

    /// <summary>
    /// Clocks only advance by frame time, so time spent in the background is missed; on regaining
    /// focus both timers are reset from the wall-clock end times.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            UpdateX2Timer();
            UpdateTowerBonusTimer();
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            UpdateX2Timer();
            UpdateTowerBonusTimer();
        }
    }

    /// <summary>
    /// Handlers are registered each time the component is enabled and removed in OnDisable, so they
    /// are never registered twice.
    /// </summary>
    void OnEnable()
    {
        _eventManager = PersistentSingleton<EventManager>.Instance;

        _mods = PersistentSingleton<ModificatorSystem>.Instance;

        _eventManager.AddListener<GameStartEvent>(OnGameStart);
        _eventManager.AddListener<GameOverEvent>(OnGameOver);
        _eventManager.AddListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
        _eventManager.AddListener<BlockHitEvent>(OnBlockHit);
        _eventManager.AddListener<BlockCancelEvent>(OnBlockCancel);
        _eventManager.AddListener<ContinueUsedEvent>(OnContinueUsed);
        _eventManager.AddListener<GiftActivatedEvent>(OnGiftActivated);
        _eventManager.AddListener<PassiveIncomeEvent>(OnPassiveIncome);
        _eventManager.AddListener<BuildingUpgradeStartEvent>(OnBuildingUpgradeStart);
        _eventManager.AddListener<BuildingForceUpgradeEvent>(OnBuildingForceUpgrade);
        _eventManager.AddListener<AchievementCompleteEvent>(OnAchievementComplete);
        _eventManager.AddListener<FacebookLoginSuccess>(OnFacebookLogin);
        _eventManager.AddListener<AvatarPurchaseEvent>(OnAvatarPurchase);
        _eventManager.AddListener<QuestCompleteEvent>(OnQuestComplete);
        _eventManager.AddListener<TutorialGemsEvent>(OnTutorialGems);
        _eventManager.AddListener<VideoAdRewardEvent>(OnVideoAdReward);
        _eventManager.AddListener<ClickBonusUsedEvent>(OnBonusUsed);

    }

    void OnDisable()
    {
        // If OnEnable never ran, there is nothing to unregister.
        if (_eventManager == null)
            return;

        _eventManager.RemoveListener<GameStartEvent>(OnGameStart);
        _eventManager.RemoveListener<GameOverEvent>(OnGameOver);
        _eventManager.RemoveListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
        _eventManager.RemoveListener<BlockHitEvent>(OnBlockHit);
        _eventManager.RemoveListener<BlockCancelEvent>(OnBlockCancel);
        _eventManager.RemoveListener<ContinueUsedEvent>(OnContinueUsed);
        _eventManager.RemoveListener<GiftActivatedEvent>(OnGiftActivated);
        _eventManager.RemoveListener<PassiveIncomeEvent>(OnPassiveIncome);
        _eventManager.RemoveListener<BuildingUpgradeStartEvent>(OnBuildingUpgradeStart);
        _eventManager.RemoveListener<BuildingForceUpgradeEvent>(OnBuildingForceUpgrade);
        _eventManager.RemoveListener<AchievementCompleteEvent>(OnAchievementComplete);
        _eventManager.RemoveListener<FacebookLoginSuccess>(OnFacebookLogin);
        _eventManager.RemoveListener<AvatarPurchaseEvent>(OnAvatarPurchase);
        _eventManager.RemoveListener<QuestCompleteEvent>(OnQuestComplete);
        _eventManager.RemoveListener<TutorialGemsEvent>(OnTutorialGems);
        _eventManager.RemoveListener<VideoAdRewardEvent>(OnVideoAdReward);
        _eventManager.RemoveListener<ClickBonusUsedEvent>(OnBonusUsed);
    }

    /// <summary>
    /// Drives the booster and tower clocks each frame; their expiry callbacks, set in UpdateX2Timer
    /// and UpdateTowerBonusTimer, run from here.
    /// </summary>
    private void Update()
    {
        if (_x2Clock != null)
            _x2Clock.Update(Time.deltaTime);

        foreach (var clockPair in _towerModClocks)
        {
            if(clockPair.Value != null)
                clockPair.Value.Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// Coins for one placed block: a per-height base value times the active modifiers for the
    /// current location, added to both the game total and the location's balance.
    /// </summary>
    private void OnBlockHit(BlockHitEvent e)
    {
        double coins;
        double goodModValue = 1;
        switch (e.HitType)
        {
            case HitTypes.Normal:
                // The height tables are zero-based, so a tower of height 1 reads index 0.
                coins = e.Settings.NormalHitCoins.GetDoubleValue(e.TowerHeight - 1);
                break;

            case HitTypes.Good:
                coins = e.Settings.GoodHitCoins.GetDoubleValue(e.TowerHeight - 1);
                // Only Good and Perfect hits use a hit-quality modifier; Normal keeps the factor
                // 1.
                goodModValue = _mods.GetModsValueOnLocation(ModificatorTypes.GoodBonus,
                    PersistentSingleton<DataShareSystem>.Instance.CurrentLocation, DateTime.UtcNow);
                break;

            case HitTypes.Perfect:
                coins = e.Settings.PerfectHitCoins.GetDoubleValue(e.TowerHeight - 1);
                goodModValue = _mods.GetModsValueOnLocation(ModificatorTypes.PerfectBonus,
                    PersistentSingleton<DataShareSystem>.Instance.CurrentLocation, DateTime.UtcNow);
                break;

            case HitTypes.Miss:
                coins = 0;
                break;

            default:
                coins = 0;
                break;
        }

        var towerMod = _mods.GetModsValueOnLocation(ModificatorTypes.TowerCoins,
            PersistentSingleton<DataShareSystem>.Instance.CurrentLocation, DateTime.UtcNow);

        var allMod = _mods.GetModsValueOnLocation(ModificatorTypes.AllCoins,
            PersistentSingleton<DataShareSystem>.Instance.CurrentLocation, DateTime.UtcNow);

        // The factors multiply: a base of 10 with AllCoins 2 (x2 booster), TowerCoins 1 and
        // PerfectBonus 1.5 gives 30. The result is clamped before it is added.
        coins = NumberFormat.ClampToMax(allMod*towerMod*goodModValue*coins);

		CoinsInCurrentGame = NumberFormat.ClampToMax(CoinsInCurrentGame + coins);
        AddCoins(coins, PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);
    }

    private void OnContinueUsed(ContinueUsedEvent e)
    {
        // Cost amounts are strings in ActionsCost; Double.Parse throws FormatException if one is
        // not numeric.
        RemoveCurrency(ActionsCost.Continue.Currency, Double.Parse(ActionsCost.Continue.Count), PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);
        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", Int32.Parse(ActionsCost.Continue.Count), "TowerItem", "continue");
        }
    }

    private void OnBlockCancel(BlockCancelEvent e)
    {
        RemoveCurrency(ActionsCost.Undo.Currency, Double.Parse(ActionsCost.Undo.Count), PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);
        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", Int32.Parse(ActionsCost.Undo.Count), "TowerItem", "cancelBlock");
        }
    }

    private void OnGameStart(GameStartEvent e)
    {
        CoinsInCurrentGame = 0d;
        MoneyRainIsActive = true;
    }

    private void OnGameOver(GameOverEvent gameOverEvent)
    {
        // Only a higher result replaces the stored best score; ties and lower scores leave it as
        // it is.
        var city = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
        int height = gameOverEvent.Tower.Count - 1;
        if (height > GetBestScore(city)) //game over sends towerHeight of the next updated tower
        {
            SetBestScore(city, height);
            if (!Application.isEditor)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent(AnalyticsNames.BestScore(city), height);
            }
        }

        // Writes the pending prefs, including the gem counters, to storage at the end of each
        // game.
        ObscuredPrefs.Save();
    }

    private void OnFacebookLogin(FacebookLoginSuccess e)
    {
        // The reward is given once; the flag is restored from the save in Init.
        if (!FacebookRewardReceived)
        {
            FacebookRewardReceived = true;
            AddGems(OtherSettings.GemsByFacebookLogin);
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", OtherSettings.GemsByFacebookLogin, "Bonus", "fb");
        }
    }

    private void OnBuildingUpgradeStart(BuildingUpgradeStartEvent e)
    {
        // Free upgrades are skipped; the cost is subtracted from spendable coins, and capital is
        // not touched because AddCoins only raises it for positive amounts.
        if (e.UpgradeCost > 0)
        {
            AddCoins(-e.UpgradeCost, e.Building.Location.Name);
        }
    }

    private void OnBuildingForceUpgrade(BuildingForceUpgradeEvent e)
    {
        // Zero-cost force upgrades change nothing, so nothing is deducted or reported.
        if (e.GemsCount > 0)
        {
            AddGems(-e.GemsCount);

            if (!Application.isEditor)
            {
                // A wonder bought with workers is reported under a separate analytics type from an
                // ordinary force upgrade.
                if (e.Building.IsMiracle && e.WithWorkers)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", e.GemsCount, "WonderBuy", e.Building.Name);
                }
                else
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", e.GemsCount, "ForceUpgrade", e.Building.Name);
                }
            }
        }
    }

    private void OnPassiveIncome(PassiveIncomeEvent e)
    {
        // A building without a location pays into the location currently open.
        var city = e.Building.Location != null
            ? e.Building.Location.Name
            : PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

        AddCoins(e.Count, city);
    }

    private void OnBonusUsed(ClickBonusUsedEvent e)
    {
        var city = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

        switch (e.Bonus.BonusType)
        {
            case Enums.ClickBonuses.Coins:
                // Each bonus type expects a matching subclass; a mismatch throws
                // InvalidCastException.
                var coinsBonus = (ClickBonuses.ClickBonusCoins)e.Bonus;
                AddCoins(coinsBonus.Value, city);
                break;

            case Enums.ClickBonuses.Gems:
                var gemsBonus = (ClickBonuses.ClickBonusGems)e.Bonus;
                AddGems(gemsBonus.Gems);
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", gemsBonus.Gems, "Bonus", "click");
                break;

            case Enums.ClickBonuses.TowerX2:
                var towerBonus = (ClickBonuses.ClickBonusTower)e.Bonus;
                // Only the tower end time and multiplier for the current city are recorded here;
                // see ActivateTowerBonus.
                ActivateTowerBonus(city, towerBonus.Multiplier, towerBonus.DurationSeconds);
                break;

            case Enums.ClickBonuses.FastUpgrade:
                var upgradeBonus = (ClickBonuses.ClickBonusUpgrade)e.Bonus;
                // Only finishes an upgrade that is already running; otherwise the bonus has no
                // effect.
                if (upgradeBonus.TargetBuilding.UpgradeComponent.UpgradeInProgress)
                    upgradeBonus.TargetBuilding.UpgradeComponent.CompleteUpgrade(true, false, true);
                break;
        }
    }

    private void OnPurchaseSuccess(PurchaseSuccessEvent purchaseSuccessEvent)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Format("store:add_resources:{0}", purchaseSuccessEvent.Item.SystemName));
        foreach (Price res in purchaseSuccessEvent.Item.UserReceive)
        {
            // Stars are not a balance: each one unlocks a random wonder by one upgrade level, and
            // a null result from the pool skips that star.
            if (res.Currency == Currency.Stars)
            {
                int wonderCount = int.Parse(res.Count);
                for (int i = 0; i < wonderCount; i++)
                {
                    Locations.WonderBuilding wonder =
                        Utils.PersistentSingleton<Locations.BuildingsPool>.Instance.GetRandomWonder(false, false);

                    if (wonder != null)
                    {
                        wonder.AddUpgrade(1);
                        Utils.PersistentSingleton<Utils.EventManager>.Instance.TriggerEvent(new Events.NewWonderEvent(wonder, true, true));
                    }
                }
            }
            else
            {
                double count;
                // A count that cannot be parsed is logged and credited as zero, so the purchase
                // does not throw.
                if (!double.TryParse(res.Count, out count))
                {
                    count = 0;
                    Debug.LogErrorFormat("Can't parse to double {0}", res.Count);
                }

                if (res.Currency == Currency.Coins)
                {
                    // Coins need a location; when none is open they go to the first location in
                    // LocationsList.
                    var city = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation == null
                        ? LocationsList.Locations[0].Name
                        : PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
                    AddCurrency(res.Currency, count, city);
                }
                else
                {
                    // Gems are global, so the city argument is unused.
                    AddCurrency(res.Currency, count, string.Empty);
                }

                if (!Application.isEditor && res.Currency == Currency.Gems)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", Int32.Parse(res.Count), "StoreItem", purchaseSuccessEvent.Item.SystemName);
                }
            }
        }
    }

    private void OnAchievementComplete(AchievementCompleteEvent e)
    {
        AddGems(e.GemsCount);

        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", e.GemsCount, "Achievement", e.Achievement.Data.SystemName);
        }
    }

    private void OnGiftActivated(GiftActivatedEvent e)
    {
        switch (e.Gift.GiftType)
        {
            case DailyGiftTypes.BoosterX2:
                // The gift count is in hours; 3600 converts it to the seconds that
                // ActivateX2Booster expects.
                ActivateX2Booster(e.Gift.Count * 3600, true);
                break;
            case DailyGiftTypes.MoneyRain:
                if (!string.IsNullOrEmpty(e.Location))
                {
                    // Pays the same amount as a money rain from the shop, but free of charge.
                    double coins = GetMoneyRainCoins(e.Location);
                    AddCoins(coins, e.Location);
                }
                else
                {
                    Debug.LogError("Can't activate Money rain gift without location");
                }
                break;
            case DailyGiftTypes.Wonder:
                // Nothing is credited here for a wonder gift.
                break;
            case DailyGiftTypes.Gems:
                AddGems(e.Gift.Count);

                if (!Application.isEditor)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", e.Gift.Count, "DailyGift", e.Gift.GiftType.ToString());
                }
                break;
            default:
                // Any gift type not handled above stops processing with an exception.
                throw new Exception("Unknown gift type: " + e.Gift.GiftType);
        }
    }

    private void OnAvatarPurchase(AvatarPurchaseEvent e)
    {
        // The unlock price is subtracted as a negative gem change, which AddGems counts toward the
        // spent total.
        AddGems(-e.AvatarData.PriceToUnlock);

        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", e.AvatarData.PriceToUnlock, "AvatarItem", e.AvatarData.SystemName);
        }
    }

    private void OnQuestComplete(QuestCompleteEvent e)
    {
        AddGems(e.Quest.Data.GemsReward);
        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", e.Quest.Data.GemsReward, "QuestReward", e.Quest.Data.SystemName);
        }
    }

    private void OnTutorialGems(TutorialGemsEvent e)
    {
        AddGems(e.Gems);
    }

    private void OnVideoAdReward(VideoAdRewardEvent e)
    {
        // The ad source picks the reward; building rewards need a building on the event and are
        // skipped without one.
        if (e.AdSource == VideoAdSources.X2Booster)
        {
            ActivateX2Booster(OtherSettings.X2VideoBoosterHours * 3600, true);
        }
        else if (e.AdSource == VideoAdSources.ForceUpgrade && e.BuildingSource != null)
        {
            e.BuildingSource.UpgradeComponent.CompleteUpgrade(true, false, true);
        }
        else if (e.AdSource == VideoAdSources.TowerGameOver)
        {
            AddGems(OtherSettings.TowerVideoGemsReward);
            if (!Application.isEditor)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gems", OtherSettings.TowerVideoGemsReward, "Bonus", "video_ad");
            }
        }
        else if (e.AdSource == VideoAdSources.UpgradeX2Speed && e.BuildingSource != null)
        {
            e.BuildingSource.UpgradeComponent.GiveX2Speed();
        }
    }

    /// <summary>
    /// Only coins and gems are balances; any other currency throws, so callers must handle Crowns
    /// and Stars themselves.
    /// </summary>
    private void AddCurrency(Currency currency, double count, string city)
    {
        switch (currency)
        {
            case Currency.Coins:
                AddCoins(count, city);
                break;
            case Currency.Gems:
                // Gems are whole numbers: the cast truncates, so 2.9 becomes 2.
                int countInt = (int)count;
                AddGems(countInt);
                break;
            default:
                throw new Exception("Not have currency" + currency + " " + count);
        }
    }

    /// <summary>
    /// The opposite of AddCurrency, done by adding a negative amount; no balance check is made
    /// here, so callers check HaveEnough first.
    /// </summary>
    private void RemoveCurrency(Currency currency, double count, string city)
    {
        switch (currency)
        {
            case Currency.Coins:
                AddCoins(-count, city);
                break;
            case Currency.Gems:
                int countInt = (int)count;
                AddGems(-countInt);
                break;
            default:
                throw new Exception("Not have currency" + currency + " " + count);
        }
    }

    /// <summary>
    /// Unknown city names throw, so an empty or unregistered location is an error, not zero.
    /// </summary>
    public double GetCoins(string city)
    {
        if (_coins.ContainsKey(city))
            return _coins[city];
        throw new Exception("Not found coins city " + city);
    }

    public double GetCapital(string city)
    {
        if (_capital.ContainsKey(city))
            return _capital[city];
        throw new Exception("Not found capital city " + city);
    }

    //uses to calculate and update prestige
    public float GetCrowns(string city)
    {
        if (_capital.ContainsKey(city))
        {
            var capital = NumberFormat.ClampToMax(_capital[city]);
            // Zero or negative capital has no logarithm, so it gives 0 crowns.
            if (capital <= 0)
            {
                return 0;
            }
            var pow = (int)Math.Floor(Math.Log10(capital));
			
            // From the top level up, only the whole exponent is returned, because the next power
            // of ten would overflow a double.
            if (pow >= _maxPrestige) return pow;
			
            var nextPow = pow + 1;
            var value = Math.Pow(10, pow);
            var nextValue = Math.Pow(10, nextPow);
			
            var valueForLevel = nextValue - value;
            var valueInLevel = _capital[city] - value;
            var fractionOfLevel = valueInLevel / valueForLevel;
            return (float)Math.Round(pow + fractionOfLevel, 2);
        }
        throw new Exception("Not found crowns city " + city);
    }

    public int GetBestScore(string city)
    {
        if (_bestScores.ContainsKey(city))
            return _bestScores[city];
        throw new Exception("Not found best score city " + city);
    }

    private void SetBestScore(string city, int score)
    {
        if (_bestScores.ContainsKey(city))
        {
            _bestScores[city] = score;
        }
        else
        {
            throw new Exception("Not found best score city " + city);
        }
    }

    /// <summary>
    /// Adds a signed amount to a location and reports any prestige changes. The old crowns and
    /// prestige values are read before any map changes, since they are compared with the new ones
    /// below.
    /// </summary>
    private void AddCoins(double coinsValue, string city)
    {
        var oldCrowns = GetCrowns(city);
        int oldCityPrestige = Mathf.FloorToInt(oldCrowns);

        var oldAllCrowns = AllCrowns;
        int oldAllPrestige = (int)Math.Floor(oldAllCrowns);

        // Rounds up to a whole coin, so 12.3 adds 13 and a spend of -12.5 removes 12; clamping
        // keeps the amount finite.
        coinsValue = NumberFormat.ClampToMax(Math.Ceiling(coinsValue));
        _coins[city] = NumberFormat.ClampToMax(_coins[city] + coinsValue);

        // Spending and zero amounts skip the whole prestige block, since only earnings raise
        // capital.
        if (coinsValue > 0)
        {
            _capital[city] = NumberFormat.ClampToMax(_capital[city] + coinsValue);

            int newCityPrestige = Mathf.FloorToInt(GetCrowns(city));
            double newAllCrowns = AllCrowns;
            int newAllPrestige = (int)Math.Floor(newAllCrowns);

            int dif = newCityPrestige - oldCityPrestige;
            int difAll = newAllPrestige - oldAllPrestige;
            if (!Application.isEditor && dif > 0)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Prestige", dif, city, "prestige");
            }

            // Each wonder threshold that total prestige has reached unlocks one random wonder.
            // With thresholds 3, 5, 8, index 0 and new prestige 6, the loop unlocks two wonders
            // and stops with the index at 2.
            if (OtherSettings.WondersPrestigeLevels != null)
            {
                // Each wonder threshold that total prestige has reached or passed unlocks one
                // random wonder. The loop keeps going while thresholds remain at or below
                // newAllPrestige, so a large jump can unlock several wonders in one call.
                var toFree = newAllPrestige - NextFreeWonderPrestige;
                while (toFree >= 0)
                {
                    NextWonderIndex++;
                    toFree = newAllPrestige - NextFreeWonderPrestige;

                    var wonder = PersistentSingleton<BuildingsPool>.Instance.GetRandomWonder(false, false);
                    if (wonder != null)
                    {
                        wonder.AddUpgrade(1);
                        PersistentSingleton<EventManager>.Instance.TriggerEvent(new NewWonderEvent(wonder, true, false));
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("OtherSettings.WondersPrestigeLevels is null");
            }

            // AllPrestigeChanged fires only when total prestige crosses a whole level, not when it
            // moves within one.
            if (difAll > 0)
            {
                _eventManager.TriggerEvent(new AllPrestigeChanged(oldAllPrestige, newAllPrestige));
                if (!Application.isEditor)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Prestige", difAll, "All", "prestige");
                }
            }
        }

        // Raised for every call, spends included, with the rounded amount and the crowns before
        // and after.
        _eventManager.TriggerEvent(new CoinsChanged(city, _coins[city], coinsValue, oldCrowns, GetCrowns(city)));
    }

    /// <summary>
    /// Changes the balance by a signed amount and keeps running gained and spent totals in prefs.
    /// With 100 gained and 650 spent, the gap of 550 is over the threshold and fires
    /// GemsCheatedEvent on this and every later call until gains catch up.
    /// </summary>
    private void AddGems(int gemsValue)
    {
        Gems += gemsValue;

        int gemsSource = ObscuredPrefs.GetInt(PrefNames.GemsSource, 0);
        int gemsSink = ObscuredPrefs.GetInt(PrefNames.GemsSink, 0);
        if (gemsValue > 0)
        {
            gemsSource += gemsValue;
            ObscuredPrefs.SetInt(PrefNames.GemsSource, gemsSource);
        }
        // A zero change updates neither total but still sends GemsChanged.
        if (gemsValue < 0)
        {
            gemsSink += -gemsValue;
            ObscuredPrefs.SetInt(PrefNames.GemsSink, gemsSink);
        }

        int delta = gemsSink - gemsSource;
        if (delta > GemsCheatThreshold)
        {
            _eventManager.TriggerEvent(new GemsCheatedEvent(delta));
        }
        
        _eventManager.TriggerEvent(new GemsChanged(gemsValue, Gems));
    }

    /// <summary>
    /// Coins and crowns are checked per city, gems globally; crowns compare against the fractional
    /// value, so 3.44 crowns covers a price of 3.
    /// </summary>
    public bool HaveEnough(Currency currency, double count, string city)
    {
        switch (currency)
        {
            case Currency.Coins:
                return count <= GetCoins(city);
            case Currency.Gems:
                return count <= _gems;
            case Currency.Crowns:
                return count <= GetCrowns(city);
            default:
                throw new Exception("Not have currency" + currency + " " + count);
        }
    }

    public bool HaveEnough(Price price, string city)
    {
        double priceValue;
        if (!double.TryParse(price.Count, out priceValue))
        {
            // An unparsable price becomes Double.MaxValue, so the check fails for any smaller
            // balance and the purchase is refused.
            priceValue = double.MaxValue;
            Debug.LogErrorFormat("Can't parse double: {0}", price.Count);
        }
        return HaveEnough(price.Currency, priceValue, city);
    }

    public string GetCurrencyString(Currency currency, string city, string format)
    {
        switch (currency)
        {
            case Currency.Coins:
                // Coins use the shared number formatter, so the format argument only applies to
                // gems and crowns.
                return NumberFormat.ToFormattedString(GetCoins(city));
            case Currency.Gems:
                return Gems.ToString(format);
            case Currency.Crowns:
                return GetCrowns(city).ToString(format);
            default:
                throw new Exception("Not have currency" + currency);
        }
    }

    /// <summary>
    /// Adds time to an active booster or starts a new one from now. With 30 minutes left, adding
    /// 3600 seconds leaves 90 minutes, because the duration grows while the start time stays.
    /// </summary>
    public void ActivateX2Booster(int seconds, bool isFree)
    {
        if (X2BoosterIsActive)
        {
            X2BoosterDurationSeconds = X2BoosterDurationSeconds + seconds;
        }
        else
        {
            _x2BoosterUseTime = DateTime.UtcNow;
            X2BoosterDurationSeconds = seconds;
        }

        if (!isFree)
        {
            // The paid path charges the configured booster cost with no city, as gem costs need
            // none.
            RemoveCurrency(ActionsCost.X2Booster.Currency, Double.Parse(ActionsCost.X2Booster.Count), string.Empty);
            if (!Application.isEditor)
            {
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", Int32.Parse(ActionsCost.X2Booster.Count), "TowerItem", "booster2x");
            }
        }

        // Re-syncs the clock so the added time takes effect at once.
        UpdateX2Timer();

        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(AnalyticsNames.Booster2X, 1);
        }

        _eventManager.TriggerEvent(new X2BoosterUsed());
    }

    /// <summary>
    /// Keeps the x2 AllCoins modifier alive exactly while the wall-clock window is open: it is
    /// created when missing, and the clock is reset to the time left so its expiry removes it.
    /// </summary>
    private void UpdateX2Timer()
    {
        if (X2BoosterIsActive)
        {
            if (_x2Modificator == null)
            {
                // The modifier is a component on a child object of this one, so destroying that
                // object removes the effect.
                var modobj = new GameObject("X2_Modificator");
                modobj.transform.SetParent(transform);
                modobj.transform.localPosition = Vector3.zero;

                _x2Modificator = modobj.AddComponent<CustomModifier>();
                _x2Modificator.Init(ModificatorTypes.AllCoins, 2, null, null);
            }

            if (_x2Clock == null)
            {
                _x2Clock = new Clock();
                // The callback reads the field when it fires and clears it, so the next activation
                // creates a fresh modifier.
                _x2Clock.OnClockExpired += () =>
                {
                    Destroy(_x2Modificator.gameObject);
                    _x2Modificator = null;
                };
            }

            // Reset on every call, including after focus returns, so frame-driven drift is
            // corrected from the wall-clock time left.
            _x2Clock.Reset((float)X2BoosterTimeLeft.TotalSeconds);
            _x2Clock.Unpause();
        }
        else
        {
            // Covers both a booster that has ended and one restored as expired, so no stale
            // modifier stays.
            if (_x2Modificator != null)
            {
                Destroy(_x2Modificator.gameObject);
                _x2Modificator = null;
            }

            _x2Clock = null;
        }
    }

    public bool TowerBonusIsActive(string location)
    {
        return TowerBonusTimeLeft(location).TotalMilliseconds > 0;
    }

    /// <summary>
    /// Indexes the map directly, so a location missing from the save throws KeyNotFoundException
    /// instead of returning zero.
    /// </summary>
    public TimeSpan TowerBonusTimeLeft(string location)
    {
        DateTime end = _towerBonusEndTimes[location];
        var timeLeft = end - DateTime.UtcNow;
        if (timeLeft.TotalMilliseconds > 0)
            return timeLeft;
        return TimeSpan.Zero;
    }

    public float GetTowerBonusValue(string location)
    {
        return _towerBonusValues[location];
    }

    public DateTime GetTowerBonusEndTime(string location)
    {
        return _towerBonusEndTimes[location];
    }

    /// <summary>
    /// Stores an absolute UTC end time and multiplier; a new activation replaces the old end time
    /// instead of adding to it.
    /// </summary>
    private void ActivateTowerBonus(string location, float modValue, int durationSeconds)
    {
        var time = DateTime.UtcNow.AddSeconds(durationSeconds);
        _towerBonusEndTimes[location] = time;
        _towerBonusValues[location] = modValue;

        UpdateTowerBonusTimer();

        _eventManager.TriggerEvent(new TowerBonusActivated(location));
    }

    /// <summary>
    /// Ends the bonus at once by moving its end time into the past and resetting the multiplier to
    /// 1.
    /// </summary>
    public void DeactivateTowerBonus(string location)
    {
        _towerBonusEndTimes[location] = DateTime.MinValue;
        _towerBonusValues[location] = 1f;

        UpdateTowerBonusTimer();
    }

    private void UpdateTowerBonusTimer()
    {
        //update tower bonuses for each city
        foreach (var location in _towerBonusEndTimes)
        {
            string loc = location.Key;
            // Active locations get a clock reset to their remaining time; inactive ones drop their
            // clock so Update stops ticking it.
            if (TowerBonusIsActive(loc))
            {
                if (_towerModClocks[loc] == null)
                {
                    _towerModClocks[loc] = new Clock();
                    _towerModClocks[loc].OnClockExpired += () =>
                    {
                        // When the clock expires, only the stored bonus entry for this location is
                        // cleared.
                        _towerBonuses[loc] = null;
                    };
                }

                _towerModClocks[loc].Reset((float)TowerBonusTimeLeft(loc).TotalSeconds);
                _towerModClocks[loc].Unpause();
            }
            else
            {
                _towerModClocks[loc] = null;
            }
        }
    }

    /// <summary>
    /// Set true at game start and false after a money rain; MoneyRainIsActive also requires coins
    /// earned this game.
    /// </summary>
    private ObscuredBool _moneyRainIsActive;
    /// <summary>
    /// Pays the money-rain coins before charging the booster cost, then closes the offer for the
    /// rest of this game.
    /// </summary>
    public void ActivateMoneyRain(string city)
    {
        double result = GetMoneyRainCoins(city);

        AddCoins(result, city);
        RemoveCurrency(ActionsCost.MoneyRainBooster.Currency, Double.Parse(ActionsCost.MoneyRainBooster.Count), city);

        MoneyRainIsActive = false;

        if (!Application.isEditor)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(AnalyticsNames.MoneyRain, 1);
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", Int32.Parse(ActionsCost.MoneyRainBooster.Count), "TowerItem", "moneyRain");
        }
    }

    /// <summary>
    /// Coins worth HoursCount hours of passive income. Upgraded non-wonder income buildings at this
    /// location are summed; buildings 2 and 3 per second with HoursCount 2 give 5 × 2 × 3600 =
    /// 36000.
    /// </summary>
    public double GetMoneyRainCoins(string city)
    {
        double locationCps = 0;
        double standCps = 0;
        List<UserBuilding> userBuildings = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(city);
        foreach (UserBuilding userBuilding in userBuildings)
        {
            if (!userBuilding.IsMiracle && userBuilding.BonusType == BonusType.PassiveIncome)
            {
                // A level-0 building is not added to the sum; it only counts as a fallback rate
                // when no building is upgraded.
                if (userBuilding.UpgradeComponent.Level == 0)
                {
                    double cps = userBuilding.PassiveComponent.Cps;
                    // A zero rate counts as unset here, so the first nonzero rate seen is kept and
                    // then lowered to any smaller one.
                    if (standCps == 0)
                    {
                        standCps = cps;
                    }
                    else if (cps < standCps)
                    {
                        standCps = cps;
                    }
                }
                else
                {
                    locationCps += userBuilding.PassiveComponent.Cps;
                }
            }
        }

        // With nothing upgraded, the smallest level-0 rate is used, so a new location still gets a
        // small payout.
        if (locationCps == 0)
        {
            locationCps = standCps;
        }

        double result = locationCps * ActionsCost.HoursCount * 3600;
        return NumberFormat.ClampToMax(result);
    }

    /// <summary>
    /// Zeros coins, capital and best score for every configured location, adding keys that are
    /// missing since the indexer is used, and zeros gems. Tower bonuses, the booster, wonder
    /// progress and the gem prefs are not changed.
    /// </summary>
    public void DeleteAll()
    {
        foreach (LocationInfo location in LocationsList.Locations.Array)
        {
            _coins[location.Name] = 0;
            _capital[location.Name] = 0;
            _bestScores[location.Name] = 0;
        }
        Gems = 0;
    }

    /// <summary>
    /// Goes through AddCoins, so capital, crowns, wonder unlocks and change events update just as
    /// for earned coins.
    /// </summary>
    public void AddCheatMoney(double count, string city)
    {
        AddCoins(count, city);
    }
}
