/*
 * Counts the miracle buildings in the pool whose level is above 0, recomputed on each read. This
 * mirrors BuildingCountAchiev, which counts only non-miracles.
 */
using System.Collections.Generic;
using Locations;
using Utils;

namespace Achievements
{
    public class MiraclesCountAchiev : AbstractAchievement
    {
        public override double CurrentValue
        {
            get
            {
                List<UserBuilding> userBuildings = PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins();
                var count = 0;

                foreach (UserBuilding building in userBuildings)
                {
                    if (!building.IsMiracle)
                        continue;

                    // Miracles still at level 0 are not counted.
                    if (building.UpgradeComponent.Level > 0)
                        count++;
                }

                return count;
            }
        }
    }
}
