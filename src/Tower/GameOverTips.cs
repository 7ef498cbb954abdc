/*
 * Asset holding localization term keys for game-over tips, along with two settings for how often
 * to show them.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Tower
{
    [Serializable]
    [CreateAssetMenu(fileName = "GameOverTips", menuName = "Tower/Game Over Tips")]
    public class GameOverTips : ScriptableObject
    {
        [Tooltip("Список советов")]
        [TermsPopup]
        public string[] Tips;

        [Tooltip("Показывать соверты каждые N игр")]
        public int ShowEveryNGames = 5;
        [Tooltip("Показывать советы каждые M секунд")]
        public int ShowEveryMSeconds = 300;
    }
}
