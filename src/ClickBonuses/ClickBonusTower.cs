/*
 * A click bonus carrying a tower income multiplier and its duration in seconds; its BonusType is
 * TowerX2 for any multiplier.
 */
namespace ClickBonuses
{
	public class ClickBonusTower : IClickBonus
	{
		public readonly float Multiplier;
		public readonly int DurationSeconds;

		public ClickBonusTower(float multiplier, int durationSeconds)
		{
			Multiplier = multiplier;
			DurationSeconds = durationSeconds;
		}

		public Enums.ClickBonuses BonusType => Enums.ClickBonuses.TowerX2;
	}
}
