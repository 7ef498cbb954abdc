/*
 * Gets the wonder list in Init. The quest is always unlocked and can be finished once any wonder
 * has a level above 0.
 */
using System.Collections.Generic;
using Locations;
using Utils;

namespace Quests
{
    public class NeedWonderQuest : AbstractQuest
    {
        private List<WonderBuilding> _wonders;

        public override void Init(QuestData questData, bool completed)
        {
            base.Init(questData, completed);
            _wonders = PersistentSingleton<BuildingsPool>.Instance.GetAllWonders();
        }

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
                // Uses the list stored by Init, so Init must run before this is read.
                foreach (var wonder in _wonders)
                {
                    if (wonder.UpgradeComponent.Level > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
