namespace Enums
{
    /// <summary>
    /// The kinds of tower block a TowerSkin supplies.
    /// </summary>
    public enum BlockTypes
    {
        Ground,
        Game,
        Tower,
        Falling
    }
}
