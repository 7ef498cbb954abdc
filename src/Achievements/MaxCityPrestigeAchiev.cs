/*
 * Reports the largest crown count held by any single location in the score system's list, rounded
 * down to a whole number.
 */
using Locations;
using UnityEngine;
using Utils;

namespace Achievements
{
    public class MaxCityPrestigeAchiev : AbstractAchievement
    {
        public override double CurrentValue
        {
            get
            {
                LocationInfo[] locations = PersistentSingleton<ScoreSystem>.Instance.LocationsList.Locations.Array;
                // Starting from 0 means the result is 0 when there are no locations.
                var maxCrowns = 0f;

                foreach (LocationInfo info in locations)
                {
                    float curCrowns = PersistentSingleton<ScoreSystem>.Instance.GetCrowns(info.Name);
                    if (curCrowns > maxCrowns)
                        maxCrowns = curCrowns;
                }

                // Rounded down so progress is a whole number. For example, crowns of 2.4 and 3.9
                // give 3.
                return Mathf.FloorToInt(maxCrowns);
            }
        }
    }
}
