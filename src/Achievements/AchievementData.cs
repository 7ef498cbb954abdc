using UnityEngine;

namespace Achievements
{
    /// <summary>
    /// One achievement of the list: its levels, each with the value to reach and the gems it pays.
    /// </summary>
    [System.Serializable]
    public class AchievementData
    {
        /// <summary>
        /// Системное название, по нему сохраняется уровень достижения
        /// </summary>
        [Tooltip("Системное название")]
        public string SystemName;

        /// <summary>
        /// Скрипт достижения: его имя - имя класса-наследника AbstractAchievement
        /// </summary>
        [Tooltip("Скрипт достижения")]
        public Object TargetScript;

        [Tooltip("Иконка")]
        public Sprite Icon;

        [Tooltip("Название")]
        public string DisplayName;

        /// <summary>
        /// Значение, которое нужно набрать на каждом уровне; их число - число уровней
        /// </summary>
        [Tooltip("Цели по уровням")]
        public double[] LevelLimits;

        /// <summary>
        /// Кристаллы за каждый уровень
        /// </summary>
        [Tooltip("Кристаллов за уровень")]
        public int[] GemsByLevel;
    }
}
