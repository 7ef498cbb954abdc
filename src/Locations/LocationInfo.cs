/*
 * Holds the inspector-set data for one location: its service name, localization term, visibility,
 * sprites, unlock price, improvement and building lists, game mode and tower settings, with two
 * read-only values computed on each read.
 */
using UnityEngine;
using I2.Loc;
using Utils;

namespace Locations
{
    public class LocationInfo : MonoBehaviour
    {
        [Tooltip("Служебное название")]
        public string Name;

        [Tooltip("Название локации для локализации")]
        [TermsPopup]
        public string NameTerm;

        [Tooltip("Спрятать город на экране выбора локации")]
        public bool Hidden;

        [Tooltip("Иконка локации на экране выбора")]
        public Sprite Icon;

        [Tooltip("Фон локации")]
        public Sprite LocationBackground;

        [Tooltip("Фон в режиме башни")]
        public Sprite TowerBackground;

        [Tooltip("Стоимость разблокировки локации")]
        public int UnlockPrice;

        [Tooltip("Список улучшений на локации")]
        public ImprovementsList Improvements;

        [Tooltip("Список доступных построек на этой локации")]
        public BuildingsList AvailableBuildings;

        [Tooltip("Режим игры на этой локации")]
        public Enums.GameMode GameMode;

        [Tooltip("Настройки режима строительства башни")]
        public Tower.BuildingSettings BuilderSettings;

        [Tooltip("Скин башни")]
        public Tower.TowerSkin Skin;

        public string DisplayName
        {
            // Looked up through the I2 localization manager on every read, so it follows the
            // current language.
            get { return LocalizationManager.GetTermTranslation(NameTerm); }
        }

        public bool Unlocked
        {
            // Recomputed on every read from the player's total crowns; for example, 12 crowns
            // against an UnlockPrice of 10 unlocks the location.
            get { return PersistentSingleton<ScoreSystem>.Instance.AllCrowns >= UnlockPrice; }
        }
    }
}
