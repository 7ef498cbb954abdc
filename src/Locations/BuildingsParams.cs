/*
 * Asset of per-building tuning data. Each entry ties a UserBuilding to its bonus type,
 * auto-collect flag, modifier type and target, and level cap. It also holds formulas for coin
 * price, build time in seconds, passive income and modifier value. GetByName is how the upgrade
 * code fetches MaxLevel, PriceCoins and BuildingTime for a building.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Enums;
using UnityEngine;
using Utils;

namespace Locations
{
	[Serializable]
	[CreateAssetMenu(fileName = "BuildingParams", menuName = "Scriptable Objects/Building params")]
	public class BuildingParams : ScriptableObject
	{
		public BuidingParameters[] Buildings = new BuidingParameters[1];
		
		public BuidingParameters GetByName(string buildingName)
		{
			// Linear search that returns the first entry whose building name matches, or null if
			// none does.
			return Array.Find(Buildings, param => string.Equals(buildingName, param.Building.Name));
		}
	}
	
	[Serializable]
	public class BuidingParameters
	{
		[Tooltip("К какому зданию относятся эти параметры")]
		public UserBuilding Building;
		
		[Tooltip("Какой бонус дает здание")]
		public BonusType BonusType;
		
		[Tooltip("С автосбором?")]
		public bool AutoCollect;

		[Tooltip("Какую характеристику модифицирует")]
		public ModificatorTypes ModificatorType;

		[Tooltip("Цель мофицикатора")]
		public ModificatorTarget Target;
		
		[Tooltip("На какую локацию действует модификатор. Null - на все")]
		public LocationInfo TargetLocation;
		
		[Tooltip("На какое здание действует модификатор. Null - на все")]
		public UserBuilding TargetBuilding;

		[Tooltip("Максимальный уровень здания")]
		public int MaxLevel = 1000;
		
		[Tooltip("Стоимость постройки в монетах")]
		public Formula PriceCoins = new Formula("x");
		
		[Tooltip("Время строительства в секундах")]
		public Formula BuildingTime = new Formula("x");
		
		[Tooltip("Кол-во монет пассивного дохода")]
		public Formula PassiveCoins = new Formula("x");
		
		[Tooltip("Время цикла пассивного дохода в секундах")]
		public Formula PassiveTime = new Formula("x");
		
		[Tooltip("Значение модификатора")]
		public Formula Modifier = new Formula("x");
	}
}
