/*
 * Key strings for saved preferences. Most are fixed, and a few are built from a location, a name
 * or a date. The fields are static and not readonly, so code can reassign them.
 */
using System;
using Locations;
using UnityEngine;

public static class PrefNames
{
    // начало игры
    public static string FirstStartTime = "FirstStartTime";
    /// <summary>
    /// For example, the location "Forest" gives "Forest_LastSeenCrowns".
    /// </summary>
    public static string CrownsByLocation(string location)
    {
        return string.Format("{0}_{1}", location, "LastSeenCrowns");
    }
    /// <summary>
    /// The name comes after the prefix, for example "AvatarSeen_" followed by the name.
    /// </summary>
    public static string AvatarSeen(string name)
    {
        return string.Format("{0}_{1}", "AvatarSeen", name);
    }

    // сохранение
    public static string SaveData = "SaveData"; 

    // звук
    public static string SoundVolume = "SoundVolume";
    public static string MusicVolume = "MusicVolume";

    // дополнительные возможности мобильного приложения
    public static string PerfectStreakAchiev = "PerfectStreakAchiev";
    /// <summary>
    /// The stored key is "GiftsAchiev", not the field name, so changing this string makes earlier
    /// saved values unreachable.
    /// </summary>
    public static string GiftsStreak = "GiftsAchiev";
    public static string MaxGiftsStreak = "MaxGiftsStreak";
    public static string LastDailyMiss = "LastDailyMiss";
	public static string DisplayNameChanged = "DisplayNameChanged";
    public static string AutosaveEnabled = "AutosaveEnabled";

    // облачное сохранение
    public static string CloudSave = "CloudSave";
    public static string LastCloudSaveData = "LastCloudSaveData";
    public static string CloudAvatarUpdated = "CloudAvatarUpdated";
    public static string CloudNameUpdated = "CloudNameUpdated";

    // механика показа поп-апов за друзей
    public static string GamesToNextTip = "GamesToNextTip";
    /// <summary>
    /// The stored key carries a "_v2" suffix. Changing it makes values saved under the current key
    /// unreachable.
    /// </summary>
    public static string LastTipShow = "LastTipShow_v2";
    
    // расшаривание
    public static string CityScreenShared = "CityScreenShared";
    public static string TowerScreenShared = "TowerScreenShared";

    // чудеса света
    public static string WorkerWonder = "WorkerWonder";
    public static string WorkerWonderUseTime = "WorkerWonderUseTime";
    /// <summary>
    /// The key is built from the wonder's name and the current UTC day, month and year without zero
    /// padding, so the key changes every UTC day.
    /// </summary>
    public static string WorkerWonderBuys(IBuilding wonder)
    {
        DateTime date = DateTime.UtcNow;
        return string.Format("{0}_{1}.{2}.{3}", wonder.Name, date.Day, date.Month, date.Year);
    }

    public static string SpecialLastSeen = "SpecialLastSeen";
    public static string SpecialLastType = "SpecialLastType";

    // главные достижения
    public static string MaxSendedTowerTop(string location, DateTime month)
    {
        // The key is per location and per calendar month. Only the month and year of the given
        // DateTime are used.
        return string.Format("MaxSendedTowerTop_{0}_{1}_{2}", location, month.Month, month.Year);
    }
    public static string MaxReachedTowerTop(string location, DateTime month)
    {
        // Same layout as MaxSendedTowerTop, with a different prefix.
        return string.Format("MaxReachedTowerTop_{0}_{1}_{2}", location, month.Month, month.Year);
    }

    // рекламные показы
    public static string LastTowerAdView = "LastTowerAdView";

    // просьба о рейтинге
    public static string LastRatePopupView = "LastRatePopupView";

    /// <summary>
    /// На сколько была задержана анимация Х2
    /// </summary>
    public static string X2TweenDelayed = "X2TweenDelayed";

    /// <summary>
    /// Была ли анимация Х2 на паузе
    /// </summary>
    public static string X2TweenPaused = "X2TweenPaused";

    /// <summary>
    /// До скольки прокачан мультипликатор очков при клике
    /// </summary>
    public static string UpgradeMultiplier = "UpgradeMultiplier";

    /// <summary>
    /// Дата следующего клик бонуса
    /// </summary>
    public static string ClickBonusNextSpawnTime = "ClickBonusNextSpawnTime";

    /// <summary>
    /// Неиспользованный клик бонус
    /// </summary>
    public static string ClickBonusUnused = "ClickBonusUnused";

    /// <summary>
    /// Была ли рассмотрена анимация апгрейда офиса кликов
    /// </summary>
    public static string ClickBonusUpgradeSeen = "ClickBonusUpgradeSeen";

    /// <summary>
    /// Ключ последней сессии подключения к Nakama
    /// </summary>
    public static string NakamaSessionKey = "NakamaSessionKey";

    public static string NakamaUsedId = "NakamaUsedId";

    public static string FacebookId = "FacebookId";

    public static string GeoData = "GeoData";

    public static string MyLastCountry = "MyLastCountry";

    public static string LastGeoRequestTime = "LastGeoRequestTime";

    public static string LastPrestigeSended = "LastPrestigeSended";

	public static string LastLeaderboardTabOpened = "LastLeaderboardTabOpened";

	public static string ShowSuccessAfterLoad = "ShowSuccessAfterLoad";

	public static string GemsSource = "GemsSource";

    public static string GemsSink = "GemsSink";

    public static string LastTimeDelta = "LastTimeDelta";

    /// <summary>
    /// The stored key carries a "_v2" suffix, unlike the field name.
    /// </summary>
    public static string MaxIncomeDate = "MaxIncomeDate_v2";
}
