namespace Enums
{
    /// <summary>
    /// What a modifier changes. Stored by number in the building parameters and improvements, so
    /// the values must not change. 0 is left unnamed: Modificator.Type reads the default value as
    /// "not loaded yet".
    /// </summary>
    public enum ModificatorTypes
    {
        AllCoins = 1,
        PassiveCoins,
        TowerCoins,
        IncomeTime,
        UpgradeTime,
        BuildingCost,
        AutoCollect,
        GoodBonus,
        PerfectBonus,
        SlowdownBlocks
    }
}
