namespace Utils
{
    /// <summary>
    /// Marks the classes that EventManager delivers (Events/GlobalGameEvents.cs).
    /// </summary>
    public interface IGameEvent
    {
    }
}
