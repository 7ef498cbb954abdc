/*
 * A click bonus that names the building chosen for its upgrade, reported as FastUpgrade.
 */
using Locations;
using UnityEngine;

namespace ClickBonuses
{
	public class ClickBonusUpgrade : IClickBonus
	{
		public readonly UserBuilding TargetBuilding;

		public ClickBonusUpgrade(UserBuilding targetBuilding)
		{
			TargetBuilding = targetBuilding;
		}

		public Enums.ClickBonuses BonusType => Enums.ClickBonuses.FastUpgrade;
	}
}
