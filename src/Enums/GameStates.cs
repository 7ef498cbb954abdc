namespace Enums
{
    /// <summary>
    /// The state of a tower game run.
    /// </summary>
    public enum GameStates
    {
        Play,
        GameOver
    }
}
