using System;
using UnityEngine;

namespace Saves
{
    [Serializable]
    public class WonderSaveData
    {
        /// <summary>
        /// Название чуда
        /// </summary>
        public string Name;
        
        /// <summary>
        /// Кол-во улучшений за репутацию, сделанных в этом чуде
        /// </summary>
        public int Upgrades;
    }
}
