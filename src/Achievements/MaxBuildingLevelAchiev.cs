/*
 * Reports the highest upgrade level of any non-miracle user building. It scans the buildings pool
 * on each read of CurrentValue and reports 0 when there are no such buildings.
 */
using System.Collections.Generic;
using Locations;
using Utils;

namespace Achievements
{
    public class MaxBuildingLevelAchiev : AbstractAchievement
    {
        public override double CurrentValue
        {
            get
            {
                List<UserBuilding> userBuildings = PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins();
                var maxLevel = 0;

                foreach (UserBuilding building in userBuildings)
                {
                    if (building.IsMiracle)
                        continue;

                    // Because the comparison is strict, only a higher level replaces the maximum.
                    // For example, levels 3, 7 and 5 give 7.
                    if (building.UpgradeComponent.Level > maxLevel)
                        maxLevel = building.UpgradeComponent.Level;
                }

                return maxLevel;
            }
        }
    }
}
