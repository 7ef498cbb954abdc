namespace Enums
{
    /// <summary>
    /// What a building gives. Stored by number in the building parameters, so the order must not
    /// change.
    /// </summary>
    public enum BonusType
    {
        PassiveIncome,
        Modifier
    }
}
