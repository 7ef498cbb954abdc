/*
 * A quest that is always unlocked. It can be finished when any passive-income building in the
 * current location has a cycle time at or below the target.
 */
using Locations;
using Utils;
using Enums;

namespace Quests
{
    public class IncomeTimeQuest : AbstractQuest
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
                string currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
                var userBuildings = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(currentLocation);

                foreach (var userBuilding in userBuildings)
                {
                    if (userBuilding.BonusType == BonusType.PassiveIncome)
                    {
                        // The floor is 1 s, so a target below 1 can never be met. For example, a
                        // target of 30 is met by a 25 s cycle.
                        var time = userBuilding.PassiveComponent.GetPassiveTime(System.DateTime.UtcNow);
                        if (time <= Data.TargetValue)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
    }
}
