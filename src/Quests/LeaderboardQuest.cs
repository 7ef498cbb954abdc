/*
 * Unlocked once total crowns reach the rating threshold. It can be finished when the last saved
 * leaderboard place is within the target.
 */
using Locations;
using Saves;
using Utils;

namespace Quests
{
    public class LeaderboardQuest : AbstractQuest
    {
        public override bool Unlocked
        {
            get
            {
                return PersistentSingleton<ScoreSystem>.Instance.AllCrowns >= PersistentSingleton<ScoreSystem>.Instance.OtherSettings.PrestigeForRating;
            }
        }

        public override bool CanFinish
        {
            get
            {
                int lastResult = PersistentSingleton<SaveSystem>.Instance.GetLastSave().LeaderboardTopResult;
                // 0 or below means there is no result. For example, a target of 100 with a place
                // of 57 can be finished.
                return lastResult > 0 && lastResult <= Data.TargetValue;
            }
        }
    }
}
