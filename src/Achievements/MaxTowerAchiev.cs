/*
 * Reports the highest best score of any single location in the score system, read afresh on each
 * access. It is 0 when no location has a positive best score.
 */
using Locations;
using Utils;

namespace Achievements
{
    public class MaxTowerAchiev : AbstractAchievement
    {
        public override double CurrentValue
        {
            get
            {
                var maxScore = 0;

                LocationInfo[] locations = PersistentSingleton<ScoreSystem>.Instance.LocationsList.Locations.Array;
                foreach (LocationInfo info in locations)
                {
                    int bestScore = PersistentSingleton<ScoreSystem>.Instance.GetBestScore(info.Name);
                    // For example, best scores of 40, 0 and 55 give 55.
                    if (bestScore > maxScore)
                        maxScore = bestScore;
                }

                return maxScore;
            }
        }
    }
}
