/*
 * Plays one-shot UI sounds from the SoundsList asset in response to EventManager events. These
 * cover crown changes, block hits, game over, achievement and quest completion, manual income
 * collection and three popups. Two more sounds are exposed for direct calls from UI code. Handlers
 * are added in OnEnable and removed in OnDisable. Awake loads SoundsList from resources when the
 * field is empty. Block hits read the current location from DataShareSystem, and in the location
 * named ItalyName the Good and Perfect hit sounds trade places.
 */
using Enums;
using Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using EazyTools.SoundManager;
using Utils;

namespace Sound
{
    public class SoundSystem : PersistentSingleton<SoundSystem>
    {
        public SoundsList SoundsList;
        private EventManager _eventManager;
        private const int FrapsNonDuplicated = 4;
        private int _buildingUpgradeSound;
        private const string ItalyName = "Italy";

        public override void Awake()
        {
            base.Awake();

            if (SoundsList == null)
            {
                SoundsList = ResourceLoader.GetData<SoundsList>("SoundsList");
            }
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<CoinsChanged>(OnCoinsChanged);
            _eventManager.AddListener<BlockHitEvent>(OnBlockHit);
            _eventManager.AddListener<GameOverEvent>(OnGameOver);

            _eventManager.AddListener<AchievementCompleteEvent>(OnAchievementComplete);
            _eventManager.AddListener<QuestCompleteEvent>(OnQuestComplete);

            _eventManager.AddListener<PassiveIncomeEvent>(OnPassiveIncome);
            _eventManager.AddListener<PopupShowEvent>(OnPopupShow);
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }

            _eventManager.RemoveListener<CoinsChanged>(OnCoinsChanged);
            _eventManager.RemoveListener<BlockHitEvent>(OnBlockHit);
            _eventManager.RemoveListener<GameOverEvent>(OnGameOver);

            _eventManager.RemoveListener<AchievementCompleteEvent>(OnAchievementComplete);
            _eventManager.RemoveListener<QuestCompleteEvent>(OnQuestComplete);

            _eventManager.RemoveListener<PassiveIncomeEvent>(OnPassiveIncome);
            _eventManager.RemoveListener<PopupShowEvent>(OnPopupShow);
        }

        private void LateUpdate()
        {
            if (_buildingUpgradeSound > 0)
            {
                _buildingUpgradeSound--;
            }
        }

        /// <summary>
        /// The level-up sound plays only in the Location scene, and only when the whole-number part
        /// of crowns rises. Example: going from PrevCrowns 3.9 to NewCrowns 4.1 floors to 3 and 4,
        /// so it plays. Going from 4.1 to 4.8 stays at 4, so it does not.
        /// </summary>
        private void OnCoinsChanged(CoinsChanged e)
        {
            if (string.Equals(SceneManager.GetActiveScene().name, "Location"))
            {
                if (Mathf.FloorToInt(e.NewCrowns) - Mathf.FloorToInt(e.PrevCrowns) > 0)
                {
                    SoundManager.PlayUISound(SoundsList.NewPrestigeLevel);
                }
            }
        }

        private void OnBlockHit(BlockHitEvent e)
        {
            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;

            // Outside the Italy location, Good plays GoodHit and Perfect plays the streak
            // sequence. In Italy the two are swapped. Any other hit type plays nothing.
            switch (e.HitType)
            {
                case HitTypes.Normal:
                    SoundManager.PlayUISound(SoundsList.NormalHit);
                    break;
                case HitTypes.Good:
                    if (string.Equals(location, ItalyName))
                    {
                        PlayPerfectHitSound(e.StreakCount);
                    }
                    else
                    {
                        SoundManager.PlayUISound(SoundsList.GoodHit);
                    }
                    break;
                case HitTypes.Perfect:
                    if (string.Equals(location, ItalyName))
                    {
                        SoundManager.PlayUISound(SoundsList.GoodHit);
                    }
                    else
                    {
                        PlayPerfectHitSound(e.StreakCount);
                    }
                    break;
            }
        }

        /// <summary>
        /// Steps through PerfectHit by streak, starting from the first clip at a streak of 1.
        /// Example: with 3 clips, streaks 1, 2, 3 and 4 pick indices 0, 1, 2 and 0. It needs a
        /// non-empty array and a streakCount of at least 1.
        /// </summary>
        private void PlayPerfectHitSound(int streakCount)
        {
            var perfectSoundIndex = (streakCount - 1) % SoundsList.PerfectHit.Length;
            SoundManager.PlayUISound(SoundsList.PerfectHit[perfectSoundIndex]);
        }
        
        /// <summary>
        /// A best result plays the record clip instead of the game-over clip.
        /// </summary>
        private void OnGameOver(GameOverEvent e)
        {
            SoundManager.PlayUISound(e.IsBestResult ?
                SoundsList.TowerRecord : SoundsList.GameOver);
        }

        /// <summary>
        /// Achievement and quest completion share the same GemsPicked clip.
        /// </summary>
        private void OnAchievementComplete(AchievementCompleteEvent e)
        {
            SoundManager.PlayUISound(SoundsList.GemsPicked);
        }

        private void OnQuestComplete(QuestCompleteEvent e)
        {
            SoundManager.PlayUISound(SoundsList.GemsPicked);
        }

        /// <summary>
        /// Auto-collected passive income is silent, and only manual collection plays CoinsPicked.
        /// </summary>
        private void OnPassiveIncome(PassiveIncomeEvent e)
        {
            if (!e.AutoCollect)
            {
                SoundManager.PlayUISound(SoundsList.CoinsPicked);
            }
        }

        /// <summary>
        /// Only these three popups have sounds, so any other popup shows silently.
        /// </summary>
        private void OnPopupShow(PopupShowEvent e)
        {
            switch (e.Screen)
            {
                case Popups.WonderReceived:
                    SoundManager.PlayUISound(SoundsList.WonderReceived);
                    break;
                case Popups.PurchaseSuccess:
                    SoundManager.PlayUISound(SoundsList.PurchaseSuccess);
                    break;
                case Popups.GiftSuccess:
                    SoundManager.PlayUISound(SoundsList.DailyGiftReceived);
                    break;
            }
        }

        /// <summary>
        /// Entry points for UI code that plays the click and gift-box shake sounds directly instead
        /// of through events.
        /// </summary>
        public void PlayClickSound()
        {
            SoundManager.PlayUISound(SoundsList.ClickSound);
        }

        public void PlayShakeSound()
        {
            SoundManager.PlayUISound(SoundsList.DailyGiftShake);
        }
    }
}
