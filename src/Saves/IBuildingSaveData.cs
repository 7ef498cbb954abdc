namespace Saves
{
    /// <summary>
    /// Marks the saved state of a building (SimpleBuildingSaveData and its subclasses).
    /// </summary>
    public interface IBuildingSaveData
    {
    }
}
