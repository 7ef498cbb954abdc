/*
 * Always-unlocked quest that can finish once the obscured preference flag for a shared city screen
 * reads true.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using UnityEngine;

namespace Quests
{
    public class ShareCityQuest : AbstractQuest
    {
        public override bool Unlocked { get { return true; } }

        public override bool CanFinish { get { return ObscuredPrefs.GetBool(PrefNames.CityScreenShared); } }
    }
}
