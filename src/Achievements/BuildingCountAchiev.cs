/*
 * Reports as progress the number of non-miracle user buildings whose level is above 0. It recounts
 * from the buildings pool on every read of CurrentValue.
 */
using System.Collections.Generic;
using Locations;
using Utils;

namespace Achievements
{
    public class BuildingCountAchiev : AbstractAchievement
    {
        public override double CurrentValue
        {
            get
            {
                List<UserBuilding> userBuildings = PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins();
                var count = 0;

                foreach (UserBuilding building in userBuildings)
                {
                    // Miracles are left to MiraclesCountAchiev, which counts only those.
                    if (building.IsMiracle)
                        continue;

                    // Buildings at level 0 are not counted. For example, levels 0, 2 and 1 give a
                    // count of 2.
                    if (building.UpgradeComponent.Level > 0)
                        count++;
                }

                return count;
            }
        }
    }
}
