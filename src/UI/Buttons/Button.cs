namespace UI.Buttons
{
    /// <summary>
    /// The name that DailyGiftsUiSystem aliases Button to, so that its plain Button does not clash
    /// between UnityEngine.UI and this namespace. Nothing uses it beyond that alias. It is not a
    /// component, so data that names the type "Button" still means the Unity UI button.
    /// </summary>
    public class Button
    {
    }
}
