/*
 * Always-unlocked quest that can finish once the obscured preference flag for a shared tower
 * screen is true.
 */
using CodeStage.AntiCheat.ObscuredTypes;

namespace Quests
{
    public class ShareTowerQuest : AbstractQuest
    {
        public override bool Unlocked { get { return true; } }

        public override bool CanFinish { get { return ObscuredPrefs.GetBool(PrefNames.TowerScreenShared); } }
    }
}
