/*
 * A quest that is always unlocked. It can be finished when the target location is set and
 * unlocked.
 */
using Utils;
using Locations;
using Events;

namespace Quests
{
    public class NeedLocationQuest : AbstractQuest
    {
        public override bool Unlocked
        {
            get
            {
                return true;
            }
        }

        public override bool CanFinish
        {
            get
            {
                return Data.TargetLocation != null && Data.TargetLocation.Unlocked;
            }
        }
    }
}
