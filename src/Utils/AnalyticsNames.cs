using Avatars;
using Store;

namespace Utils
{
    /// <summary>
    /// GameAnalytics design event ids and the progression name of the tower game. An event with
    /// an argument is its name, a colon and the argument; store events join the
    /// "store:validation_ok:" family that IapManager sends.
    /// </summary>
    public static class AnalyticsNames
    {
        public const string TowerName = "Tower";

        public const string Booster2X = "Booster2X";
        public const string MoneyRain = "MoneyRain";
        public const string DailyGiftMiss = "DailyGiftMiss";
        public const string AdRemoveClick = "AdRemoveClick";

        public const string SoundOn = "SoundOn";
        public const string SoundOff = "SoundOff";
        public const string MusicOn = "MusicOn";
        public const string MusicOff = "MusicOff";

        public static string BestScore(string location)
        {
            return "BestScore:" + location;
        }

        public static string DailyGiftReceive(int day)
        {
            return "DailyGiftReceive:" + day;
        }

        public static string BuyAvatar(AvatarData avatar)
        {
            return "BuyAvatar:" + avatar.SystemName;
        }

        public static string BuySuccess(StoreItem item)
        {
            return "store:buy:" + item.SystemName;
        }
    }
}
