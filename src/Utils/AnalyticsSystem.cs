namespace Utils
{
    /// <summary>
    /// The analytics service object that DataShareSystem starts with the others. The events are
    /// sent where they happen, through GameAnalytics with the names in AnalyticsNames.
    /// </summary>
    public class AnalyticsSystem : PersistentSingleton<AnalyticsSystem>
    {
    }
}
