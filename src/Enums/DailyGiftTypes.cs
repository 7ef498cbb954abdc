namespace Enums
{
    /// <summary>
    /// Stored by number in the daily gifts list, so the order must not change.
    /// </summary>
    public enum DailyGiftTypes
    {
        Gems,
        MoneyRain,
        BoosterX2,
        Wonder
    }
}
