/*
 * A click bonus that carries an amount of coins as a double.
 */
namespace ClickBonuses
{
	public class ClickBonusCoins : IClickBonus
	{
		public readonly double Value;

		public ClickBonusCoins(double value)
		{
			Value = value;
		}

		public Enums.ClickBonuses BonusType => Enums.ClickBonuses.Coins;
	}
}
