/*
 * Keeps the longest daily-gift streak seen, stored in obscured prefs so it survives restarts. Init
 * loads the saved best and subscribes to gift activations. Each activation compares the service's
 * current streak with the best and saves it when it is higher. OnDestroy removes the listener.
 */
using Events;
using Store;
using Utils;
using ObscuredPrefs = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs;

namespace Achievements
{
    public class MaxGiftStreakAchiev : AbstractAchievement
    {
        private int _streak;

        public override double CurrentValue => _streak;

        public override void Init(AchievementData achievementData)
        {
            base.Init(achievementData);

            // Defaults to 0 when nothing has been saved yet.
            _streak = ObscuredPrefs.GetInt(PrefNames.MaxGiftsStreak, 0);
            _eventManager.AddListener<GiftActivatedEvent>(OnGiftActivated);
        }

        private void OnDestroy()
        {
            _eventManager.RemoveListener<GiftActivatedEvent>(OnGiftActivated);
        }

        private void OnGiftActivated(GiftActivatedEvent e)
        {
            // Only a strictly higher streak is kept, so a streak that has reset never lowers the
            // record. For example, a best of 5 and a current streak of 2 keeps 5.
            if (PersistentSingleton<DailyGiftsService>.Instance.GiftsStreak > _streak)
            {
                _streak = PersistentSingleton<DailyGiftsService>.Instance.GiftsStreak;
                ObscuredPrefs.SetInt(PrefNames.MaxGiftsStreak, _streak);
            }
        }
    }
}
