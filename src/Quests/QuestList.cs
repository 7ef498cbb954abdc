using Malee;
using UnityEngine;

namespace Quests
{
    /// <summary>
    /// Список квестов
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "QuestList", menuName = "Scriptable Objects/Quests")]
    public class QuestList : ScriptableObject
    {
        /// <summary>
        /// Кастомный список наблюдаемых объектов
        /// </summary>
        [Reorderable] public QuestListChild Quests;

        /// <summary>
        /// Наблюдаемый объект
        /// </summary>
        [System.Serializable]
        public class QuestListChild : ReorderableArray<QuestData>
        {
        }
    }
}
