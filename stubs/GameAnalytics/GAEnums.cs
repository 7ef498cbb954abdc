// Stand-in for the GameAnalytics Unity SDK's event enums (GameAnalyticsSDK), with the values the
// game uses.
namespace GameAnalyticsSDK
{
    /// <summary>Whether a resource event adds to (Source) or takes from (Sink) the player's resources.</summary>
    public enum GAResourceFlowType
    {
        Source,
        Sink
    }

    /// <summary>The stage a progression event reports.</summary>
    public enum GAProgressionStatus
    {
        Start,
        Complete
    }

    /// <summary>The severity of an error event.</summary>
    public enum GAErrorSeverity
    {
        Warning
    }
}
