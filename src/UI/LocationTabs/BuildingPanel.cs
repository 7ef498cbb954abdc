/*
 * Detail panel for one building. SetBuilding hands the building to the upgrade button, progress
 * bar, modifiers and passive-income panels and fills the icon and text. Update then calls
 * UpdateView every frame to keep the level, the modifier visibility and the swap between
 * description and progress current. Title and description are refilled whenever the localization
 * language changes while the panel is enabled.
 */
using Assets.Scripts.UI.LocationTabs;
using Enums;
using Locations;
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
	public class BuildingPanel : MonoBehaviour
    {
        [Header("Links")]
        public Image Icon;

        public Text LevelValueText;
        public Text Title;
        public Text Description;
        public ProgressBar UpgradeProgressBar;
        public BuildingPanelButton UpgradeButton;
        public ModifiersPanel ModifiersPanel;
        public PassiveIncomeStatsPanel PassivePanel;

        protected UserBuilding _building;

        protected virtual void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLangChange;
            // Refreshes at once so text set under an earlier language is replaced when the panel
            // reopens.
            OnLangChange();
        }

        protected virtual void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLangChange;
        }

        private void OnLangChange()
        {
            // Null until SetBuilding runs with a building; both the language hook and UpdateView
            // skip their work then.
            if (_building == null)
            {
                return;
            }

            Title.text = _building.DisplayName;
            Description.text = _building.BonusDescription;
        }

        void Update()
        {
            UpdateView();
        }

        protected virtual void UpdateView()
        {
            if (_building == null)
            {
                return;
            }

            LevelValueText.text = _building.UpgradeComponent.Level.ToString();

            if (_building.BonusType == BonusType.Modifier)
            {
                bool needShow = true;
                // At level 0 the panel is hidden when the level-1 multiplier is within 0.01 of
                // 1.0: a multiplier of 1.005 hides it, and 1.05 shows it.
                if (_building.UpgradeComponent.Level == 0)
                {
                    double multi = _building.ModificatorComponent.GetValueOnTargetLevel(1);
                    needShow = Math.Abs(multi - 1.0) >= 0.01;
                }
                this.ModifiersPanel.gameObject.SetActive(needShow);
                
            }

            // During an upgrade the progress bar takes the description's place; otherwise the
            // description text is rewritten every frame.
            if (_building.UpgradeComponent.UpgradeInProgress)
            {
                Description.gameObject.SetActive(false);
                UpgradeProgressBar.gameObject.SetActive(true);
            }
            else
            {
                Description.gameObject.SetActive(true);
                Description.text = _building.BonusDescription;
                UpgradeProgressBar.gameObject.SetActive(false);
            }
        }

        public virtual void SetBuilding(UserBuilding building)
        {
            _building = building;
            // A null building is stored and the method returns, so the child panels keep whatever
            // building they had.
            if (_building == null)
            {
                return;
            }

            UpgradeButton.SetBuilding(building);
            UpgradeProgressBar.SetBuilding(building);
            ModifiersPanel.SetBuilding(building);
            PassivePanel.SetBuilding(building);

            Icon.sprite = building.Icon;
            Icon.GetComponent<FitToSize>().Fit();

            Title.text = _building.DisplayName;
            Description.text = _building.BonusDescription;

            UpdateView();
        }

        public UserBuilding GetBuilding()
        {
            return _building;
        }
    }
}
