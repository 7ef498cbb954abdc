namespace Enums
{
    /// <summary>
    /// The side a screen or button slides from or to. MainUiSystem refuses Down and None for
    /// screen transitions.
    /// </summary>
    public enum Direction
    {
        Left,
        Right,
        Down,
        None
    }
}
