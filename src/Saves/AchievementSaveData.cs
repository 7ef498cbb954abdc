using System;
using UnityEngine;

namespace Saves
{
    [Serializable]
    public class AchievementSaveData
    {
        /// <summary>
        /// Название достижения
        /// </summary>
        public String Name;
        
        /// <summary>
        /// Текущий уровень достижения
        /// </summary>
        public int Level;
    }
}
