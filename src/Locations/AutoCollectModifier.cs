/*
 * Modifier of type AutoCollect whose value is the constant 1 at every level.
 */
using Enums;

namespace Locations
{
    public class AutoCollectModifier : Modificator
    {
        public override ModificatorTypes Type
        {
            get { return ModificatorTypes.AutoCollect; }
        }

        protected override double GetValue(int level)
        {
            return 1;
        }
    }
}
