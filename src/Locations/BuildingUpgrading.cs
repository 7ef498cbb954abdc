/*
 * Tracks a building's level and its timed upgrade, which can cover several levels, and prices that
 * upgrade in coins, seconds and gems. Saved state arrives through SetProgress, which marks the
 * component Loaded, works out the free-gem window and reconciles the clock with wall time.
 * OnEnable, regaining focus and unpausing repeat that check. StartUpgrade sums per-level times and
 * costs from the building's formulas divided by modifier values, raises a start event and runs a
 * Clock that Update ticks. Clock expiry, a lapsed end date or a forced finish all end in
 * CompleteUpgrade, which adds UpgradeLevels to Level.
 */
using System;
using Gamelogic.Extensions;
using Enums;
using UnityEngine;
using Utils;
using Events;
using CodeStage.AntiCheat.ObscuredTypes;
using UI;
using UnityEngine.Playables;

namespace Locations
{
	public class BuildingUpgrading : BuildingComponent
	{
		/// <summary>
		/// Holds the level before any pending upgrade; the levels in progress are added only in
		/// CompleteUpgrade.
		/// </summary>
		public ObscuredInt Level { get; private set; }
		public ObscuredBool UpgradeInProgress { get; private set; }
		public DateTime UpgradeStartDate { get; private set; }

		public DateTime UpgradeEndDate { get; private set; }
		
		public int UpgradeLevels { get; private set; }

		public bool X2Speed { get; private set; }
		
		private Formula _buildingTime;
		private Formula _priceCoins;
		/// <summary>
		/// Static, so every building shares one formula loaded from OtherSettings.
		/// </summary>
		private static Formula _priceGems;

		/// <summary>
		/// While this is null, TimeLeft reads the wall clock instead.
		/// </summary>
		private Clock _upgradeClock;
		/// <summary>
		/// -1 means not yet read from the building parameters.
		/// </summary>
		private int _maxLevel = -1;

		public Formula BuildingTime
		{
			get
			{
				if (_buildingTime == null)
				{
					_buildingTime = DataShareSystem.Instance.BuidingParameters.GetByName(Building.Name).BuildingTime;
				}

				return _buildingTime;
			}
		}

		public Formula PriceCoins
		{
			get
			{
				if (_priceCoins == null)
				{
					_priceCoins = DataShareSystem.Instance.BuidingParameters.GetByName(Building.Name).PriceCoins;
				}

				return _priceCoins;
			}
		}
		
		public static Formula PriceGems
		{
			get
			{
				if (_priceGems == null)
				{
					OtherSettings settings = ResourceLoader.GetData<OtherSettings>("OtherSettings");
					_priceGems = settings.ForceUpgradeCost;
				}

				return _priceGems;
			}
		}

		public float TimeLeft
		{
			get
			{
				if (!UpgradeInProgress)
				{
					return 0;
				}

				// A paused clock returns its own remaining time, so pausing freezes the value; the
				// wall-clock result turns negative once the end date passes.
				if (_upgradeClock != null && _upgradeClock.IsPaused)
				{
					return _upgradeClock.Time;
				}

				return (float) (UpgradeEndDate - DateTime.UtcNow).TotalSeconds;
			}
		}

		public float UpgradeTime
		{
			get
			{
				if (!UpgradeInProgress)
				{
					return 0;
				}

				return (float) (UpgradeEndDate - UpgradeStartDate).TotalSeconds;
			}
		}

		public float ProgressPercent
		{
			get
			{
				if (!UpgradeInProgress)
				{
					return 0;
				}

				// Example: UpgradeTime 200 s and TimeLeft 50 s give 75.
				return 100 - TimeLeft / UpgradeTime * 100;
			}
		}

		public double Gems0Time { get; private set; }

		public long Gems0Cost { get; private set; }

		public float Gems0Percent
		{
			get
			{
				if (Gems0Cost < 1)
				{
					return 0;
				}

				// Progress point from which the rest is free; example: UpgradeTime 600 s and
				// Gems0Time 60 s give 90.
				return 100 - (float) (Gems0Time / UpgradeTime) * 100;
			}
		}

		/// <summary>
		/// A level whose time is at most this many seconds adds nothing to the gem cost.
		/// </summary>
		public readonly int SecToFreeUpgrade = 60;

		public int MaxLevel
		{
			get
			{
				if (_maxLevel < 0)
				{
					_maxLevel = DataShareSystem.Instance.BuidingParameters.GetByName(Building.Name).MaxLevel;
				}

				return _maxLevel;
			}
		}

		private void Update()
		{
			if (_upgradeClock != null)
			{
				_upgradeClock.Update(Time.deltaTime);
			}
		}

		private void OnEnable()
		{
			if (Loaded)
			{
				CheckUpgradeProgress();
			}
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			if (hasFocus && Loaded)
			{
				CheckUpgradeProgress();
			}
		}

		private void OnApplicationPause(bool paused)
		{
			if (!paused && Loaded)
			{
				CheckUpgradeProgress();
			}
		}

		public void SetProgress(int level, bool upgradeInProgress, DateTime upgradeStartTime, DateTime upgradeEndTime, int upgradeLevels, bool x2Speed)
		{
			Loaded = true;
			Level = level;
			UpgradeInProgress = upgradeInProgress;
			UpgradeStartDate = upgradeStartTime;
			UpgradeEndDate = upgradeEndTime;
			UpgradeLevels = upgradeLevels;
			X2Speed = x2Speed;
			// CalcGems must run before CheckUpgradeProgress, because that check may complete the
			// upgrade and raise Level.
			CalcGems(UpgradeLevels);
			CheckUpgradeProgress();
		}

		private void CheckUpgradeProgress()
		{
			_upgradeClock = null;
			if (UpgradeInProgress)
			{
				if (TimeLeft < 0)
				{
					// The end date passed while the component was inactive, so the upgrade
					// finishes now.
					CompleteUpgrade();
				}else if (DateTime.UtcNow < UpgradeStartDate)
				{
					// For case when the device has time going back
					UpgradeStartDate = DateTime.UtcNow;
					
					// The full duration is recomputed from the current modifiers, so progress
					// restarts from zero.
					int time = GetUpgradeTimeFromNowToDelta(DateTime.UtcNow, UpgradeLevels);
					UpgradeEndDate = UpgradeStartDate.AddSeconds(time);
					
					StartTimer(time);
				}
				else
				{
					StartTimer(TimeLeft);
				}
			}
		}

		public void StartUpgrade(int levelsCount, bool withWorkers = false)
		{
			if (Level == MaxLevel)
			{
				return;
			}

			// Example: at level 98 of 100, a request for 5 levels becomes 2.
			levelsCount = Math.Min(levelsCount, MaxLevel - Level);
			// Cleared before computing the time so that the new upgrade runs at normal speed.
			X2Speed = false;
			UpgradeLevels = levelsCount;
			UpgradeInProgress = true;
			UpgradeStartDate = DateTime.UtcNow;
			int time = GetUpgradeTimeFromNowToDelta(DateTime.UtcNow, levelsCount);
			UpgradeEndDate = UpgradeStartDate.AddSeconds(time);

			if (Building.IsMiracle && !withWorkers)
			{
				((WonderBuilding) Building).RemoveUpgrade();
			}

			CalcGems(levelsCount);
			// Level has not changed yet, so this sums levels Level+1 through Level+levelsCount.
			double coins = GetUpgradeCoinsFromNowToDelta(DateTime.UtcNow, levelsCount);
			PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingUpgradeStartEvent(Building, coins, levelsCount, Level + levelsCount));
			// A total under one second finishes at once.
			if (time < 1)
			{
				CompleteUpgrade();
			}
			else
			{
				StartTimer(time);
			}
		}

		public void CompleteUpgrade(bool forceComplete = false, bool withWorkers = false, bool isFree = false)
		{
			if (!UpgradeInProgress)
			{
				return;
			}

			if (forceComplete)
			{
				int gems = 0;
				if (!isFree)
				{
					gems = withWorkers ? 
						Assets.Scripts.UI.LocationTabs.WorkerWonderPanel.GetGemsCost(Building)
						: GetGemsCost();
				}

				if (withWorkers)
				{
					// Persisted count of worker purchases for this building, starting from 1.
					int buys = ObscuredPrefs.GetInt(PrefNames.WorkerWonderBuys(Building), 1);
					ObscuredPrefs.SetInt(PrefNames.WorkerWonderBuys(Building), buys + 1);
				}

				// Moving the end date to now keeps GetLevel and IsUpgradingAtTime in line with the
				// early finish.
				UpgradeEndDate = DateTime.UtcNow;
				PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingForceUpgradeEvent(Building, gems, withWorkers));
			}
			
			_upgradeClock = null;
			X2Speed = false;
			UpgradeInProgress = false;
			int prevLevel = Level;
			Level += UpgradeLevels;

            PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingUpgradeCompleteEvent(Building, prevLevel, Level));
		}

		private void StartTimer(float time)
		{
			_upgradeClock = new Clock();
			_upgradeClock.Reset(time);
			// Update ticks only the current clock, so a replaced clock never expires.
			_upgradeClock.OnClockExpired += () => { CompleteUpgrade(); };
			_upgradeClock.Unpause();
		}

		public void PauseTimer()
		{
			if (_upgradeClock == null)
			{
				return;
			}

			_upgradeClock.Pause();
		}

		public void GiveX2Speed()
		{
			X2Speed = true;
			// Halves the full duration measured from the start; the timer runs to that end date,
			// which is already past (so the upgrade completes at once) if more than half has gone.
			double time = UpgradeTime / 2;
			UpgradeEndDate = UpgradeStartDate.AddSeconds(time);
			StartTimer((float) (UpgradeEndDate - DateTime.UtcNow).TotalSeconds);
		}

		protected int GetUpgradeTimeOnLevel(DateTime time, int targetLevel)
		{
			double upgradeTime = BuildingTime.GetDoubleValue(targetLevel);
			// Per-level seconds are the formula value divided by the UpgradeTime modifier, which
			// is 1 for miracles. Example: 100 s with modifier 2 gives 50 s, and 25 s under
			// X2Speed.
			double modValue = Building.IsMiracle ? 1d : Mods.GetModsValueOnBuilding(ModificatorTypes.UpgradeTime, Building, time);

			if (X2Speed)
			{
				modValue *= 2;
			}

			double upgr = NumberFormat.ClampToMax(upgradeTime / modValue);
			// Capped before the cast so that the int conversion cannot overflow.
			if (upgr >= int.MaxValue)
			{
				return int.MaxValue;
			}
			
			return (int) upgr;
		}

		protected int GetUpgradeTimeFromNowToDelta(DateTime time, int levelsCount)
		{
			double modValue = Building.IsMiracle ? 1d : Mods.GetModsValueOnBuilding(ModificatorTypes.UpgradeTime, Building, time);

			if (X2Speed)
			{
				modValue *= 2;
			}

			int currLevel = Level;
			int neededLvl = currLevel + levelsCount;
			double totalUpgradeTime = 0;
			// The modifier is read once at the given time and applied to each level in the range.
			for (int i = currLevel + 1; i <= neededLvl; i++)
			{
				double upgradeTime = BuildingTime.GetDoubleValue(i);
				totalUpgradeTime = NumberFormat.ClampToMax(totalUpgradeTime + upgradeTime / modValue);
			}

			if (totalUpgradeTime > int.MaxValue)
			{
				return int.MaxValue;
			}
			
			return (int) totalUpgradeTime;
		}

		public double GetUpgradeCostOnLevel(DateTime time, int targetLevel)
		{
			double userConstructionMod = Mods.GetModsValueOnBuilding(ModificatorTypes.BuildingCost, Building, time);

			double price = PriceCoins.GetDoubleValue(targetLevel);
			
			// Example: a formula price of 1000 with a BuildingCost modifier of 1.25 gives 800.
			return price / userConstructionMod;
		}

		public double GetUpgradeCostToNextLevel(DateTime time)
		{
			return GetUpgradeCostOnLevel(time, Level + 1);
		}
		
		public double GetUpgradeCoinsFromNowToDelta(DateTime time, int levelsCount)
		{
			int currLevel = Level;
			int neededLvl = Math.Min(currLevel + levelsCount, MaxLevel);

			double modValue = Mods.GetModsValueOnBuilding(ModificatorTypes.BuildingCost, Building, time);
			double totalOut = 0;
			for (int i = currLevel + 1; i <= neededLvl; i++)
			{
				double cost = PriceCoins.GetDoubleValue(i);
				totalOut = NumberFormat.ClampToMax(totalOut + cost / modValue);
			}

			return totalOut;
		}

		public int GetMaxLevelForCost(DateTime time, double maxCoins, out double costSum)
		{
			// Counts levels from the level at the given time and adds up costs until one no longer
			// fits. Example: costs 100, 200 and 400 with 350 coins return 2, with costSum 300. If
			// even the first level does not fit, it returns 1 with costSum set to that level's
			// price. At max level it returns 0.
			int currLevel = GetLevel(time);

			double userConstructionMod = Mods.GetModsValueOnBuilding(ModificatorTypes.BuildingCost, Building, time);

			costSum = 0;
			for (int i = currLevel + 1; i <= MaxLevel; i++)
			{
				double price = PriceCoins.GetDoubleValue(i);
				double upgradeCost = NumberFormat.ClampToMax(costSum + price / userConstructionMod);
				if (upgradeCost > maxCoins)
				{
					int lev = i - currLevel - 1;
					if (lev == 0)
					{
						costSum = upgradeCost;
						
						return 1;
					}

					return lev;
				}

				costSum = upgradeCost;
				
			}

			return MaxLevel - currLevel;
		}

		private void CalcGems(int levelsCount)
		{
			Gems0Time = 0;
			Gems0Cost = 0;
			// Each level longer than 60 s adds 60 free seconds and its full gem price.
			for (int i = Level + 1; i <= Level + levelsCount; i++)
			{
				int upgradeTime = GetUpgradeTimeOnLevel(DateTime.UtcNow, i);
				if (upgradeTime > SecToFreeUpgrade)
				{
					Gems0Time += SecToFreeUpgrade;
					Gems0Cost += GetGemsFullCost(upgradeTime);
				}
			}
			
			// The free window is never shorter than 60 s, even when no level was charged.
			Gems0Time = Math.Max(Gems0Time, SecToFreeUpgrade);
		}

		public int GetGemsCost()
		{
			float time = TimeLeft;
			if (!UpgradeInProgress)
			{
				return 1;
			}
			
			// No charge inside the free window or when no level was chargeable.
			if (time <= Gems0Time || Gems0Cost < 1)
			{
				return 0;
			}

			// The gem formula is taken at the whole duration and scaled by the share left beyond
			// the free window. Example: 600 s total, 60 s free and 330 s left give 0.5, so a full
			// price of 40 costs 20.
			double part = (time - Gems0Time) / (UpgradeTime - Gems0Time);
			double fullCost = PriceGems.GetDoubleValue(UpgradeTime);
			double cost = Math.Ceiling(fullCost * part);
			if (cost > int.MaxValue)
			{
				return int.MaxValue;
			}

			return Math.Max((int) cost, 1);
		}

		private int GetGemsFullCost(int upgradeTime)
		{
			double fullCost = PriceGems.GetDoubleValue(upgradeTime);

			// The result always lies between 1 and int.MaxValue and is rounded to the nearest
			// integer.
			if (fullCost < 1)
			{
				return 1;
			}

			if (fullCost > int.MaxValue)
			{
				return int.MaxValue;
			}
			
			return (int) Math.Round(fullCost);
		}

		public int GetLevel(DateTime time)
		{
			if (UpgradeInProgress)
			{
				// Returns the level the building has at the given moment.
				if (time > UpgradeEndDate)
				{
					return Level + UpgradeLevels;
				}

				return Level;
			}

			if (time > UpgradeEndDate)
			{
				return Level;
			}

			// Before the last finished upgrade's end date, this returns the level it had before
			// that upgrade, floored at 0. Example: Level 5 after a 2-level upgrade gives 3.
			return Mathf.Max(Level - UpgradeLevels, 0);
		}
		
		public bool IsUpgradingAtTime(DateTime time)
		{
			// Both bounds are exclusive.
			return time > UpgradeStartDate && time < UpgradeEndDate;
		}
	}
}
