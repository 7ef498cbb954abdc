namespace Enums
{
    /// <summary>
    /// Only the type of BuidingParameters.Target; no value of it is read anywhere.
    /// </summary>
    public enum ModificatorTarget
    {
    }
}
