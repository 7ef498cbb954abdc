using System;
using Locations;

namespace Saves
{
    /// <summary>
    /// Array fields default to empty arrays, so a new save has no null arrays.
    /// </summary>
    [Serializable]
    public class LocationSaveData
    {
        public bool PopupSeen;
        public double Coins;
        public double Capital;
        public int BestScore;

        /// <summary>
        /// Значения бустера башни
        /// </summary>
        public string TowerBonusEndTime = string.Empty;

        /// <summary>
        /// Multiplier with a default of 1, so a save without an active booster leaves values
        /// unchanged.
        /// </summary>
        public float TowerBonusValue = 1f;

        /// <summary>
        /// Имя локации
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Имя локации, котрое вводит пользователь
        /// </summary>
        public string UserDisplayName = string.Empty;

        /// <summary>
        /// Информация о декорации на локации
        /// </summary>
        public SimpleBuildingSaveData[] Decorations = new SimpleBuildingSaveData[0];

        /// <summary>
        /// Информация о зданиях на локации
        /// </summary>
        public UserBuildingSaveData[] UserBuildings = new UserBuildingSaveData[0];

        /// <summary>
        /// Информация об улучшениях на локации
        /// </summary>
        public int[] ImprovementsRanges = new int[0];

        /// <summary>
        /// Информация об улучшениях на локации
        /// </summary>
        [NonSerialized]
        public bool[] Improvements = new bool[0];
    }
}
