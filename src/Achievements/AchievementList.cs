/*
 * A ScriptableObject asset, made from the editor's Create menu, that holds an ordered,
 * editor-reorderable array of AchievementData entries in its Achievements field.
 */
using Malee;
using UnityEngine;

namespace Achievements
{
    /// <summary>
    /// Список достижений
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "AchievementList", menuName = "Scriptable Objects/Achievements")]
    public class AchievementList : ScriptableObject
    {
        [Reorderable] public AchievementListChild Achievements;

        [System.Serializable]
        public class AchievementListChild : ReorderableArray<AchievementData>
        {
        }
    }
}
