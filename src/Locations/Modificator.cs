/*
 * Supplies a multiplier of one modifier type for the building it is attached to, optionally aimed
 * at one location or one building, all read from that building's parameter entry found by
 * Building.Name. Type, target location, target building and formula are each fetched on first
 * access and cached. The multiplier comes from the formula at the building's level, with level 0
 * giving the neutral value 1. The component registers with Mods when it awakes and unregisters
 * when destroyed.
 */
using System;
using UnityEngine;
using Utils;

namespace Locations
{
    public class Modificator : BuildingComponent
    {
        private Enums.ModificatorTypes _type;

        private bool _locationCached;
        private LocationInfo _targetLocation;

        private bool _buildingCached;
        private UserBuilding _targetBuilding;

        private Formula _value;

        public virtual Enums.ModificatorTypes Type
        {
            get
            {
                // The enum's default value doubles as "not yet loaded", so a modifier whose type
                // is that default value is looked up again on every read.
                if (_type == default(Enums.ModificatorTypes))
                {
                    _type = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters.GetByName(Building.Name).ModificatorType;
                }

                return _type;
            }
        }

        public virtual LocationInfo TargetLocation
        {
            get
            {
                // The separate flag caches a null result too, so a modifier with no target
                // location queries the parameters only once.
                if (_targetLocation == null && !_locationCached)
                {
                    _targetLocation = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters.GetByName(Building.Name).TargetLocation;
                    _locationCached = true;
                }

                return _targetLocation;
            }
        }

        public virtual UserBuilding TargetBuilding
        {
            get
            {
                if (_targetBuilding == null && !_buildingCached)
                {
                    _targetBuilding = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters.GetByName(Building.Name).TargetBuilding;

                    if (_targetBuilding != null)
                    {
                        // The building from the parameters is swapped for the pooled instance of
                        // the same name; if that instance is not a UserBuilding, the target
                        // becomes null.
                        _targetBuilding = PersistentSingleton<BuildingsPool>.Instance.GetBuildingByName(null, _targetBuilding.Name) as UserBuilding;
                    }

                    _buildingCached = true;
                }

                return _targetBuilding;
            }
        }

        public Formula Value
        {
            get
            {
                if (_value == null)
                {
                    _value = PersistentSingleton<DataShareSystem>.Instance.BuidingParameters.GetByName(Building.Name).Modifier;
                }

                return _value;
            }
        }

        /// <summary>
        /// Level 0 returns 1, a factor that leaves products unchanged; other levels are rounded to
        /// two decimals and floored at 0.01, so 1.2345 becomes 1.23 and -0.5 becomes 0.01.
        /// </summary>
        protected virtual double GetValue(int level)
        {
            if (level == 0)
            {
                return 1;
            }

            var val = Value.GetDoubleValue(level);
            return Math.Max(Math.Round(val, 2), 0.01f);
        }

        public virtual double GetValue(DateTime time)
        {
            return GetValue(Building.GetLevel(time));
        }

        /// <summary>
        /// Takes a level directly, so a caller can get the multiplier at a level the building has
        /// not reached.
        /// </summary>
        public virtual double GetValueOnTargetLevel(int level)
        {
            return GetValue(level);
        }

        protected virtual void Awake()
        {
            Mods.AddMod(this);
        }

        protected virtual void OnDestroy()
        {
            // The null check lets destruction go ahead when Mods no longer exists.
            if (Mods != null)
            {
                Mods.RemoveMod(this);
            }
        }
    }
}
