/*
 * Switches a profile layout between two configurations by setting a uniform scale and an X offset
 * on the avatar selector and on both stats blocks. SetPhoneX applies the PhoneX* values and
 * SetNormal the Normal* values to the same six properties, so either call fully undoes the other.
 * StatsTop and StatsBot receive identical scale and X in both methods, so they stay aligned as a
 * pair.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public class PhoneXProfileTab : PhoneXCustomizer
    {
        [Header("Links")]
        public RectTransform AvatarSelect;
        public RectTransform StatsTop;
        public RectTransform StatsBot;
        [Header("Values")]
        public float NormalAvatarScale;
        public float PhoneXAvatarScale;
        [Space]
        public float NormalAvatarX;
        public float PhoneXAvatarX;
        [Space]
        public float NormalStatsScale;
        public float PhoneXStatsScale;
        [Space]
        public float NormalStatsX;
        public float PhoneXStatsX;

        public override void SetPhoneX()
        {
            // Scale is written to X and Y with Z fixed at 1. A scale field left at its default of
            // 0 would collapse the element to nothing.
            AvatarSelect.localScale = new Vector3(PhoneXAvatarScale, PhoneXAvatarScale, 1);
            AvatarSelect.anchoredPosition = new Vector2(PhoneXAvatarX, AvatarSelect.anchoredPosition.y);
            StatsTop.localScale = new Vector3(PhoneXStatsScale, PhoneXStatsScale, 1);
            StatsBot.localScale = new Vector3(PhoneXStatsScale, PhoneXStatsScale, 1);
            StatsTop.anchoredPosition = new Vector2(PhoneXStatsX, StatsTop.anchoredPosition.y);
            StatsBot.anchoredPosition = new Vector2(PhoneXStatsX, StatsBot.anchoredPosition.y);
        }

        public override void SetNormal()
        {
            AvatarSelect.localScale = new Vector3(NormalAvatarScale, NormalAvatarScale, 1);
            AvatarSelect.anchoredPosition = new Vector2(NormalAvatarX, AvatarSelect.anchoredPosition.y);
            StatsTop.localScale = new Vector3(NormalStatsScale, NormalStatsScale, 1);
            StatsBot.localScale = new Vector3(NormalStatsScale, NormalStatsScale, 1);
            StatsTop.anchoredPosition = new Vector2(NormalStatsX, StatsTop.anchoredPosition.y);
            StatsBot.anchoredPosition = new Vector2(NormalStatsX, StatsBot.anchoredPosition.y);
        }
    }
}
