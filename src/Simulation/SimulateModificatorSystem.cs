/*
 * Keeps a single process-wide registry of modifiers grouped by type, which buildings query to
 * scale their base figures. AddMod and RemoveMod maintain the lists, and Clear empties everything.
 * The query methods multiply GetValue results, starting from 1, for global modifiers (those with
 * no target) and, in the building query, for modifiers whose target matches the building by name.
 * Because the registry is static, every SimulateBuilding shares it and its state persists until
 * Clear.
 */
using System;
using System.Collections.Generic;

namespace Simulation
{
    public static class SimulateModificatorSystem
    {
        /// <summary>
        /// Keyed by modifier type. A type's list is created on the first AddMod for that type and
        /// stays in place even after RemoveMod empties it.
        /// </summary>
        static Dictionary<Enums.ModificatorTypes, List<SimulateModificator>> _mods =
            new Dictionary<Enums.ModificatorTypes, List<SimulateModificator>>();

        public static void AddMod(SimulateModificator mod)
        {
            if (!_mods.ContainsKey(mod.Type))
            {
                _mods.Add(mod.Type, new List<SimulateModificator>());
            }
            _mods[mod.Type].Add(mod);
        }

        public static void RemoveMod(SimulateModificator mod)
        {
            if (_mods.ContainsKey(mod.Type))
            {
                _mods[mod.Type].Remove(mod);
            }
        }

        public static void Clear()
        {
            _mods.Clear();
        }

        /// <summary>
        /// Only global modifiers (null target) count here; building-targeted ones are skipped. The
        /// product is rounded to two decimals, so factors of 1.5 and 1.1 give 1.65.
        /// </summary>
        public static double GetModsValueOnLocation(Enums.ModificatorTypes bonusType)
        {
            double val = 1d;
            if (!_mods.ContainsKey(bonusType))
            {
                return val;
            }
            foreach (var mod in _mods[bonusType])
            {
                if (mod.TargetBuilding == null)
                {
                    val = val * mod.GetValue();
                }
            }
            return Utils.NumberFormat.ClampToMax(Math.Round(val, 2));
        }

        /// <summary>
        /// Global modifiers and modifiers whose target name equals building.Name both multiply in,
        /// so buildings that share a name also share targeted modifiers. With no modifiers of the
        /// type, the result is 1.
        /// </summary>
        public static double GetModsValueOnBuilding(Enums.ModificatorTypes bonusType, SimulateBuilding building)
        {
            double val = 1d;
            if (!_mods.ContainsKey(bonusType))
            {
                return val;
            }
            foreach (var mod in _mods[bonusType])
            {
                if (mod.TargetBuilding == null)
                {
                    val *= mod.GetValue();
                }
                else if(string.Equals(mod.TargetBuilding.Name, building.Name))
                {
                    val *= mod.GetValue();
                }
            }
            return Utils.NumberFormat.ClampToMax(Math.Round(val, 2));
        }

        /// <summary>
        /// Returns true as soon as any matching AutoCollect modifier, global or name-targeted, has
        /// a source above level 0. Modifier values are ignored, and a modifier without a source
        /// never grants auto-collect.
        /// </summary>
        public static bool GetAutoCollectModifier(SimulateBuilding building)
        {
            if (!_mods.ContainsKey(Enums.ModificatorTypes.AutoCollect))
            {
                return false;
            }
            foreach (var mod in _mods[Enums.ModificatorTypes.AutoCollect])
            {
                if (mod.TargetBuilding == null)
                {
                    if (mod.SourceBuilding != null && mod.SourceBuilding.Level > 0)
                    {
                        return true;
                    }
                }
                else if (string.Equals(mod.TargetBuilding.Name, building.Name))
                {
                    if (mod.SourceBuilding != null && mod.SourceBuilding.Level > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the live dictionary itself, so any change a caller makes to it alters the
        /// registry.
        /// </summary>
        public static Dictionary<Enums.ModificatorTypes, List<SimulateModificator>> GetAllMods()
        {
            return _mods;
        }

        /// <summary>
        /// An unknown type yields a new empty list that is not stored, so adding to it registers
        /// nothing. A known type returns the live list.
        /// </summary>
        public static List<SimulateModificator> GetModsByType(Enums.ModificatorTypes modType)
        {
            if (_mods.ContainsKey(modType))
            {
                return _mods[modType];
            }
            return new List<SimulateModificator>();
        }
    }
}
