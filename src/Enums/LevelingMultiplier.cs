namespace Enums
{
    /// <summary>
    /// How many levels one upgrade press buys. The number is the level count, shown as "x10", and
    /// is kept in prefs (UpgradeMultiplier, default 1), so the values must not change.
    /// </summary>
    public enum LevelingMultiplier
    {
        X1 = 1,
        X10 = 10,
        X100 = 100,
        XMax
    }
}
