/*
 * Button for a wonder building. Each frame it picks a state from the upgrade component: upgrade in
 * progress, level zero, or otherwise. It then hides every label and shows only the ones for that
 * state. Build and Upgrade show plain text on orange or green, while the completion state shows
 * the gems cost on green.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class WonderBuildingButton : BuildingPanelButton
    {
        public Text BuildText;
        public Text UpgradeText;

        protected override void Update()
        {
            if (_building == null)
            {
                return;
            }

            // This is checked before the level, so a level-zero wonder whose first build is
            // running gets the complete state.
            if (_building.UpgradeComponent.UpgradeInProgress)
            {
                _state = ButtonStates.CompleteUpgrade;
            }
            else if (_building.UpgradeComponent.Level == 0)
            {
                _state = ButtonStates.BuildNew;
            }
            else
            {
                _state = ButtonStates.Upgrade;
            }

            // CanUpgrade decides build and upgrade; finishing with gems stays clickable.
            _button.interactable = _state == ButtonStates.CompleteUpgrade || (_building as Locations.WonderBuilding).CanUpgrade;

            // Everything is hidden first, so switching state leaves none of the previous state's
            // labels visible.
            CurrencyGroup.gameObject.SetActive(false);
            Icon.gameObject.SetActive(false);
            Text.gameObject.SetActive(false);
            BuildText.gameObject.SetActive(false);
            UpgradeText.gameObject.SetActive(false);

            if (_state == ButtonStates.BuildNew || _state == ButtonStates.Upgrade)
            {
                if (_state == ButtonStates.BuildNew)
                {
                    Background.color = _orangeColor;
                    BuildText.gameObject.SetActive(true);
                }
                else
                {
                    Background.color = _greenColor;
                    UpgradeText.gameObject.SetActive(true);
                }
            }
            else if (_state == ButtonStates.CompleteUpgrade)
            {
                // The cost is fetched every frame, so the label follows whatever GetGemsCost
                // returns at that moment.
                var gemsCost = _building.UpgradeComponent.GetGemsCost();
                Background.color = _greenColor;
                CurrencyGroup.gameObject.SetActive(true);
                CurrencyGroup.SetValue(gemsCost.ToString(), Currency.Gems);
                Text.gameObject.SetActive(true);
            }
        }
    }
}
