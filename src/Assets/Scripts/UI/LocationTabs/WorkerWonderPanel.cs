using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using Events;
using Gamelogic.Extensions;
using Locations;
using Sound;
using Store;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Assets.Scripts.UI.LocationTabs
{
    /// <summary>
    /// The workers panel: one button per wonder that workers can build in this city right now.
    /// Workers build a level at once, for gems instead of a card, and each further level of the
    /// same wonder on the same day costs more.
    /// </summary>
    public class WorkerWonderPanel : MonoBehaviour
    {
        [Header("Links")]
        public ScrollRect WondersScroller;
        [Tooltip("Shown when there is no wonder left to build")]
        public GameObject NoWondersPanel;

        [Header("Prefabs")]
        [Tooltip("Button with the wonder's icon (Image) and its price (CurrencyGroup)")]
        public GameObject WonderButton;

        private EventManager _eventManager;

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            _eventManager.AddListener<NewWonderEvent>(OnNewWonder);
            UpdateView();
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            _eventManager.RemoveListener<NewWonderEvent>(OnNewWonder);
        }

        /// <summary>
        /// The gems that workers take for the next level of this wonder: ActionsCost's
        /// WondersGemPrice of the number of today's purchase for this wonder, counting from 1.
        /// BuildingUpgrading charges it and then counts the purchase under
        /// PrefNames.WorkerWonderBuys, a key of the wonder and the UTC day.
        /// </summary>
        public static int GetGemsCost(UserBuilding wonder)
        {
            int buyNumber = ObscuredPrefs.GetInt(PrefNames.WorkerWonderBuys(wonder), 1);
            var actionsCost = PersistentSingleton<ScoreSystem>.Instance.ActionsCost;
            return Mathf.Max(0, actionsCost.WondersGemPrice.GetIntValue(buyNumber));
        }

        /// <summary>
        /// An unbuilt wonder is first placed on the field, which builds it with workers once it
        /// stands on a free spot (a cancelled placement costs nothing). A built one gets its next
        /// level at once. Without enough gems the store offer opens instead.
        /// </summary>
        public void BuildWithWorkers(WonderBuilding wonder)
        {
            if (wonder == null || !CanBuildWithWorkers(wonder, CurrentLocationName))
            {
                return;
            }

            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();

            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            int gems = GetGemsCost(wonder);
            if (!scoreSystem.HaveEnough(Currency.Gems, gems, CurrentLocationName))
            {
                var closestItem = scoreSystem.StoreItemsList.GetClosestToPrice((int) scoreSystem.Gems,
                                                                               new Price(gems.ToString(), Currency.Gems));
                PersistentSingleton<MainUiSystem>.Instance.ShowNeedMoneyPopup(closestItem);
                return;
            }

            if (wonder.UpgradeComponent.Level == 0)
            {
                Singleton<FieldEditor>.Instance.StartMove(wonder, true);
            }
            else
            {
                wonder.UpgradeComponent.StartUpgrade(1, true);
                wonder.UpgradeComponent.CompleteUpgrade(true, true);
            }
        }

        private static string CurrentLocationName
        {
            get { return PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name; }
        }

        /// <summary>
        /// Not while a level is being built nor at the top level. An unbuilt wonder may go to any
        /// city it is not locked away from; a built one is upgraded from the city it stands in.
        /// </summary>
        private static bool CanBuildWithWorkers(WonderBuilding wonder, string location)
        {
            var upgrading = wonder.UpgradeComponent;
            if (upgrading.UpgradeInProgress || upgrading.Level >= upgrading.MaxLevel)
            {
                return false;
            }

            if (upgrading.Level == 0)
            {
                return wonder.LockToLocation == null || string.Equals(wonder.LockToLocation.Name, location);
            }

            return wonder.Location != null && string.Equals(wonder.Location.Name, location);
        }

        private void OnUpgradeComplete(BuildingUpgradeCompleteEvent e)
        {
            if (e.Building != null && e.Building.IsMiracle)
            {
                UpdateView();
            }
        }

        private void OnNewWonder(NewWonderEvent e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            Clear();

            var location = CurrentLocationName;
            var wonders = new List<WonderBuilding>();
            foreach (var wonder in PersistentSingleton<BuildingsPool>.Instance.GetAllWonders())
            {
                if (wonder != null && CanBuildWithWorkers(wonder, location))
                {
                    wonders.Add(wonder);
                }
            }

            NoWondersPanel.SetActive(wonders.Count == 0);
            foreach (var wonder in wonders)
            {
                CreateButton(wonder);
            }
        }

        /// <summary>
        /// DestroyImmediate, so the old buttons are gone before the new ones are added.
        /// </summary>
        private void Clear()
        {
            for (int i = WondersScroller.content.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(WondersScroller.content.GetChild(i).gameObject);
            }
        }

        private void CreateButton(WonderBuilding wonder)
        {
            var buttonObj = Instantiate(WonderButton, Vector3.zero, Quaternion.identity);
            buttonObj.name = wonder.Name;
            var icon = GetOrAdd<Image>(buttonObj);
            var button = GetOrAdd<Button>(buttonObj);
            var price = GetOrAdd<CurrencyGroup>(buttonObj);

            icon.sprite = wonder.Icon;
            price.SetValue(GetGemsCost(wonder).ToString(), Currency.Gems);
            button.interactable = true;
            // Each button keeps its own wonder.
            var target = wonder;
            button.onClick.AddListener(() => BuildWithWorkers(target));

            // Parented after setup; localScale is reset so the content's scale does not resize it.
            buttonObj.transform.SetParent(WondersScroller.content);
            buttonObj.transform.localScale = Vector3.one;
            buttonObj.SetActive(true);
        }

        /// <summary>
        /// A button prefab missing a part gets it, so every button can show its wonder.
        /// </summary>
        private static T GetOrAdd<T>(GameObject obj) where T : Component
        {
            var component = obj.GetComponent<T>();
            if (component == null)
            {
                component = obj.AddComponent<T>();
            }

            return component;
        }
    }
}
