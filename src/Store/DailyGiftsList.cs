/*
 * Asset holding the daily gifts in a reorderable array. DailyGiftsService reads entry CurrentDay -
 * 1, so the order here is the day order of the cycle.
 */
using UnityEngine;
using Malee;

namespace Store
{
    [CreateAssetMenu(fileName = "DailyGiftsList", menuName = "Scriptable Objects/Daily Gifts List")]
    [System.Serializable]
    public class DailyGiftsList : ScriptableObject
    {
        [Reorderable] public GiftListChild Gifts;

        [System.Serializable]
        public class GiftListChild : ReorderableArray<DailyGift>
        {
        }
    }
}
