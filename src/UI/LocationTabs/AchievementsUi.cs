/*
 * Builds a scroll list with one row per active achievement the first time the tab is enabled. It
 * first destroys whatever children the scroll content held, then stacks the rows from the top down
 * and sizes the content to fit them.
 */
using Achievements;
using Gamelogic.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
    public class AchievementsUi : Singleton<AchievementsUi>
    {
        public ScrollRect Scroller;
        public GameObject RowPrefab;
        bool _loaded = false;

        void Awake()
        {
        }

        void OnEnable()
        {
            // Rows are built only on the first enable; later enables keep the existing rows as
            // they are.
            if (!_loaded)
            {
                CreateSlider();
                _loaded = true;
            }
        }

        void CreateSlider()
        {
            //clear
            for (int i = Scroller.content.transform.childCount - 1; i >= 0; i--)
            {
                // Walks from the last child down so removing one never shifts the index of a child
                // still to visit.
                DestroyImmediate(Scroller.content.transform.GetChild(i).gameObject);
            }

            float rowHeight = 0;
            for (int achievementIndex = 0; achievementIndex < PersistentSingleton<AchievementSystem>.Instance.ActiveAchievements.Count; achievementIndex++)
            {
                AbstractAchievement ach = PersistentSingleton<AchievementSystem>.Instance.ActiveAchievements[achievementIndex];

                GameObject newSlide = Instantiate(RowPrefab);
                RectTransform rowTransform = newSlide.GetComponent<RectTransform>();
                var row = newSlide.GetComponent<AchievementRow>();
                //set slide
                newSlide.transform.SetParent(Scroller.content.transform);
                newSlide.transform.localScale = Vector3.one;
                // Each row is placed using the prefab's own height before it is resized: with a
                // 100-unit row, index 2 sits at y = -200.
                rowTransform.anchoredPosition = new Vector2(0, 0 - rowTransform.sizeDelta.y * achievementIndex);
                rowTransform.sizeDelta = new Vector2(Scroller.content.sizeDelta.x, rowTransform.rect.height);
                row.SetAchievement(ach);
                rowHeight = rowTransform.rect.height;
            }

            // The last row's height is used for every row; with no active achievements rowHeight
            // stays 0 and the content collapses to zero height.
            float contentHeight = rowHeight * PersistentSingleton<AchievementSystem>.Instance.ActiveAchievements.Count;
            Scroller.content.sizeDelta = new Vector2(Scroller.content.sizeDelta.x, contentHeight);
        }
    }
}
