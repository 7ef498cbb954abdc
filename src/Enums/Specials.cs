namespace Enums
{
    /// <summary>
    /// The special offer shown to a player. Kept in prefs by number (SpecialLastType, default 0),
    /// so the order must not change.
    /// </summary>
    public enum Specials
    {
        Novice,
        Regular,
        Buyer
    }
}
