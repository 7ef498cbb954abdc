namespace Enums
{
    /// <summary>
    /// Sent to the server's ban_me call as its number, so the order must not change.
    /// </summary>
    public enum BanReason
    {
        GemsDiff,
        TimeCheating
    }
}
