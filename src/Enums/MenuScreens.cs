namespace Enums
{
    /// <summary>
    /// The full screens of the main UI. Empty means no screen over the scene; MainUiSystem raises
    /// MenuScreenShowEvent with it when a screen closes.
    /// </summary>
    public enum MenuScreens
    {
        Empty,
        Locations,
        Settings,
        Languages,
        Gifts,
        Store,
        CloudSettings
    }
}
