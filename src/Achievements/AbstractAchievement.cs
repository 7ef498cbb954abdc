using System;
using System.Globalization;
using UnityEngine;
using Utils;
using Events;

namespace Achievements
{
    /// <summary>
    /// An achievement with levels: each level is reached when CurrentValue comes to that level's
    /// limit, and claiming it pays that level's gems. CurrentLevel equal to the number of limits
    /// means every level is claimed.
    /// </summary>
    public abstract class AbstractAchievement : MonoBehaviour
    {
        protected EventManager _eventManager;
        public AchievementData Data;
        public int CurrentLevel { get; private set; }

        public virtual void Init(AchievementData achievementData)
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            Data = achievementData;
            CurrentLevel = 0;
        }

        /// <summary>
        /// Текущее значение, сравниваемое с целью уровня
        /// </summary>
        public abstract double CurrentValue { get; }

        /// <summary>
        /// The limit of the current level; once every level is claimed, the last one.
        /// </summary>
        public double TargetValue
        {
            get
            {
                var limits = Data.LevelLimits;
                if (limits == null || limits.Length == 0)
                {
                    return 0;
                }

                return limits[Mathf.Clamp(CurrentLevel, 0, limits.Length - 1)];
            }
        }

        /// <summary>
        /// Whole numbers, for example "3 / 10".
        /// </summary>
        public virtual string ProgressString
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} / {1}", Math.Floor(CurrentValue), Math.Floor(TargetValue));
            }
        }

        /// <summary>
        /// Можно ли получить награду за текущий уровень
        /// </summary>
        public bool CanActivate
        {
            get { return CurrentLevel < LevelsCount && CurrentValue >= TargetValue; }
        }

        private int LevelsCount
        {
            get { return Data.LevelLimits == null ? 0 : Data.LevelLimits.Length; }
        }

        /// <summary>
        /// Restores a saved level, kept within 0 and the number of levels.
        /// </summary>
        public void SetLevel(int level)
        {
            CurrentLevel = Mathf.Clamp(level, 0, LevelsCount);
        }

        /// <summary>
        /// Claims the current level: moves to the next one and raises AchievementCompleteEvent with
        /// the claimed level's gems. Claiming too early is refused and logged.
        /// </summary>
        public void CompleteAchievement()
        {
            if (!CanActivate)
            {
                Debug.LogErrorFormat("Can't complete achievement: {0}", Data.SystemName);
                return;
            }

            var gems = Data.GemsByLevel != null && CurrentLevel < Data.GemsByLevel.Length ? Data.GemsByLevel[CurrentLevel] : 0;

            // The level goes up before the event, so listeners already see the next level.
            CurrentLevel++;
            _eventManager.TriggerEvent(new AchievementCompleteEvent(this, gems));
        }
    }
}
