namespace Enums
{
    /// <summary>
    /// The bottom-menu tabs of a location. None is the default: no tab open.
    /// </summary>
    public enum MenuTabs
    {
        None,
        Build,
        Miracles,
        Profile,
        Store,
        Upgrades
    }
}
