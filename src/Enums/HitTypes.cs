namespace Enums
{
    /// <summary>
    /// How well a dropped tower block landed on the one below.
    /// </summary>
    public enum HitTypes
    {
        Miss,
        Normal,
        Good,
        Perfect
    }
}
