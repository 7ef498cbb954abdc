/*
 * Holds tuning values for random click bonuses and rolls one for a location. GetRandomBonus scans
 * the location's buildings once. It sums the per-second income of auto-collecting passive
 * buildings and gathers buildings whose running upgrade has more time left than the free-upgrade
 * threshold. These two results decide which bonus kinds enter a weighted roll: coins need an
 * income of at least 1 per second, and upgrades need at least one such building. The Get*Bonus
 * methods then build the chosen bonus from the configured ranges.
 */
using System.Collections.Generic;
using Locations;
using UnityEngine;
using Utils;

namespace ClickBonuses
{
	[System.Serializable]
	[CreateAssetMenu(fileName = "ClickBonusSettings", menuName = "Scriptable Objects/Click Bonus Settings")]
	public class ClickBonusSettings : ScriptableObject
	{
		[Tooltip("Минимальный престиж, при котором начинают вылетать бонусы")]
		public int MinPrestige;

		[Header("Time")] [Tooltip("Через какое время может выпасть бонус, от, в минутах")]
		public float RandomMinutesFrom;

		[Tooltip("Через какое время может выпасть бонуc, до, в минутах")]
		public float RandomMinutesTo;

		[Header("Gems")] [Tooltip("Кристаллов за бонус, от")]
		public int GemsFrom;

		[Tooltip("Кристаллов за бонус, до")] public int GemsTo;

		[Header("Coins")] [Tooltip("Сумма бонуса = CoinsSeconds * City CPS")]
		public int CoinsSeconds;

		[Header("Tower modifier")] [Tooltip("Значение модификатора дохода с башни, от")]
		public int TowerModifierValueFrom;

		[Tooltip("Значение модификатора дохода с башни, до")]
		public int TowerModifierValueTo;

		[Tooltip("Продолжительность действия бонуса, сек")]
		public int TowerBonusDuration;

		[Header("Chances")] [Tooltip("Шанс выпадения бонуса на кристаллы")]
		public float GemsBonusChance;

		[Tooltip("Шанс выпадения бонуса на монеты")]
		public float CoinsBonusChance;

		[Tooltip("Шанс выпадения бонуса на бонусный доход в башне")]
		public float TowerBonusChance;

		[Tooltip("Шанс выпадения бонуса на мгновенный апгрейд")]
		public float UpgradeBonusChance;

		public IClickBonus GetRandomBonus(string location)
		{
			IClickBonus result;

			double cityCps = 0;

			var buildings = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(location);
			List<UserBuilding> upgradingBuildings = new List<UserBuilding>();

			foreach (var buildingData in buildings)
			{
				// Upgrades whose remaining time is already at or under SecToFreeUpgrade are left
				// out as targets.
				if (buildingData.UpgradeComponent.UpgradeInProgress &&
				    buildingData.UpgradeComponent.TimeLeft > buildingData.UpgradeComponent.SecToFreeUpgrade)
				{
					upgradingBuildings.Add(buildingData);
				}

				// Only passive-income buildings that auto-collect with modifiers add to the income
				// used for coin bonuses.
				if (buildingData.BonusType != Enums.BonusType.PassiveIncome)
				{
					continue;
				}

				if (!buildingData.PassiveComponent.AutoCollectWithMods)
				{
					continue;
				}

				cityCps += buildingData.PassiveComponent.Cps;
			}

			// Below 1 coin per second the coins option is dropped from the roll entirely.
			bool tooSmallCps = cityCps < 1;
			bool noUpgrade = upgradingBuildings.Count == 0;

			if (tooSmallCps && noUpgrade)
			{
				var totalChance = GemsBonusChance + TowerBonusChance;

				// Weighted pick, for example Gems 0.2 and Tower 0.3 give a total of 0.5, so a roll
				// of 0.35 lands on the tower bonus.
				var randomValue = Random.Range(0, totalChance);

				if (randomValue < GemsBonusChance)
				{
					result = GetGemsBonus();
				}
				else
				{
					result = GetTowerBonus();
				}
			}
			else if (tooSmallCps)
			{
				var totalChance = GemsBonusChance + TowerBonusChance + UpgradeBonusChance;

				var randomValue = Random.Range(0, totalChance);
				if (randomValue < GemsBonusChance)
				{
					result = GetGemsBonus();
				}
				else if (randomValue < GemsBonusChance + TowerBonusChance)
				{
					result = GetTowerBonus();
				}
				else
				{
					result = GetUpgradeBonus(upgradingBuildings);
				}
			}
			else if (noUpgrade)
			{
				var totalChance = GemsBonusChance + CoinsBonusChance + TowerBonusChance;

				var randomValue = Random.Range(0, totalChance);
				if (randomValue < GemsBonusChance)
				{
					result = GetGemsBonus();
				}
				else if (randomValue < GemsBonusChance + CoinsBonusChance)
				{
					result = GetCoinsBonus(cityCps);
				}
				else
				{
					result = GetTowerBonus();
				}
			}
			else
			{
				// The thresholds are cumulative: with chances 1, 2, 3 and 4 the total is 10, and a
				// roll of 2.5 gives coins because 1 <= 2.5 < 3.
				var totalChance = GemsBonusChance + CoinsBonusChance + TowerBonusChance + UpgradeBonusChance;

				var randomValue = Random.Range(0, totalChance);
				if (randomValue < GemsBonusChance)
				{
					result = GetGemsBonus();
				}
				else if (randomValue < GemsBonusChance + CoinsBonusChance)
				{
					result = GetCoinsBonus(cityCps);
				}
				else if (randomValue < GemsBonusChance + CoinsBonusChance + TowerBonusChance)
				{
					result = GetTowerBonus();
				}
				else
				{
					result = GetUpgradeBonus(upgradingBuildings);
				}
			}

			return result;
		}

		public ClickBonusGems GetGemsBonus()
		{
			// The integer overload of Random.Range excludes its maximum, so the +1 makes GemsTo
			// reachable; 5 to 10 yields 5 through 10.
			int gemsBonus = Random.Range(GemsFrom, GemsTo + 1);

			return new ClickBonusGems(gemsBonus);
		}

		public ClickBonusCoins GetCoinsBonus(double cps)
		{
			// For example, CoinsSeconds 60 and a cps of 2.5 give 150 coins.
			double coinsBonus = CoinsSeconds * cps;

			return new ClickBonusCoins(coinsBonus);
		}

		public ClickBonusTower GetTowerBonus()
		{
			// The integer overload is used here, so the multiplier is always a whole number from
			// From to To inclusive.
			float multiplier = Random.Range(TowerModifierValueFrom, TowerModifierValueTo + 1);

			return new ClickBonusTower(multiplier, TowerBonusDuration);
		}

		public ClickBonusUpgrade GetUpgradeBonus(List<UserBuilding> buildings)
		{
			// From GetRandomBonus this is reached only when the list is non-empty, and the index
			// falls in 0 to Count - 1.
			int buildingIndex = Random.Range(0, buildings.Count);

			return new ClickBonusUpgrade(buildings[buildingIndex]);
		}
	}
}
