/*
 * Serializable entry pairing a DailyGiftTypes value with a count. DailyGiftsList keeps these in
 * order, and DailyGiftsService hands out the entry for the current day.
 */
using Enums;

namespace Store
{
    [System.Serializable]
    public class DailyGift
    {
        [UnityEngine.Tooltip("Тип ежедневного бонуса")]
        public DailyGiftTypes GiftType;
        [UnityEngine.Tooltip("Количество получаемого подарка (кристаллов или часов бустера)")]
        public int Count;

        public DailyGift(DailyGiftTypes giftType, int count)
        {
            GiftType = giftType;
            Count = count;
        }
    }
}
