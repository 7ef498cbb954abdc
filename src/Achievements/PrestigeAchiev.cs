/*
 * Reports the score system's AllCrowns value directly as progress.
 */
using Utils;

namespace Achievements
{
    public class PrestigeAchiev : AbstractAchievement
    {
        public override double CurrentValue => PersistentSingleton<ScoreSystem>.Instance.AllCrowns;
    }
}
