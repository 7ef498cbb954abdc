namespace Enums
{
    /// <summary>
    /// Where a rewarded video was started, which decides its reward.
    /// </summary>
    public enum VideoAdSources
    {
        X2Booster,
        ForceUpgrade,
        UpgradeX2Speed,
        TowerGameOver
    }
}
