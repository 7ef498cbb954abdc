namespace Enums
{
    /// <summary>
    /// Stored by number in prices and store items, so the order must not change.
    /// </summary>
    public enum Currency
    {
        Coins,
        Gems,
        Crowns,
        Stars,
        CityCoins
    }
}
