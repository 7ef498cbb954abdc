/*
 * Keeps every registered Modificator in a list per modifier type and combines them into
 * multipliers for a scope. A modifier with neither target counts everywhere, one with a target
 * location counts for that location and its buildings, and one with a target building counts only
 * for that building. Each query multiplies the matching values, starting from 1.0, rounds to two
 * decimals and passes the result through NumberFormat.ClampToMax. An unknown type gives 1.0, or
 * false for auto-collect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Locations
{
    public class ModificatorSystem : PersistentSingleton<ModificatorSystem>
    {
        /// <summary>
        /// Lists are created on the first AddMod for a type and kept even when emptied.
        /// </summary>
        private Dictionary<Enums.ModificatorTypes, List<Modificator>> _mods;

        public override void Awake()
        {
            base.Awake();
            _mods = new Dictionary<Enums.ModificatorTypes, List<Modificator>>();
        }

        public void AddMod(Modificator mod)
        {
            // The key is read from mod.Type at registration, so removal finds the mod only while
            // Type still returns the same value.
            if (!_mods.ContainsKey(mod.Type))
            {
                _mods.Add(mod.Type, new List<Modificator>());
            }

            _mods[mod.Type].Add(mod);
        }

        public void RemoveMod(Modificator mod)
        {
            if (_mods.ContainsKey(mod.Type))
            {
                _mods[mod.Type].Remove(mod);
            }
        }

        /// <summary>
        /// Only modifiers with no target count here; for example, global values 1.5 and 1.2 give
        /// 1.8.
        /// </summary>
        public double GetGlobalModsValue(Enums.ModificatorTypes bonusType, DateTime time)
        {
            var value = 1.0;

            if (!_mods.ContainsKey(bonusType))
            {
                return value;
            }

            foreach (var mod in _mods[bonusType])
            {
                if (mod.TargetBuilding == null && mod.TargetLocation == null)
                {
                    value *= mod.GetValue(time);
                }
            }

            return NumberFormat.ClampToMax(Math.Round(value, 2));
        }

        public double GetModsValueOnLocation(Enums.ModificatorTypes bonusType, LocationInfo location, DateTime time)
        {
            return GetModsValueOnLocation(bonusType, location.Name, time);
        }

        public double GetModsValueOnLocation(Enums.ModificatorTypes bonusType, string locationName, DateTime time)
        {
            var value = 1.0;

            if (!_mods.ContainsKey(bonusType))
            {
                return value;
            }

            foreach (var mod in _mods[bonusType])
            {
                // && binds tighter than ||, so this reads as untargeted, or targeted at a location
                // whose Name equals locationName; building-targeted modifiers are left out.
                if (mod.TargetLocation == null && mod.TargetBuilding == null || mod.TargetLocation != null && string.Equals(mod.TargetLocation.Name, locationName))
                {
                    value *= mod.GetValue(time);
                }
            }

            return NumberFormat.ClampToMax(Math.Round(value, 2));
        }

        public double GetModsValueOnBuilding(Enums.ModificatorTypes bonusType, UserBuilding building, DateTime time)
        {
            var value = 1.0;

            if (!_mods.ContainsKey(bonusType))
            {
                return value;
            }

            foreach (var mod in _mods[bonusType])
            {
                // Matches untargeted modifiers, those aimed at the building's location, and those
                // aimed at a building of the same name; names are compared exactly.
                if (mod.TargetLocation == null && mod.TargetBuilding == null || mod.TargetLocation != null && string.Equals(mod.TargetLocation.Name, building.Location.Name)
                    || mod.TargetBuilding != null && string.Equals(mod.TargetBuilding.Name, building.Name))
                {
                    value *= mod.GetValue(time);
                }
            }

            return NumberFormat.ClampToMax(Math.Round(value, 2));
        }

        /// <summary>
        /// Same matching as the overload above, evaluated at the current UTC time.
        /// </summary>
        public double GetModsValueOnBuilding(Enums.ModificatorTypes bonusType, UserBuilding building)
        {
            var value = 1.0;
            if (!_mods.ContainsKey(bonusType))
            {
                return value;
            }

            foreach (var mod in _mods[bonusType])
            {
                if (mod.TargetLocation == null && mod.TargetBuilding == null || mod.TargetLocation != null && string.Equals(mod.TargetLocation.Name, building.Location.Name)
                    || mod.TargetBuilding != null && string.Equals(mod.TargetBuilding.Name, building.Name))
                {
                    value *= mod.GetValue(DateTime.UtcNow);
                }
            }

            return NumberFormat.ClampToMax(Math.Round(value, 2));
        }

        /// <summary>
        /// Returns true as soon as one matching auto-collect modifier belongs to a building
        /// upgraded past level 0; modifier values are not consulted.
        /// </summary>
        public bool GetAutoCollectModifier(UserBuilding building)
        {
            if (!_mods.ContainsKey(Enums.ModificatorTypes.AutoCollect))
            {
                return false;
            }

            foreach (Modificator m in _mods[Enums.ModificatorTypes.AutoCollect])
            {
                if (m.TargetLocation == null && m.TargetBuilding == null || m.TargetLocation != null && string.Equals(m.TargetLocation.Name, building.Location.Name)
                    || m.TargetBuilding != null && string.Equals(m.TargetBuilding.Name, building.Name))
                {
                    if (m.Building != null && m.Building.UpgradeComponent.Level > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the registry's own list for a known type, so changes to it change the registry;
        /// an unknown type gets a fresh empty list that is not stored.
        /// </summary>
        public List<Modificator> GetAllModsByType(Enums.ModificatorTypes modType)
        {
            if (!_mods.ContainsKey(modType))
            {
                return new List<Modificator>();
            }

            return _mods[modType];
        }
    }
}
