/*
 * Keeps the longest streak of perfect block hits. It is loaded from obscured prefs in Init and
 * raised from BlockHitEvent. The listener added in Init is removed in OnDestroy.
 */
using Enums;
using Events;
using Utils;
using ObscuredPrefs = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs;

namespace Achievements
{
    public class MaxPerfectStreakAchiev : AbstractAchievement
    {
        private int _streak;

        public override double CurrentValue => _streak;

        public override void Init(AchievementData achievementData)
        {
            base.Init(achievementData);

            // Defaults to 0 when no record has been saved.
            _streak = ObscuredPrefs.GetInt(PrefNames.PerfectStreakAchiev, 0);
            _eventManager.AddListener<BlockHitEvent>(OnBlockHit);
        }

        private void OnDestroy()
        {
            _eventManager.RemoveListener<BlockHitEvent>(OnBlockHit);
        }

        private void OnBlockHit(BlockHitEvent e)
        {
            // Only perfect hits can raise the record, and only past the stored value. For example,
            // a perfect hit with streak 4 against a best of 6 changes nothing.
            if (e.HitType == HitTypes.Perfect && e.StreakCount > _streak)
            {
                _streak = e.StreakCount;
                // Saved on every new record so that it survives restarts.
                ObscuredPrefs.SetInt(PrefNames.PerfectStreakAchiev, _streak);
            }
        }
    }
}
