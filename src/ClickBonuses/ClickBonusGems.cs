/*
 * A click bonus carrying a whole number of gems.
 */
namespace ClickBonuses
{
	public class ClickBonusGems : IClickBonus
	{
		public readonly int Gems;

		public ClickBonusGems(int gems)
		{
			Gems = gems;
		}

		public Enums.ClickBonuses BonusType => Enums.ClickBonuses.Gems;
	}
}
