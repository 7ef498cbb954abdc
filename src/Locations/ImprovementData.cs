/*
 * Serializable description of one improvement: modifier type and value, required prestige, and an
 * optional target building. TargetBuilding resolves the target from its name through BuildingsPool
 * on first read. It caches the result, including null, until ResetCache is called.
 */
using System;
using Enums;
using UnityEngine;
using Utils;

namespace Locations {
    [Serializable]
    public class ImprovementData {
        [Tooltip("Тип модификатора")]
        public ModificatorTypes ModType;
        [Tooltip("Значение мультипликатора")]
        public int Value = 2;
        [Tooltip("Сколько нужно престижа для разблокировки")]
        public int NeedPrestige;
        [Tooltip("Здание, на которое влияет улучшение. Если null - влияет на весь город")]
        [UserBuildingDropdown]
        public string TargetBuildingName;

        [NonSerialized]private UserBuilding _targetBuilding;
        [NonSerialized] private bool _cached = false;
        /// <summary>
        /// Not serialized. ImprovementsList fills it with the entry's array position after
        /// deserialization.
        /// </summary>
        [NonSerialized] public int Index;

        public UserBuilding TargetBuilding {
            get {
                if (!_cached) {
                    if (string.IsNullOrEmpty(TargetBuildingName)) {
                        _targetBuilding = null;
                    }
                    else {
                        // The name must contain a '/'. The part before the first '/' and the part
                        // after it are passed to GetBuildingByName, and any further parts are
                        // ignored. A result that is not a UserBuilding becomes null.
                        var strs = TargetBuildingName.Split('/');
                        _targetBuilding = PersistentSingleton<BuildingsPool>.Instance.GetBuildingByName(strs[0], strs[1]) as UserBuilding;
                    }

                    _cached = true;
                }

                return _targetBuilding;
            }
        }

        /// <summary>
        /// Makes the next TargetBuilding read look the building up again.
        /// </summary>
        public void ResetCache() {
            _cached = false;
        }
    }
}
