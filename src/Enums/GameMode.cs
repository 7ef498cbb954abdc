namespace Enums
{
    /// <summary>
    /// The tower builder a location uses. Stored by number in the location data, so the order
    /// must not change.
    /// </summary>
    public enum GameMode
    {
        Stack,
        BlockReduce,
        Physics
    }
}
