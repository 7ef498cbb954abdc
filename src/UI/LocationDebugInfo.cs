/*
 * Debug readout for the current location that estimates what it takes to reach the next whole
 * crown. It shows the coins still missing to a capital of 10^(floor(crowns)+1), how many tower
 * games would earn them and how long they take, and the time needed at the current coins per
 * second. The view refreshes every 5 seconds from Update and when the component is enabled. It
 * also refreshes on the events subscribed in OnEnable: building upgrades, improvements, x2
 * boosters and coin changes that cross a whole crown. OnDisable removes the same four listeners.
 */
using System;
using Enums;
using Events;
using Locations;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;
using Math = System.Math;

namespace UI
{
    public class LocationDebugInfo : MonoBehaviour
    {
        /// <summary>
        /// When no OtherSettings is assigned, it is loaded as a resource; it supplies the coins per
        /// tower game and the average game time.
        /// </summary>
        public OtherSettings Settings;
        public Text NeedTowerGamesText;
        public Text TowerGamesTimeText;
        public Text CpsTimeText;
        public Text VariantText;

        private EventManager _eventManager;
        private const float UpdateTime = 5f;
        /// <summary>
        /// _updateTimer counts scaled seconds (Time.deltaTime) down to the next periodic refresh,
        /// and an event-driven refresh in OnEnable also resets it.
        /// </summary>
        private float _updateTimer;

        private void Awake()
        {
            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
            }
        }

        private void Start() {
            _updateTimer = UpdateTime;
        }

        private void Update() {
            _updateTimer -= Time.deltaTime;
            if (_updateTimer < 0)
            {
                UpdateView();
                _updateTimer = UpdateTime;
            }
        }


        private void OnEnable() {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BuildingUpgradeCompleteEvent>(OnBuildingUpgraded);
            _eventManager.AddListener<ImprovementActivateEvent>(OnImprovementActivated);
            _eventManager.AddListener<X2BoosterUsed>(OnX2BoosterUsed);
            _eventManager.AddListener<CoinsChanged>(OnCoinsChanged);

            UpdateView();
            _updateTimer = UpdateTime;
            // The variant label is set only on enable and is not touched by the periodic refresh.
            VariantText.text = VariantLoader.Variant;
        }

       
        private void OnDisable() {
            // _eventManager is assigned only in OnEnable, so this check skips removal if that
            // never ran.
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<BuildingUpgradeCompleteEvent>(OnBuildingUpgraded);
            _eventManager.RemoveListener<ImprovementActivateEvent>(OnImprovementActivated);
            _eventManager.RemoveListener<X2BoosterUsed>(OnX2BoosterUsed);
            _eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
        }

        private void OnX2BoosterUsed(X2BoosterUsed e) {
            UpdateView();
        }

        private void OnBuildingUpgraded(BuildingUpgradeCompleteEvent e) {
            UpdateView();
        }

        private void OnImprovementActivated(ImprovementActivateEvent e) {
            UpdateView();
        }

        private void OnCoinsChanged(CoinsChanged e)
        {
            //only whole crowns
            if (Mathf.FloorToInt(e.NewCrowns)-Mathf.FloorToInt(e.PrevCrowns) > 0)
            {
                UpdateView();
            }
        }

        private void UpdateView()
        {
            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

            float preciseCrowns = PersistentSingleton<ScoreSystem>.Instance.GetCrowns(location);
            // Example: 3.4 crowns gives nextCapital 4, so the target capital is 10^4 = 10000, and
            // needCoins is 10000 minus the current capital.
            var nextCapital = Mathf.FloorToInt(preciseCrowns) + 1;
            var needCoins = Math.Pow(10, nextCapital) - PersistentSingleton<ScoreSystem>.Instance.GetCapital(location);

            var towerMulPerTime = PersistentSingleton<ModificatorSystem>.Instance.GetModsValueOnLocation(
                ModificatorTypes.TowerCoins,
                PersistentSingleton<DataShareSystem>.Instance.CurrentLocation,
                DateTime.UtcNow);
            var mulPerTime = PersistentSingleton<ModificatorSystem>.Instance.GetModsValueOnLocation(ModificatorTypes.AllCoins,
                PersistentSingleton<DataShareSystem>.Instance.CurrentLocation, DateTime.UtcNow);
            // Coins per tower game is the base setting times the AllCoins multiplier times the
            // TowerCoins multiplier. Both multipliers are read for the current location at the
            // present UTC time.
            var coinsPerTowerGame = towerMulPerTime * (mulPerTime * Settings.CoinsByTowerGame);

            var cps = ProfileTab.CalcCps(location);
            // The result is fractional; for example, 5000 coins needed at 200 per game gives 25
            // games.
            var totalTowerGamesNeeded = needCoins / coinsPerTowerGame;
            // When cps is zero or negative, the time is shown as 0 instead of dividing by it.
            var timeForCapital = cps > 0 ? needCoins / cps : 0;
            // The tower-game time is the game count times the average game length in seconds.
            var timeTower = Settings.AverageTowerGameTimeSec * totalTowerGamesNeeded;

            NeedTowerGamesText.text = NumberFormat.ToFormattedString(totalTowerGamesNeeded);
            TowerGamesTimeText.text = TimeHelper.FormatTime(timeTower);
            CpsTimeText.text = TimeHelper.FormatTime(timeForCapital);
            
        }
    }
}
