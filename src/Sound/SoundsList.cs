/*
 * Inspector-edited asset holding the UI sound clips, grouped under Other, Daily gifts, Location
 * and Tower headers, with tooltips saying when each one plays. SoundSystem loads it from the
 * "SoundsList" resource when its own field is empty and plays these clips through SoundManager in
 * response to game events.
 */
using UnityEngine;

namespace Sound
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "SoundsList", menuName = "Scriptable Objects/Sounds List")]
    public class SoundsList : ScriptableObject
    {
        [Header("Other")]
        
        [Tooltip("обычный тап (когда нажимаешь на кнопки на разных экранах). Не используется когда играем в башню")]
        public AudioClip ClickSound;
        
        [Tooltip("куплены кристаллы (показывается попап “спасибо за покупку”)")]
        public AudioClip PurchaseSuccess;

        [Header("Daily gifts")]
        
        [Tooltip("трясется коробка с ежедневным бонусом")]
        public AudioClip DailyGiftShake;
        
        [Tooltip("получен ежедневный бонус")]
        public AudioClip DailyGiftReceived;

        [Header("Location")]
        
        [Tooltip("получен новый уровень престижа")]
        public AudioClip NewPrestigeLevel;
        
        [Tooltip("получена карточка чуда света"+
                 " ((отдельный звук от бонуса))")]
        public AudioClip WonderReceived;
        
        [Tooltip("здание достроилось")]
        public AudioClip BuildingUpgraded;
        
        [Tooltip("забрали монетки со здания (не автосбором)")]
        public AudioClip CoinsPicked;
        
        /// <summary>
        /// SoundSystem plays this clip for both achievement completion and quest completion.
        /// </summary>
        [Tooltip("получение кристаллов за ачивки и задания")]
        public AudioClip GemsPicked;

        [Header("Tower")]
        
        [Tooltip("геймовер в башне")]
        public AudioClip GameOver;
        
        [Tooltip("новый рекорд в башне")]
        public AudioClip TowerRecord;
        
        [Tooltip("обычное попадание блока")]
        public AudioClip NormalHit;
        
        [Tooltip("хорошее попадание блока")]
        public AudioClip GoodHit;
        
        /// <summary>
        /// SoundSystem indexes this array by (streak - 1) modulo its length, so successive perfect
        /// hits step through the clips in order and then wrap. It must hold at least one clip.
        /// </summary>
        [Tooltip("отличное попадание блока (возможно несколько тональностей одного звука для серии попаданий)")]
        public AudioClip[] PerfectHit;
    }
}
