using System.Collections.Generic;
using Events;
using Locations;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    /// <summary>
    /// Badge with the number of wonders that got a new card the player has not used yet; hidden
    /// when that number is zero.
    /// </summary>
    public class WondersCountPanel : MonoBehaviour
    {
        public GameObject CountPanel;
        public Text CountText;

        private EventManager _eventManager;

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<NewWonderEvent>(OnNewWonder);
            _eventManager.AddListener<BuildingUpgradeStartEvent>(OnUpgradeStart);
            UpdatePanel();
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<NewWonderEvent>(OnNewWonder);
            _eventManager.RemoveListener<BuildingUpgradeStartEvent>(OnUpgradeStart);
        }

        private void OnNewWonder(NewWonderEvent e)
        {
            UpdatePanel();
        }

        /// <summary>
        /// Building a wonder uses its card, which stops it being new.
        /// </summary>
        private void OnUpgradeStart(BuildingUpgradeStartEvent e)
        {
            if (e.Building != null && e.Building.IsMiracle)
            {
                UpdatePanel();
            }
        }

        private void UpdatePanel()
        {
            var count = GetNewWondersCount();
            CountPanel.SetActive(count > 0);
            if (count > 0)
            {
                CountText.text = count.ToString();
            }
        }

        /// <summary>
        /// Wonders holding a card that came after the last time a card of that wonder was used.
        /// </summary>
        public static int GetNewWondersCount()
        {
            List<WonderBuilding> wonders = PersistentSingleton<BuildingsPool>.Instance.GetAllWonders();
            if (wonders == null)
            {
                return 0;
            }

            var count = 0;
            foreach (var wonder in wonders)
            {
                if (wonder != null && wonder.NewToUser && wonder.CanUpgrade)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
