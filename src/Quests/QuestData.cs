using I2.Loc;
using Locations;
using UnityEngine;

namespace Quests
{
    /// <summary>
    /// Квестовые данные
    /// </summary>
    [System.Serializable]
    public class QuestData
    {
        /// <summary>
        /// Системное название задания, нужно для сохранения прогресса
        /// </summary>
        [Tooltip("Системное название")]
        public string SystemName;

        /// <summary>
        /// Текст задания
        /// </summary>
        [Tooltip("Текст задания")]
        [TermsPopup]
        public string Text;

        /// <summary>
        /// Кол-во кристаллов, выдаваемых за выполнение
        /// </summary>
        [Tooltip("Кол-во кристаллов за выполнение")]
        public int GemsReward;

        /// <summary>
        /// Целевое значение
        /// </summary>
        [Tooltip("Целевое значение")]
        public int TargetValue;

        /// <summary>
        /// Храним ссылку на целевое здание
        /// </summary>
        [Tooltip("Целевое здание")]
        public UserBuilding TargetBuilding;

        /// <summary>
        /// Храним ссылку на целевую локацию
        /// </summary>
        [Tooltip("Целевая локация")]
        public LocationInfo TargetLocation;

        /// <summary>
        /// Скрипт задания. Скрипт должен быть унаследован от класса AbstractQuest.
        /// Нужен для полиморфизма при проверке квестов с разным целевым назначением
        /// </summary>
        [Tooltip("Скрипт задания")]
        public Object TargetScript;

        /// <summary>
        /// Resolves the I2 term stored in Text at every read, so the result follows the current
        /// language and is not cached.
        /// </summary>
        public string LocalizedText { get { return ScriptLocalization.Get(Text); } }
    }
}
