/*
 * Builds and tracks the achievement objects from a data asset. Awake loads the list from resources
 * when none was assigned in the inspector. Init then creates one child GameObject per entry,
 * attaches the AbstractAchievement subclass whose class name matches the entry's target script,
 * and initializes it with that entry. GetCanActivateCount counts the created achievements whose
 * CanActivate is true. Init relies on Awake having run first, because Awake creates the list that
 * Init clears.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Utils;

namespace Achievements
{
    public class AchievementSystem : PersistentSingleton<AchievementSystem>
    {
        /// <summary>
        /// Comes from the inspector; if it is left null, Awake loads it from resources.
        /// </summary>
        public AchievementList AchievementsList;
        public List<AbstractAchievement> ActiveAchievements;

        private const string AchievementsListPath = "AchievementList";

        public override void Awake()
        {
            base.Awake();

            // Created here rather than in Init, so GetCanActivateCount works even before Init has
            // run.
            ActiveAchievements = new List<AbstractAchievement>();
            if (AchievementsList == null)
            {
                AchievementsList = ResourceLoader.GetData<AchievementList>(AchievementsListPath);
            }
        }

        public void Init()
        {
            // Emptied first so that Init rebuilds the list from the current data and does not
            // append to it.
            ActiveAchievements.Clear();

            foreach (AchievementData data in AchievementsList.Achievements.Array)
            {
                GameObject achievementObj = new GameObject(data.TargetScript.name);
                achievementObj.transform.SetParent(transform);

                // Looks the type up by name in the Achievements namespace of this assembly, so the
                // script asset's name must match the class name exactly.
                Type targetType = Assembly.GetExecutingAssembly().GetType($"Achievements.{data.TargetScript.name}");
                var achievement = achievementObj.AddComponent(targetType) as AbstractAchievement;

                // The as-cast yields null when the added component is not an AbstractAchievement.
                // Such entries are logged and left out of ActiveAchievements.
                if (achievement == null)
                {
                    Debug.LogErrorFormat("{0} is not achievement", data.TargetScript.name);
                    continue;
                }

                achievement.Init(data);
                ActiveAchievements.Add(achievement);
            }
        }

        public int GetCanActivateCount()
        {
            int result = 0;

            foreach (AbstractAchievement active in ActiveAchievements)
            {
                if (active.CanActivate)
                    result++;
            }

            return result;
        }
    }
}
