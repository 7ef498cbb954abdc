using System;
using Enums;

namespace Locations
{
    /// <summary>
    /// A global x2 on the AllCoins-type modifier for all coins, with no owner or target. In
    /// GetPassiveCoins, 2 times a base of 1 exceeds 1, so income doubles.
    /// </summary>
    public class X2BoosterModifier : Modificator
    {
        public override ModificatorTypes Type
        {
            get { return ModificatorTypes.AllCoins; }
        }

        public override UserBuilding Building
        {
            get { return null; }
        }

        public override LocationInfo TargetLocation
        {
            get { return null; }
        }

        public override UserBuilding TargetBuilding
        {
            get { return null; }
        }

        /// <summary>
        /// The multiplier is constant at 2 regardless of level or time.
        /// </summary>
        protected override double GetValue(int level)
        {
            return 2;
        }

        public override double GetValue(DateTime time)
        {
            return 2;
        }

        public override double GetValueOnTargetLevel(int level)
        {
            return 2;
        }
    }
}
