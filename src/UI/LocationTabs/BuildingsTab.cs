/*
 * Builds the upgrade list for the current location: the first building goes to a fixed main panel,
 * the rest to panels in a horizontal scroll view that are reused across loads. One shared upgrade
 * multiplier cycles through four steps, is pushed to every panel's upgrade button and is stored in
 * ObscuredPrefs. Each frame the tab reads every button's target level and, on a change, forwards
 * it to that panel's modifiers or passive sub-panel. Panels load on first enable; LoadBuildings
 * can rebind them later.
 */
using Locations;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Gamelogic.Extensions;
using Enums;
using I2.Loc;
using Sound;
using Utils;

namespace UI.LocationTabs
{
    public class BuildingsTab : Singleton<BuildingsTab>
    {
        [Header("Links")]
        public BuildingPanel MainBuildingPanel;
        public ScrollRect BuildingsScrollRect;
        public GridLayoutGroup Layout;
        public Text MultiplierText;
        [I2.Loc.TermsPopup]
        public string MaxText;

        [Header("Prefabs")]
        public GameObject BuildingPanelPrefab;

        private List<UserBuilding> _buildings;
        private List<BuildingPanel> _buildingPanels;
        /// <summary>
        /// Holds the last target level forwarded per panel; Update compares against it so
        /// sub-panels only hear about changes.
        /// </summary>
        private Dictionary<BuildingPanel, int> _targetLevels;
        private bool _loaded;
        /// <summary>
        /// Holds the spacing set in the inspector, captured before OnEnable starts rewriting
        /// Layout.spacing.
        /// </summary>
        private float _minSpacing;

        private LevelingMultiplier _multiplier = LevelingMultiplier.X1;

        private void Awake()
        {
            _minSpacing = Layout.spacing.x;
            // Removes whatever the scroll content holds at startup, so only panels made by
            // LoadBuildings remain.
            ClearScroller();
        }

        private void OnEnable()
        {
            if (!_loaded)
            {
                LoadBuildings();
            }

            int multiplierValue = ObscuredPrefs.GetInt(PrefNames.UpgradeMultiplier, 1);
            // The stored int is cast straight to the enum; 1 is read when nothing was saved.
            _multiplier = (LevelingMultiplier)multiplierValue;

            if (_targetLevels != null)
            {
                // Resetting to 0 makes Update push any non-zero target level to the sub-panels
                // again after a re-enable.
                foreach (BuildingPanel panel in new List<BuildingPanel>(_targetLevels.Keys))
                {
                    _targetLevels[panel] = 0;
                }
            }

            UpdateBuildingButtons();
            UpdateMultiplierText();

            float scrollWidth = BuildingsScrollRect.viewport.rect.width;
            // Computes the width the cells need at minimum spacing: cell 200, 3 children and
            // spacing 20 give 640. Above the viewport width the list scrolls at minimum spacing.
            // Otherwise scrolling is off and the gaps stretch, so an 800-wide viewport gets (800 -
            // 600) / 2 = 100.
            float layoutWidth = Layout.cellSize.x * Layout.transform.childCount + _minSpacing * (Layout.transform.childCount - 1);
            if (layoutWidth > scrollWidth)
            {
                BuildingsScrollRect.horizontal = true;
                Layout.spacing = new Vector2(_minSpacing, Layout.spacing.y);
            }
            else
            {
                BuildingsScrollRect.horizontal = false;
                // With one child or none there is no gap to share, so the width goes to one gap.
                float spacing = (scrollWidth - Layout.cellSize.x * Layout.transform.childCount) / Mathf.Max(Layout.transform.childCount - 1, 1);
                Layout.spacing = new Vector2(spacing, Layout.spacing.y);
            }

            // Paired with the removal in OnDisable, so the label is relocalized only while shown.
            LocalizationManager.OnLocalizeEvent += OnLocalize;
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        private void OnLocalize()
        {
            UpdateMultiplierText();
        }

        private void Update()
        {
            // _targetLevels is built in LoadBuildings, so nothing runs before that.
            if (!_loaded)
            {
                return;
            }

            // The main panel always forwards to its modifiers panel, whatever its building's bonus
            // type.
            int mainTargetLevel = MainBuildingPanel.UpgradeButton.TargetLevel;
            if (mainTargetLevel != _targetLevels[MainBuildingPanel])
            {
                _targetLevels[MainBuildingPanel] = mainTargetLevel;
                MainBuildingPanel.ModifiersPanel.SetTargetLevel(mainTargetLevel);
            }

            foreach (BuildingPanel panel in _buildingPanels)
            {
                int targetLevel = panel.UpgradeButton.TargetLevel;
                if (targetLevel != _targetLevels[panel])
                {
                    _targetLevels[panel] = targetLevel;
                    UserBuilding building = panel.GetBuilding();
                    // Other panels forward only for modifier and passive-income buildings; other
                    // bonus types just record the new level.
                    if (building.BonusType == BonusType.Modifier)
                    {
                        panel.ModifiersPanel.SetTargetLevel(targetLevel);
                    }
                    else if (building.BonusType == BonusType.PassiveIncome)
                    {
                        panel.PassivePanel.SetTargetLevel(targetLevel);
                    }
                }
            }
        }

        public void LoadBuildings()
        {
            // Each available building is looked up by location and name in the pool and cast to
            // UserBuilding. The list keeps the location's order and needs at least one entry for
            // the main panel.
            LocationInfo location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            _buildings = new List<UserBuilding>();
            foreach (var building in location.AvailableBuildings.Buildings.Array)
            {
                UserBuilding userBuilding = (UserBuilding) PersistentSingleton<BuildingsPool>.Instance.GetBuildingByName(location.Name, building.Name);

                _buildings.Add(userBuilding);
            }

            _targetLevels = new Dictionary<BuildingPanel, int>();
            MainBuildingPanel.SetBuilding(_buildings[0]);
            _targetLevels.Add(MainBuildingPanel, 0);

            if (_buildingPanels == null)
            {
                _buildingPanels = new List<BuildingPanel>();
            }
            // Panel i - 1 shows building i, since building 0 is on the main panel.
            for (int i = 1; i < _buildings.Count; i++)
            {
                // Existing panels are reused, and added again to _targetLevels, which this method
                // just recreated.
                if (_buildingPanels.Count > i - 1)
                {
                    _buildingPanels[i - 1].SetBuilding(_buildings[i]);
                    _targetLevels.Add(_buildingPanels[i - 1], 0);
                }
                else
                {
                    GameObject panel = Instantiate(BuildingPanelPrefab, Vector3.zero, Quaternion.identity);
                    panel.transform.SetParent(BuildingsScrollRect.content);
                    panel.transform.localScale = Vector3.one;
                    BuildingPanel buildingPanel = panel.GetComponent<BuildingPanel>();
                    buildingPanel.SetBuilding(_buildings[i]);
                    _buildingPanels.Add(buildingPanel);
                    _targetLevels.Add(buildingPanel, 0);
                }
            }

            // Panels left over from a location with more buildings go.
            for (int i = _buildingPanels.Count - 1; i >= _buildings.Count - 1; i--)
            {
                // Counting down keeps RemoveAt from shifting entries not yet visited. With 5
                // buildings and 7 panels it removes indices 6, 5 and 4, leaving 4.
                Destroy(_buildingPanels[i].gameObject);
                _buildingPanels.RemoveAt(i);
            }

            _loaded = true;
        }

        private void ClearScroller()
        {
            for (int i = BuildingsScrollRect.content.childCount - 1; i >= 0; i--)
            {
                var child = BuildingsScrollRect.content.GetChild(i);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Cycles X1, X10, X100, XMax and back to X1. Applies the result to all buttons and the
        /// label, plays a click, and saves it as the int OnEnable reads.
        /// </summary>
        public void SwitchMultiplier()
        {
            switch (_multiplier)
            {
                case LevelingMultiplier.X1:
                    _multiplier = LevelingMultiplier.X10;
                    break;
                case LevelingMultiplier.X10:
                    _multiplier = LevelingMultiplier.X100;
                    break;
                case LevelingMultiplier.X100:
                    _multiplier = LevelingMultiplier.XMax;
                    break;
                case LevelingMultiplier.XMax:
                    _multiplier = LevelingMultiplier.X1;
                    break;
            }
            UpdateBuildingButtons();
            UpdateMultiplierText();
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            ObscuredPrefs.SetInt(PrefNames.UpgradeMultiplier, (int)_multiplier);
        }

        public void UpdateBuildingButtons()
        {
            MainBuildingPanel.UpgradeButton.SetMultiplier(_multiplier);
            foreach (BuildingPanel panel in _buildingPanels)
            {
                panel.UpgradeButton.SetMultiplier(_multiplier);
            }
        }

        public void UpdateMultiplierText()
        {
            // Numeric steps show as x followed by the enum's integer value; XMax shows the
            // localized MaxText term.
            if (_multiplier != LevelingMultiplier.XMax)
                MultiplierText.text = $"x{(int)_multiplier}";
            else
            {
                MultiplierText.text = ScriptLocalization.Get(MaxText);
            }
        }
    }
}
