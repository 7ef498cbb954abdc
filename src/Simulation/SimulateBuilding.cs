/*
 * Models one building in the simulation: its name, fixed per-level parameters and current level,
 * plus the upgrade time, coin cost, passive income and collection time derived from them. Each
 * derived value reads the base figure for a level from Parameters and combines it with the product
 * of active modifiers that SimulateModificatorSystem returns for this building. Results therefore
 * change whenever the shared static modifier registry changes or any source building's level
 * changes. Private level-taking overloads back the public current-level and next-level versions,
 * and Cps combines GetPassiveCoins with GetPassiveTime.
 */
using System;
using System.Collections.Generic;
namespace Simulation
{
    public class SimulateBuilding
    {
        public readonly string Name;
        public readonly Locations.BuidingParameters Parameters;
        /// <summary>
        /// Modificator exposes only the first entry; the income, cost and time calculations in this
        /// class read modifiers from SimulateModificatorSystem, not from this list.
        /// </summary>
        public List<SimulateModificator> Mods;

        public SimulateBuilding(string name, Locations.BuidingParameters parameters)
        {
            Name = name;
            Parameters = parameters;
            Level = 0;
            Mods = new List<SimulateModificator>();
        }

        public override string ToString()
        {
            return Name;
        }

        public Enums.BonusType BonusType
        {
            get { return Parameters.BonusType; }
        }

        public SimulateModificator Modificator
        {
            get
            {
                if (Mods.Count == 0)
                {
                    return null;
                }
                return Mods[0];
            }
        }

        public int MaxLevel
        {
            get { return Parameters.MaxLevel; }
        }

        public int Level { get; private set; }

        /// <summary>
        /// Level stops at MaxLevel, and a call at the cap does nothing, so callers can only tell by
        /// comparing Level before and after.
        /// </summary>
        public void Upgrade()
        {
            if (Level == MaxLevel)
            {
                return;
            }
            Level++;
        }

        /// <summary>
        /// Divides the level's base time by the UpgradeTime modifier product, so a factor of 2
        /// turns 100 into 50. The double is capped at int.MaxValue before the cast, because casting
        /// a larger double to int would not give a meaningful number.
        /// </summary>
        int GetUpgradeTime(int level)
        {
            double baseValue = Parameters.BuildingTime.GetDoubleValue(level);
            double modValue = SimulateModificatorSystem.GetModsValueOnBuilding(Enums.ModificatorTypes.UpgradeTime, this);
            double val = Utils.NumberFormat.ClampToMax(baseValue / modValue);
            if (val >= int.MaxValue)
            {
                return int.MaxValue;
            }
            else
            {
                return (int)val;
            }
        }

        public int GetUpgradeTime()
        {
            return GetUpgradeTime(Level);
        }

        public int GetUpgradeTimeOnNextLevel()
        {
            return GetUpgradeTime(Level + 1);
        }

        /// <summary>
        /// Divides the price by the BuildingCost product and floors the result: a base of 150 or
        /// 151 with a factor of 2 both give 75.
        /// </summary>
        double GetCoinsCost(int level)
        {
            double baseValue = Parameters.PriceCoins.GetDoubleValue(level);
            double modValue = SimulateModificatorSystem.GetModsValueOnBuilding(Enums.ModificatorTypes.BuildingCost, this);
            return Utils.NumberFormat.ClampToMax(Math.Floor(baseValue / modValue));
        }

        public double GetCoinsCost()
        {
            return GetCoinsCost(Level);
        }

        public double GetCoinsCostOnNextLevel()
        {
            return GetCoinsCost(Level + 1);
        }

        public bool AutoCollect
        {
            get
            {
                return Parameters.AutoCollect;
            }
        }

        public bool AutoCollectWithMods
        {
            get
            {
                return AutoCollect || SimulateModificatorSystem.GetAutoCollectModifier(this);
            }
        }

        /// <summary>
        /// Gives coins per unit of collection time. A level-0 building earns nothing, and the
        /// default floor of 1 in GetPassiveTime keeps the divisor at least 1.
        /// </summary>
        public double Cps
        {
            get
            {
                if (Level == 0)
                {
                    return 0;
                }
                double passive = GetPassiveCoins();
                double time = GetPassiveTime();
                return Utils.NumberFormat.ClampToMax(passive / time);
            }
        }

        double GetPassiveCoins(int level)
        {
            double baseValue = Parameters.PassiveCoins.GetDoubleValue(level);
            double modValue = SimulateModificatorSystem.GetModsValueOnBuilding(Enums.ModificatorTypes.PassiveCoins, this);
            double modValueAll = SimulateModificatorSystem.GetModsValueOnBuilding(Enums.ModificatorTypes.AllCoins, this);
            // Passing double.MinValue removes the floor of 1, so a collection time below 1 stays
            // visible here. For example, a time of 0.5 with a base of 10 scales the payout to 20
            // per whole time unit.
            double collectTime = GetPassiveTime(level, double.MinValue);
            if (collectTime < 1)
            {
                baseValue = (1d / collectTime) * baseValue;
            }
            // The PassiveCoins and AllCoins factors apply only when their product exceeds 1. A
            // combined factor of 1 or less leaves the base unchanged, so these modifiers can raise
            // income but never lower it.
            if (modValue * modValueAll > 1d)
            {
                baseValue = modValue * (modValueAll * baseValue);
            }
            return Utils.NumberFormat.ClampToMax(Math.Floor(baseValue));
        }

        public double GetPassiveCoins()
        {
            return GetPassiveCoins(Level);
        }

        public double GetPassiveCoinsOnNextLevel()
        {
            return GetPassiveCoins(Level + 1);
        }

        /// <summary>
        /// A higher IncomeTime factor shortens the cycle: a base of 10 with a factor of 2 gives 5.
        /// minValue sets a lower bound, which is 1 by default.
        /// </summary>
        double GetPassiveTime(int level, double minValue = 1d)
        {
            double baseValue = Parameters.PassiveTime.GetDoubleValue(level);
            double modValue = SimulateModificatorSystem.GetModsValueOnBuilding(Enums.ModificatorTypes.IncomeTime, this);
            baseValue = baseValue / modValue;
            return Utils.NumberFormat.ClampToMax(Math.Max(minValue, baseValue));
        }

        public double GetPassiveTime(float minValue = 1f)
        {
            return GetPassiveTime(Level, minValue);
        }

        public double GetPassiveTimeOnNextLevel(float minValue = 1f)
        {
            return GetPassiveTime(Level + 1, minValue);
        }
    }
}
