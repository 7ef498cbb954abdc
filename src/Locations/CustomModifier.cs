/*
 * A modifier whose value is fixed at setup rather than taken from a building's level or the time.
 * Every value getter returns the same number, and Building always returns null.
 */
using Enums;

namespace Locations
{
    public class CustomModifier : Modificator
    {
        private ModificatorTypes _type;
        private LocationInfo _targetLocation;
        private UserBuilding _targetBuilding;
        private double _value = 1;

        public CustomModifier()
        {
        }
        
        /// <summary>
        /// Stores the settings and registers this modifier with Mods. Until this is called, the
        /// value getters return the default of 1.
        /// </summary>
        public void Init(ModificatorTypes modType, float value, LocationInfo location, UserBuilding building)
        {
            _value = value;
            _type = modType;
            _targetLocation = location;
            _targetBuilding = building;

            Mods.AddMod(this);
        }

        public override ModificatorTypes Type
        {
            get { return _type; }
        }
        public override UserBuilding Building
        {
            get { return null; }
        }
        public override LocationInfo TargetLocation
        {
            get { return _targetLocation; }
        }
        public override UserBuilding TargetBuilding
        {
            get { return _targetBuilding; }
        }
        protected override double GetValue(int level)
        {
            return _value;
        }

        public override double GetValueOnTargetLevel(int level)
        {
            return _value;
        }

        public override double GetValue(System.DateTime time)
        {
            return _value;
        }

        /// <summary>
        /// Empty override, so whatever the base Awake does is skipped and Init is the only setup.
        /// </summary>
        protected override void Awake()
        {
        }
    }
}
