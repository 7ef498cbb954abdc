/*
 * Persistent singleton that turns improvements into CustomModifier components on one child
 * "Improvements" GameObject. ChangeLocation rebuilds that container only when the location name
 * changes. It then reapplies each improvement the last save marks as activated, matched to the
 * location's list by index. An ImprovementActivateEvent adds a single improvement later, and
 * GetPreparedImprovementsCount reports how many of the next improvements the current crowns allow.
 */
using System;
using Events;
using Saves;
using UnityEngine;
using Utils;

namespace Locations {
    public class ImprovementsSystem : PersistentSingleton<ImprovementsSystem> {

        public bool SimulateMode = false;
        
        private EventManager _eventManager;
        private LocationInfo _currentLocation;
        private GameObject _improvementsGo;

        public override void Awake() {
            base.Awake();
        }

        private void OnEnable() {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<ImprovementActivateEvent>(OnImprovementActivate);
        }

        /// <summary>
        /// The guard covers a disable before OnEnable ever stored the event manager.
        /// </summary>
        private void OnDisable() {
            if (_eventManager == null) {
                return;
            }
            _eventManager.RemoveListener<ImprovementActivateEvent>(OnImprovementActivate);
        }

        public void ChangeLocation(LocationInfo location) {
            if (_currentLocation == null || !string.Equals(_currentLocation.Name, location.Name)) {
                _currentLocation = location;
                LoadImprovements();
            }
        }

        private void OnImprovementActivate(ImprovementActivateEvent e) {
            ActivateImprovement(e.Improvement);
        }

        /// <summary>
        /// The old container is destroyed so the previous location's modifiers stop applying. The
        /// save's flag array runs in parallel with the location's improvement list, so flag i
        /// activates improvement i.
        /// </summary>
        private void LoadImprovements() {
            if (_improvementsGo != null) {
                Destroy(_improvementsGo);
            }
            _improvementsGo = new GameObject("Improvements");
            _improvementsGo.transform.SetParent(transform);
            
            if (_currentLocation.Improvements == null) {
                Debug.LogErrorFormat("Location {0} not have improvements", _currentLocation.Name);
                return;
            }
            
            var save = SaveSystem.Instance.GetLastSave();
            var locData = Array.Find(save.Locations, data => string.Equals(_currentLocation.Name, data.Name));
            for (int i = 0; i < locData.Improvements.Length; i++) {
                var activated = locData.Improvements[i];
                if (activated) {
                    ActivateImprovement(_currentLocation.Improvements.Improvements[i]);
                }
            }
        }

        /// <summary>
        /// Recreates the container if none exists yet or it was destroyed. AllCoins always targets
        /// the whole current location. TowerCoins uses the target building's location, and loc
        /// stays null without a target. IncomeTime with a target copies building and location from
        /// the first IncomeTime Modificator on that building; without a target it uses the current
        /// location. Any other type applies to the current location when it has no target,
        /// otherwise to the building alone.
        /// </summary>
        private void ActivateImprovement(ImprovementData data) {
            if (_improvementsGo == null) {
                _improvementsGo = new GameObject("Improvements");
                _improvementsGo.transform.SetParent(transform);
            }

            var mod = _improvementsGo.AddComponent<CustomModifier>();
            var modType = data.ModType;
            var targetBuilding = data.TargetBuilding;
            LocationInfo loc = null;
            if (modType == Enums.ModificatorTypes.AllCoins) {
                targetBuilding = null;
                loc = _currentLocation;
            }
            else if (modType == Enums.ModificatorTypes.TowerCoins) {
                if (targetBuilding != null) {
                    loc = targetBuilding.Location;    
                }
            }
            else if (modType == Enums.ModificatorTypes.IncomeTime) {
                if (targetBuilding != null) {
                    var components = targetBuilding.gameObject.GetComponents<Modificator>();
                    foreach (var component in components) {
                        if (component.Type == Enums.ModificatorTypes.IncomeTime) {
                            targetBuilding = component.TargetBuilding;
                            loc = component.TargetLocation;
                            break;
                        }
                    }
                }
                else {
                    loc = _currentLocation;
                }
            }
            else {
                if (targetBuilding == null) {
                    loc = _currentLocation;
                }
                else {
                    loc = null;
                }
            }

            mod.Init(modType, data.Value, loc, targetBuilding);
        }

        /// <summary>
        /// Walks the improvements in order and skips those already activated. It counts each one
        /// whose NeedPrestige is at most the location's crowns, stops at the first it cannot
        /// afford, and caps the count at 5. Example: crowns 4, flags [true,false,false,false] and
        /// NeedPrestige [1,2,4,6] count indexes 1 and 2, then stop at 6 &gt; 4, returning 2.
        /// </summary>
        public int GetPreparedImprovementsCount() {
            var count = 0;
            var crowns = PersistentSingleton<ScoreSystem>.Instance.GetCrowns(_currentLocation.Name);
            var improvements = _currentLocation.Improvements;
            var save = SaveSystem.Instance.GetLastSave();
            var locData = Array.Find(save.Locations, data => string.Equals(_currentLocation.Name, data.Name));
            for (var i = 0; i < locData.Improvements.Length; i++) {
                if (locData.Improvements[i]) {
                    continue;
                }
                if (improvements.Improvements[i].NeedPrestige <= crowns) {
                    count++;
                }
                else {
                    break;
                }

                if (count == 5) {
                    break;
                }
            }

            return count;
        }

        /// <summary>
        /// _improvementsGo keeps its reference here. ActivateImprovement creates a new container
        /// once Unity reports the old one destroyed.
        /// </summary>
        public void DeleteAll() {
            if (_improvementsGo != null) {
                Destroy(_improvementsGo);
            }
        }
    }
}
