/*
 * Finds the target building once, by name, in Init. It is unlocked when that building's location
 * is unlocked and can be finished once the building's level is above 0.
 */
using Locations;
using Utils;
using Enums;

namespace Quests
{
    public class NeedBuildingQuest : AbstractQuest
    {
        private UserBuilding _building;

        public override void Init(QuestData questData, bool completed)
        {
            base.Init(questData, completed);
            // If the lookup fails or finds a building that is not a UserBuilding, _building is
            // null, and the quest is then never unlocked or finishable.
            _building = PersistentSingleton<BuildingsPool>.Instance.GetBuildingByName(string.Empty, questData.TargetBuilding.Name) as UserBuilding;
        }

        public override bool Unlocked
        {
            get
            {
                return _building != null && _building.Location.Unlocked;
            }
        }

        public override bool CanFinish
        {
            get
            {
                return _building != null && _building.UpgradeComponent.Level > 0;
            }
        }
    }
}
