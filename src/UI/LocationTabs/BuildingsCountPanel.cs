/*
 * Shows a badge with how many buildings in the current location can be bought right now: not
 * miracles, still at level 0, no upgrade running, and costing no more than the location's coins.
 * Start fetches the location and its building list. After that the count is redone on enable and
 * on coin change events for that location. GetPreparedBuildingCount applies the same test to any
 * location without touching the UI.
 */
using System.Collections.Generic;
using Locations;
using Events;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.LocationTabs
{
    public class BuildingsCountPanel : MonoBehaviour
    {
        public GameObject CountPanel;
        public Text CountText;

        private string _currentLocation;
        private EventManager _eventManager;
        private List<UserBuilding> _buldingsToCheck;

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<CoinsChanged>(OnCoinsChanged);

            // Start runs after the first OnEnable, so on that first enable the location is still
            // unset and Start does the initial update instead.
            if (!string.IsNullOrEmpty(_currentLocation))
            {
                UpdatePanel(PersistentSingleton<ScoreSystem>.Instance.GetCoins(_currentLocation));
            }
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
        }

        private void Start()
        {
            _currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
            _buldingsToCheck = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(_currentLocation);
            UpdatePanel(PersistentSingleton<ScoreSystem>.Instance.GetCoins(_currentLocation));
        }

        private void OnCoinsChanged(CoinsChanged e)
        {
            // Coin events for other locations are ignored, and the event's new balance is used
            // rather than asking ScoreSystem again.
            if (string.Equals(e.City, _currentLocation))
            {
                UpdatePanel(e.NewCoins);
            }
        }

        private void UpdatePanel(double userCoins)
        {
            // Hides the badge while nothing has been loaded yet.
            if (string.IsNullOrEmpty(_currentLocation) || _buldingsToCheck == null)
            {
                CountPanel.SetActive(false);
                return;
            }

            var prepared = 0;
            foreach (var building in _buldingsToCheck)
            {
                if (building.IsMiracle || building.UpgradeComponent.Level > 0 || building.UpgradeComponent.UpgradeInProgress)
                    continue;

                double upgradeCost = building.UpgradeComponent.GetUpgradeCostToNextLevel(System.DateTime.UtcNow);
                bool canHaveUpgrade = userCoins >= upgradeCost;
                if (canHaveUpgrade)
                    prepared++;
            }

            // The text is only rewritten when there is a number to show; with zero the panel is
            // just hidden.
            CountPanel.SetActive(prepared > 0);
            if (prepared > 0)
                CountText.text = prepared.ToString();
        }

        public static int GetPreparedBuildingCount(string location)
        {
            var prepared = 0;
            List<UserBuilding> buildingsToCheck = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(location);
            // Returns 0 when the pool has no list for the location.
            if (buildingsToCheck == null)
            {
                return 0;
            }
            double userCoins = PersistentSingleton<ScoreSystem>.Instance.GetCoins(location);
            foreach (var building in buildingsToCheck)
            {
                if (building.IsMiracle || building.UpgradeComponent.Level > 0 || building.UpgradeComponent.UpgradeInProgress)
                    continue;

                double upgradeCost = building.UpgradeComponent.GetUpgradeCostToNextLevel(System.DateTime.UtcNow);
                bool canHaveUpgrade = userCoins >= upgradeCost;
                if (canHaveUpgrade)
                    prepared++;
            }
            return prepared;
        }
    }
}
