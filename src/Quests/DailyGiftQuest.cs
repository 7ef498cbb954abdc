/*
 * A quest that is always unlocked and can be finished once the daily gift streak is above zero.
 */
using Store;
using Utils;

namespace Quests
{
    public class DailyGiftQuest : AbstractQuest
    {
        public override bool Unlocked
        {
            get { return true; }
        }

        public override bool CanFinish
        {
            get
            {
                return PersistentSingleton<DailyGiftsService>.Instance.GiftsStreak > 0;
            }
        }
    }
}
