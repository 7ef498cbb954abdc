/*
 * A Unity asset created from the Scriptable Objects menu that holds tunable game settings edited
 * in the inspector: gem costs, prestige thresholds, video-ad timing and rewards, rate-game popup
 * timing, default profile values and debug values. Formula fields are built from expression
 * strings in which x is the input value.
 */
using System;
using UnityEngine;
using I2.Loc;

namespace Utils
{
    [Serializable]
    [CreateAssetMenu(fileName = "OtherSettings", menuName = "Scriptable Objects/Other Settings")]
    public class OtherSettings : ScriptableObject
    {
        public Sprite DefaultFbAvatar;

        [Tooltip("Кол-во кристаллов за быстрый апгрейд, где x - кол-во часов до конца строительства")]
        public Formula ForceUpgradeCost = new Formula("20*x^0.75");
        [Tooltip("На каких уровнях престижа даются бесплатные чудеса света")]
        public Formula WondersPrestigeLevels = new Formula("2*x+1");
        [Tooltip("сколько кристаллов получит игрок за первый логин через FB")]
        public int GemsByFacebookLogin = 100;
        [Tooltip("сколько нужно престижа чтобы анлокнуть чудеса света")]
        public int PrestigeForWondersUnlock = 3;
        [Tooltip("сколько нужно престижа для попадания в рейтинг")]
        public int PrestigeForRating = 3;

        [Header("Video Ads")]
        [Tooltip("интервал между показами рекламы на экране башни")]
        public int TowerVideoIntervalSec = 300;
        [Tooltip("сколько нужно престижа для показа рекламы на экране города")]
        public int PrestigeForVideoAds = 6;
        [Tooltip("сколько часов x2 бустера давать за видеорекламу")]
        public int X2VideoBoosterHours = 4;
        [Tooltip("сколько давать кристаллов за просмотр рекламы в башне")]
        public int TowerVideoGemsReward = 5;
        [Tooltip("если для быстрой постройки нужно N кристаллов, то показываем кнопку видеорекламы")]
        public int DontWaitGemsLimit = 5;

        [Header("Rate Game")]
        [Tooltip("Интервал, через который показываем попап в первый раз")]
        public int FirstTimeRateHours = 5;
        [Tooltip("Престиж, при котором в первый раз просим оценить игру")]
        public int FirstTimeRatePrestige = 5;
        [Tooltip("Интервал, через который можно снова показывать попап")]
        public int RateIntervalHours = 24*7; // 7 дней

        [Space]
        [Tooltip("Имя пользователя по умолчанию"), SerializeField, TermsPopup] private string _defaultDisplayNameTerm = string.Empty;
        /// <summary>
        /// The term is looked up on every read, so the returned name follows the current language
        /// rather than being cached.
        /// </summary>
        public string DefaultDisplayName { get { return ScriptLocalization.Get(_defaultDisplayNameTerm); } }
        [Tooltip("Максимальная длина имени пользователя")]
        public int DisplayNameMaxLength = 20;
        [Tooltip("Аватар по умолчанию")]
        public string DefaultAvatar = "CommonGuy1"; // default avatar file name

        [Space, Header("Debug")]
        public double CoinsByTowerGame = 1000;
        public float AverageTowerGameTimeSec = 15;
    }
}
