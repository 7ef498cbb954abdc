namespace ClickBonuses
{
    /// <summary>
    /// A reward that a tapped click-bonus object gives; BonusType tells which class holds it.
    /// </summary>
    public interface IClickBonus
    {
        Enums.ClickBonuses BonusType { get; }
    }
}
