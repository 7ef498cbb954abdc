/*
 * Controls the upgrades tab for the current location. It shows one of three states: a locked
 * panel, a complete panel, or a list of pending improvements, with a badge counting how many of
 * them are affordable. UpdateView reads the location's improvement list, its crowns and the last
 * save's completion flags to choose the state and to fill the panels. It runs on Start, on later
 * enables, when the Upgrades tab opens and when an improvement is activated. Coin changes only
 * recount the badge, using the improvements currently shown.
 */
using System;
using System.Collections.Generic;
using Cloud;
using Gamelogic.Extensions;
using Locations;
using Saves;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class ImprovementsTab : MonoBehaviour
    {
        public float PanelsPadding = 50f;

        [Header("Links")]
        public RectTransform LockedPanel;
        public Text NeedPrestigeText;
        public RectTransform CompletePanel;
        public RectTransform RegularPanel;
        public Text ProgressText;
        public ImprovementsCountPanel CountPanel;
        public ImprovementPanel[] PanelsList;

        private EventManager _eventManager;
        private List<ImprovementData> _activeImprovenets;
        private bool _started;

        #region Unity

        private void Awake()
        {
            _activeImprovenets = new List<ImprovementData>();
            // Stacks the panels top to bottom. For example, with height 200 and padding 50, panel
            // 2 sits at y = -500.
            for (var i = 0;
                i < PanelsList.Length;
                i++)
            {
                var improvement = PanelsList[i];
                var rect = improvement.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x,
                    -i*(rect.rect.height + PanelsPadding));
            }
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<Events.CoinsChanged>(OnCoinsChanged);
            _eventManager.AddListener<Events.ImprovementActivateEvent>(OnImprovementActivate);
            _eventManager.AddListener<Events.LocationTabOpenEvent>(OnTabOpened);

            // The first redraw is left to Start, and later enables redraw at once.
            if (_started)
            {
                UpdateView();
            }
        }

        private void Start()
        {
            UpdateView();
            _started = true;
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<Events.CoinsChanged>(OnCoinsChanged);
            _eventManager.RemoveListener<Events.ImprovementActivateEvent>(OnImprovementActivate);
            _eventManager.RemoveListener<Events.LocationTabOpenEvent>(OnTabOpened);
        }

        private void OnTabOpened(Events.LocationTabOpenEvent e)
        {
            if (e.NextTab == Enums.MenuTabs.Upgrades)
            {
                UpdateView();
            }
        }

        #endregion

        private void OnCoinsChanged(Events.CoinsChanged e)
        {
            // Only the badge is recounted, against the new crown total; the panels stay as they
            // are.
            UpdateCount(e.NewCrowns);
        }

        private void OnImprovementActivate(Events.ImprovementActivateEvent e)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // The list is rebuilt below. In the locked and complete states it stays empty.
            _activeImprovenets.Clear();

            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            var improvements = location.Improvements;
            var prestige = PersistentSingleton<ScoreSystem>.Instance.GetCrowns(location.Name);

            // Below the location's starting prestige the tab is locked and shows the prestige
            // required.
            if (prestige < improvements.StartPrestige)
            {
                LockedPanel.gameObject.SetActive(true);
                CompletePanel.gameObject.SetActive(false);
                RegularPanel.gameObject.SetActive(false);
                CountPanel.SetCount(0);

                NeedPrestigeText.text = improvements.StartPrestige.ToString();
            }
            else
            {
                var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
                // Finds this location's save by name, and the save's completion flags follow the
                // order of the improvement list. An empty flag array counts as complete.
                var locationSave = Array.Find(save.Locations, data => string.Equals(location.Name, data.Name));
                var complete = Array.TrueForAll(locationSave.Improvements, b => b);

                if (complete)
                {
                    LockedPanel.gameObject.SetActive(false);
                    CompletePanel.gameObject.SetActive(true);
                    RegularPanel.gameObject.SetActive(false);
                    CountPanel.SetCount(0);

                    // The complete state shows the total twice, for example 8/8.
                    ProgressText.text = string.Format("{0}/{0}", improvements.Improvements.Length);
                }
                else
                {
                    LockedPanel.gameObject.SetActive(false);
                    CompletePanel.gameObject.SetActive(false);
                    RegularPanel.gameObject.SetActive(true);

                    var j = 0;
                    var completedCount = 0;

                    // All panels are hidden first, so slots left over from a longer earlier list
                    // do not stay visible.
                    for (var i = 0; i < PanelsList.Length; i++)
                    {
                        PanelsList[i].gameObject.SetActive(false);
                    }

                    // Completed entries are counted and skipped; once every panel is filled the
                    // rest are only counted.
                    for (var i = 0; i < locationSave.Improvements.Length; i++)
                    {
                        if (locationSave.Improvements[i])
                        {
                            completedCount++;
                            continue;
                        }

                        if (j == PanelsList.Length)
                        {
                            continue;
                        }

                        PanelsList[j].gameObject.SetActive(true);
                        PanelsList[j].SetData(improvements.Improvements[i]);
                        _activeImprovenets.Add(improvements.Improvements[i]);
                        j++;
                    }

                    // Runs after _activeImprovenets is filled, so the badge counts only the
                    // improvements shown.
                    UpdateCount(prestige);

                    // For example, 3 done out of 8 shows 3/8.
                    ProgressText.text = string.Format("{0}/{1}", completedCount, improvements.Improvements.Length);
                }
            }
        }

        private void UpdateCount(float prestige)
        {
            var count = 0;

            // When no improvements are shown, the count comes from the save instead, skipping
            // completed entries.
            if (_activeImprovenets.Count > 0)
            {
                foreach (var improvement in _activeImprovenets)
                {
                    if (improvement.NeedPrestige <= prestige)
                    {
                        count++;
                    }
                }
            }
            else
            {
                var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
                var improvements = location.Improvements;
                var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
                var locationSave = Array.Find(save.Locations, data => string.Equals(location.Name, data.Name));

                for (var i = 0; i < locationSave.Improvements.Length; i++)
                {
                    if (locationSave.Improvements[i])
                    {
                        continue;
                    }

                    if (improvements.Improvements[i].NeedPrestige <= prestige)
                    {
                        count++;
                    }

                    // Stops at the number of panels, matching the most that could be shown.
                    if (count == PanelsList.Length)
                    {
                        break;
                    }
                }
            }

            CountPanel.SetCount(count);
        }
    }
}
