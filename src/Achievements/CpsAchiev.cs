/*
 * Tracks the summed Cps of passive-income buildings that auto-collect with mods. The total is
 * cached in a field rather than recomputed on each read. Init subscribes to scene-load,
 * upgrade-complete and improvement-activate events and computes the total once. Each of those
 * events triggers a full recomputation, and OnDestroy removes the same three listeners.
 * ProgressString formats both the current value and the target with the same arguments.
 */
using System.Collections.Generic;
using Enums;
using Events;
using Locations;
using Utils;

namespace Achievements
{
    public class CpsAchiev : AbstractAchievement
    {
        /// <summary>
        /// Only CalcCps writes this, so between events it holds the last computed total.
        /// </summary>
        private double _currentCps;

        public override double CurrentValue => _currentCps;

        public override string ProgressString
        {
            get
            {
                double currentValue = CurrentValue;
                double targetValue = TargetValue;

                return $"{NumberFormat.ToFormattedString(currentValue, '.', 0)} / {NumberFormat.ToFormattedString(targetValue, '.', 0)}";
            }
        }

        public override void Init(AchievementData achievementData)
        {
            base.Init(achievementData);

            // These three subscriptions must stay paired with the removals in OnDestroy.
            _eventManager.AddListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.AddListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            _eventManager.AddListener<ImprovementActivateEvent>(OnImprovementActivate);

            // Computed once here so the value is correct before any of the events arrives.
            CalcCps();
        }

        private void OnDestroy()
        {
            _eventManager.RemoveListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.RemoveListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            _eventManager.RemoveListener<ImprovementActivateEvent>(OnImprovementActivate);
        }

        private void OnSceneLoaded(SceneLoadedEvent e)
        {
            CalcCps();
        }

        private void OnUpgradeComplete(BuildingUpgradeCompleteEvent e)
        {
            CalcCps();
        }

        private void OnImprovementActivate(ImprovementActivateEvent e)
        {
            CalcCps();
        }

        private void CalcCps()
        {
            List<UserBuilding> userBuildings = PersistentSingleton<BuildingsPool>.Instance.GetAllUserBuildgins();

            // Reset before summing, so each call rebuilds the total from scratch instead of adding
            // to the old one.
            _currentCps = 0.0;

            foreach (UserBuilding building in userBuildings)
            {
                // Only passive-income buildings that also auto-collect contribute. For example,
                // two such buildings with Cps 3 and 4.5, plus one that does not auto-collect, give
                // 7.5.
                if (building.BonusType != BonusType.PassiveIncome)
                    continue;

                if (!building.PassiveComponent.AutoCollectWithMods)
                    continue;

                _currentCps += building.PassiveComponent.Cps;
            }
        }
    }
}
