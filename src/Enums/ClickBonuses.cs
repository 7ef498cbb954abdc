namespace Enums
{
    /// <summary>
    /// The kinds of bonus a tapped click-bonus object gives.
    /// </summary>
    public enum ClickBonuses
    {
        Coins,
        Gems,
        TowerX2,
        FastUpgrade
    }
}
