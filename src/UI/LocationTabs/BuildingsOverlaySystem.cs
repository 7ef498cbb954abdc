/*
 * Keeps a screen-space overlay over every registered building: a pooled progress bar for each one
 * and, for passive-income buildings, a pooled passive overlay. Buildings come and go through
 * AddBuilding and RemoveBuilding. Each frame Update switches overlays on or off from the
 * building's upgrade and auto-collect state, then moves the visible ones to the building's
 * projected center. When passive income is not auto-collected, it also spawns a short-lived coin
 * popup at that building.
 */
using System;
using System.Collections.Generic;
using Events;
using Gamelogic.Extensions;
using Locations;
using Utils;
using Lean;
using Enums;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vectrosity;

namespace UI.LocationTabs
{
    public class BuildingsOverlaySystem : Singleton<BuildingsOverlaySystem>
    {
        [Header("Overlay prefabs")]
        public GameObject ProgressBarPrefab;
        public GameObject PassiveOverlayPrefab;
        [Header("Coins panel")]
        public GameObject CollectCoinsPrefab;
        public float TimeBeforeHide = 1.5f;

        /// <summary>
        /// Every building in this list has an entry in _progressBars, and each passive-income one
        /// also has one in _passiveOverlays. AddBuilding fills them together, and Update indexes
        /// them without checks.
        /// </summary>
        private List<UserBuilding> _buildings;
        private Dictionary<UserBuilding, PassiveOverlay> _passiveOverlays;
        private Dictionary<UserBuilding, ProgressBar> _progressBars;

        private EventManager _eventManager;
        private bool _applicationQuiting;
        private RectTransform _transform;

        private void Awake()
        {
            _transform = GetComponent<RectTransform>();
            _buildings = new List<UserBuilding>();
            _passiveOverlays = new Dictionary<UserBuilding, PassiveOverlay>();
            _progressBars = new Dictionary<UserBuilding, ProgressBar>();
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<PassiveIncomeEvent>(OnPassiveIncome);
            UpdateAllPositions();
        }

        private void OnDisable()
        {
            // The manager is only assigned in OnEnable, so this guards the case where no listener
            // was ever added.
            if (_eventManager == null)
                return;
            _eventManager.RemoveListener<PassiveIncomeEvent>(OnPassiveIncome);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
                UpdateAllPositions();
        }

        private void Update()
        {
            foreach (var building in _buildings)
            {
                // The progress bar shows only while an upgrade runs. The passive overlay shows
                // only when no upgrade runs and income is not auto-collected.
                _progressBars[building].gameObject.SetActive(building.UpgradeComponent.UpgradeInProgress);
                if (building.BonusType == BonusType.PassiveIncome)
                {
                    var passiveEnabled = !building.UpgradeComponent.UpgradeInProgress && !building.PassiveComponent.CalcAutoCollect;
                    _passiveOverlays[building].gameObject.SetActive(passiveEnabled);
                }
            }

            UpdateAllPositions();
        }

        private void OnApplicationQuit()
        {
            _applicationQuiting = true;
        }

        public void AddBuilding(UserBuilding building)
        {
            // Does nothing outside play mode. Adding the same building twice makes Dictionary.Add
            // throw.
            if (!Application.isPlaying)
            {
                return;
            }
            _buildings.Add(building);

            var newObject = LeanPool.Spawn(ProgressBarPrefab, Vector3.zero, Quaternion.identity);
            newObject.GetComponent<RectTransform>().SetParent(transform);
            var progressBar = newObject.GetComponent<ProgressBar>();
            progressBar.SetBuilding(building);
            progressBar.ShowLabel = false;
            _progressBars.Add(building, progressBar);
            UpdatePosition(building, progressBar);

            if (building.BonusType == BonusType.PassiveIncome)
            {
                newObject = LeanPool.Spawn(PassiveOverlayPrefab, Vector3.zero, Quaternion.identity);
                newObject.GetComponent<RectTransform>().SetParent(transform);
                var overlay = newObject.GetComponent<PassiveOverlay>();
                overlay.SetBuilding(building);
                _passiveOverlays.Add(building, overlay);
                UpdatePosition(building, overlay);
            }
        }

        public void RemoveBuilding(UserBuilding building)
        {
            // Skipped outside play mode and once OnApplicationQuit has fired. Each overlay is
            // despawned back to the pool only if one is registered, so an unregistered building
            // changes nothing.
            if (!Application.isPlaying || _applicationQuiting)
            {
                return;
            }
            if (_progressBars.ContainsKey(building))
            {
                LeanPool.Despawn(_progressBars[building]);
                _progressBars.Remove(building);
            }

            if (_passiveOverlays.ContainsKey(building))
            {
                LeanPool.Despawn(_passiveOverlays[building]);
                _passiveOverlays.Remove(building);
            }

            _buildings.Remove(building);
        }

        /// <summary>
        /// Hidden overlays are skipped; they are placed on a later pass once active.
        /// </summary>
        public void UpdateAllPositions()
        {
            foreach (KeyValuePair<UserBuilding, ProgressBar> overlay in _progressBars)
            {
                if (overlay.Value.gameObject.activeSelf)
                {
                    UpdatePosition(overlay.Key, overlay.Value);
                }
            }

            foreach (KeyValuePair<UserBuilding, PassiveOverlay> overlay in _passiveOverlays)
            {
                if (overlay.Value.gameObject.activeSelf)
                {
                    UpdatePosition(overlay.Key, overlay.Value);
                }
            }
        }

        /// <summary>
        /// The center is used as an anchored position in this RectTransform's space. If it falls
        /// outside the rect, the overlay is parked one overlay-size beyond the bottom-left corner:
        /// rect min (-500,-300) and size (80,20) put it at (-580,-320).
        /// </summary>
        public void UpdatePosition(UserBuilding building, BuildingOverlay overlay)
        {
            var position = GetBuildingCenter(building);
            if (_transform.rect.Contains(position))
            {
                overlay.Transform.anchoredPosition = position;
            }
            else
            {
                Vector2 newPosition = new Vector2(_transform.rect.xMin - overlay.Transform.sizeDelta.x, _transform.rect.yMin - overlay.Transform.sizeDelta.y);
                overlay.Transform.anchoredPosition = newPosition;
            }
        }

        /// <summary>
        /// Takes the screen midpoint between two corners of the isometric footprint: position plus
        /// sizeY on the second axis, and position plus sizeX on the first. For position (2,3,0),
        /// sizeX 4 and sizeY 2 those are (2,5,0) and (6,3,0), each converted with IsoToScreen
        /// before averaging.
        /// </summary>
        private Vector3 GetBuildingCenter(UserBuilding building)
        {
            Vector3 min = building.IsoObject.position;
            Vector3 max = min + new Vector3(0, building.IsoObject.sizeY);
            Vector3 max2 = min + new Vector3(building.IsoObject.sizeX, 0);
            Vector2 maxScreenPoint = Field.Instance.World.IsoToScreen(max);
            Vector2 maxScreenPoint2 = Field.Instance.World.IsoToScreen(max2);
            return Vector3.Lerp(maxScreenPoint, maxScreenPoint2, 0.5f);
        }

        private void OnPassiveIncome(PassiveIncomeEvent e)
        {
            if (!e.AutoCollect)
            {
                ShowCurrencyPanel(GetBuildingCenter(e.Building), Currency.Coins, NumberFormat.ToFormattedString(e.Count, '.', 0));
            }
        }

        /// <summary>
        /// Spawns a pooled popup under this object and sets its text while it is hidden and
        /// transparent, then shows it. Both fades start together, the second delayed by
        /// TimeBeforeHide. With the default 1.5 s the popup fades in over 0.3 s, fades out from 1.5
        /// s to 1.8 s, and is then despawned.
        /// </summary>
        public void ShowCurrencyPanel(Vector3 position, Currency currency, string value)
        {
            var newAnimation = LeanPool.Spawn(CollectCoinsPrefab, Vector3.zero, Quaternion.identity);
            newAnimation.transform.SetParent(transform);

            var currencyGroup = newAnimation.GetComponent<CurrencyGroup>();
            CanvasGroup group = currencyGroup.GetComponent<CanvasGroup>();
            group.alpha = 0;
            group.gameObject.SetActive(false);

            currencyGroup.SetValue(value, currency, true);
            currencyGroup.transform.position = position;

            group.alpha = 0;
            group.gameObject.SetActive(true);

            group.DOFade(1, 0.3f);
            group.DOFade(0, 0.3f).SetDelay(TimeBeforeHide).OnComplete(() => { LeanPool.Despawn(currencyGroup); });
        }
    }
}
