/*
 * Shows a passive-income building's collection time and coin yield: a single value at level 0, and
 * current versus target-level values with an arrow above it. Event handlers and SetBuilding or
 * SetTargetLevel only set the _needUpdate counter, and LateUpdate does the real refresh, one
 * counted pass per frame. OnEnable and OnDisable pair the subscriptions to the localization event
 * and the three building events, so they stay balanced across repeated enables. OnLocalize
 * rewrites only the two level-0 labels.
 */
using System;
using Enums;
using Events;
using I2.Loc;
using Locations;
using UI;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{
    public class PassiveIncomeStatsPanel : MonoBehaviour
    {
        [Header("Links")]
        public RectTransform TimePanelLevel0;
        public RectTransform CoinsPanelLevel0;
        public RectTransform TimePanelLevel1;
        public RectTransform CoinsPanelLevel1;
        
        [Header("Level_0")]
        public Text CoinsValueLevel0;
        /// <summary>
        /// Localization term used as a format string; its {0} receives the collection time.
        /// </summary>
        [TermsPopup]
        public string CollectTerm;
        [TermsPopup]
        public string AutocollectTerm;
        public Text CollectLabel;
        public Text AutoCollectLabel;
        
        [Header("Level_1")]
        public Text TimeValueLevel1Before;
        public Text TimeValueLevel1After;
        public Image TimeValueArrow;
        public Text TimeLabelLevel1After;
        public Text CoinsValueLevel1Before;
        public Text CoinsValueLevel1After;
        public Image CoinsValueArrow;
        
        private UserBuilding _building;
        private EventManager _eventManager;
        /// <summary>
        /// Number of upcoming LateUpdate frames that still need a refresh; 0 means the panel is
        /// idle. Setting it to 2 refreshes on two consecutive frames.
        /// </summary>
        private int _needUpdate;
        /// <summary>
        /// Level whose values are shown as the "after" side; it is clamped to MaxLevel only inside
        /// LateUpdate.
        /// </summary>
        public int TargetLevel { get; private set; }
        
        void OnEnable()
        {
            // Re-enabling resets any target chosen through SetTargetLevel back to the next level.
            if (_building != null)
            {
                TargetLevel = _building.UpgradeComponent.Level + 1;
            }
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            // The manager is cached here so OnDisable can unsubscribe from the same instance.
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BuildingUpgradeStartEvent>(OnBuildingStartUpgrade);
            _eventManager.AddListener<BuildingUpgradeCompleteEvent>(OnBuildingCompleted);
            _eventManager.AddListener<ImprovementActivateEvent>(OnImprovementActivate);
            // Schedules one refresh so values that changed while the panel was disabled are
            // redrawn.
            _needUpdate = 1;
        }
        
        void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent-= OnLocalize;
            
            _eventManager.RemoveListener<BuildingUpgradeStartEvent>(OnBuildingStartUpgrade);
            _eventManager.RemoveListener<BuildingUpgradeCompleteEvent>(OnBuildingCompleted);
            _eventManager.RemoveListener<ImprovementActivateEvent>(OnImprovementActivate);
        }
        
        /// <summary>
        /// A language change before SetBuilding has nothing to show yet.
        /// </summary>
        void OnLocalize()
        {
            if (_building == null)
            {
                return;
            }
            // F0 rounds to whole units, so 29.6 becomes "30", matching what LateUpdate writes.
            var time = _building.PassiveComponent.GetPassiveTimeOnNextLevel(DateTime.UtcNow, 1f).ToString("F0");
            CollectLabel.text = string.Format(ScriptLocalization.Get(CollectTerm), time);
            AutoCollectLabel.text = string.Format(ScriptLocalization.Get(AutocollectTerm), time);
        }
        
        void OnImprovementActivate(ImprovementActivateEvent e)
        {
            _needUpdate = 1;
        }
        
        void OnBuildingStartUpgrade(BuildingUpgradeStartEvent e)
        {
            _needUpdate = 1;
        }
        
        void OnBuildingCompleted(BuildingUpgradeCompleteEvent e)
        {
            // Completion schedules two refresh passes instead of one.
            _needUpdate = 2;
        }

        void LateUpdate()
        {
            // When this check returns early, the counter is not decremented, so a pending refresh
            // waits until a passive-income building is set.
            if (_needUpdate <= 0 || _building == null || _building.BonusType != BonusType.PassiveIncome)
                return;
            
            _needUpdate--;
            TimePanelLevel0.gameObject.SetActive(_building.UpgradeComponent.Level == 0);
            TimePanelLevel1.gameObject.SetActive(_building.UpgradeComponent.Level != 0);
            CoinsPanelLevel0.gameObject.SetActive(_building.UpgradeComponent.Level == 0);
            CoinsPanelLevel1.gameObject.SetActive(_building.UpgradeComponent.Level != 0);

            var now = DateTime.UtcNow;
            if (_building.UpgradeComponent.Level == 0)
            {
                // Exactly one of the two labels is visible, chosen by AutoCollectWithMods; both
                // get their text so a switch needs no extra refresh.
                CollectLabel.gameObject.SetActive(!_building.PassiveComponent.AutoCollectWithMods);
                AutoCollectLabel.gameObject.SetActive(_building.PassiveComponent.AutoCollectWithMods);
                var time = _building.PassiveComponent.GetPassiveTimeOnNextLevel(now, 1f).ToString("F0");
                CollectLabel.text = string.Format(ScriptLocalization.Get(CollectTerm), time);
                AutoCollectLabel.text = string.Format(ScriptLocalization.Get(AutocollectTerm), time);
                CoinsValueLevel0.text = NumberFormat.ToFormattedString(_building.PassiveComponent.GetPassiveCoinsOnNextLevel(now), '.', 0);
            }
            else
            {
                // Caps a target beyond the last level; for example, TargetLevel 6 with MaxLevel 5
                // gives 5.
                var targetLevel = Mathf.Min(TargetLevel, _building.UpgradeComponent.MaxLevel);

                // The time for the call without a level argument and the time at targetLevel are
                // both rounded up, so they compare as whole numbers.
                var prevLevelTime = Math.Ceiling(_building.PassiveComponent.GetPassiveTime(now, 1f));
                var nextLevelTime = Math.Ceiling(_building.PassiveComponent.GetPassiveTime(targetLevel, now, 1.0));

                // After rounding up, a difference below 1 means the target time is not larger. For
                // example, 29.2 and 29.8 both become 30, so only "30" is shown and the arrow and
                // after label are hidden.
                if (nextLevelTime - prevLevelTime < 1.0)
                {
                    TimeValueArrow.gameObject.SetActive(false);
                    TimeValueLevel1After.gameObject.SetActive(false);
                    TimeLabelLevel1After.gameObject.SetActive(false);
                    TimeValueLevel1Before.text = prevLevelTime.ToString("F0");
                }
                else
                {
                    TimeValueArrow.gameObject.SetActive(true);
                    TimeValueLevel1After.gameObject.SetActive(true);
                    TimeLabelLevel1After.gameObject.SetActive(true);
                    TimeValueLevel1Before.text = prevLevelTime.ToString("F0");
                    TimeValueLevel1After.text = nextLevelTime.ToString("F0");
                }

                // Coin values are not rounded before the comparison below, so a gain under one
                // coin, such as 100.0 to 100.4, hides the after value.
                var prevLevelIncome = _building.PassiveComponent.GetPassiveCoins(now);
                var nextLevelIncome = _building.PassiveComponent.GetPassiveCoins(targetLevel, now);

                if (nextLevelIncome - prevLevelIncome < 1.0)
                {
                    CoinsValueArrow.gameObject.SetActive(false);
                    CoinsValueLevel1After.gameObject.SetActive(false);
                    CoinsValueLevel1Before.text = NumberFormat.ToFormattedString(prevLevelIncome, '.', 0);
                }
                else
                {
                    CoinsValueArrow.gameObject.SetActive(true);
                    CoinsValueLevel1After.gameObject.SetActive(true);
                    CoinsValueLevel1Before.text = NumberFormat.ToFormattedString(prevLevelIncome, '.', 0);
                    CoinsValueLevel1After.text = NumberFormat.ToFormattedString(nextLevelIncome, '.', 0);
                }
            }
        }
        

        public void SetBuilding(UserBuilding building)
        {
            _building = building;
            // Assigning _building before SetActive matters: if activation runs OnEnable, that
            // method sees the building and sets TargetLevel itself.
            TargetLevel = _building.UpgradeComponent.Level + 1;
            gameObject.SetActive(building.BonusType == BonusType.PassiveIncome);
            // The counter is set after activation, so it overrides the 1 written by OnEnable. The
            // direct LateUpdate call then uses one pass at once and leaves one for the next frame.
            // For non-passive buildings the call returns early.
            _needUpdate = 2;
            LateUpdate();
        }
        
        public void SetTargetLevel(int targetLevel)
        {
            // The value is not range-checked here; LateUpdate clamps it to MaxLevel.
            TargetLevel = targetLevel;
            _needUpdate = 2;
        }
    }
}
