/*
 * Asset that holds a location's improvements in purchase order. After Unity deserializes it, each
 * entry's non-serialized Index is set to its array position.
 */
using System;
using Malee;
using UnityEngine;

namespace Locations {
    [CreateAssetMenu(fileName = "ImprovementsList", menuName = "Scriptable Objects/Improvements List")]
    [Serializable]
    public class ImprovementsList : ScriptableObject, ISerializationCallbackReceiver {

        [SerializeField]
        public ImprovementData[] Improvements;
        [Tooltip("Престиж для разблокировки вкладки")]
        public int StartPrestige = 0;

        /// <summary>
        /// Prestige rises by one per position from StartPrestige. For example, StartPrestige 3
        /// gives 3, 4, 5 for the first three entries.
        /// </summary>
        public void SetPrestigeList() {
            for (var i = 0; i < Improvements.Length; i++) {
                Improvements[i].NeedPrestige = StartPrestige + i;
            }
        }

        public void InitIndexes() {
            for (var i = 0; i < Improvements.Length; i++) {
                Improvements[i].Index = i;
            }
        }

        public void OnBeforeSerialize() {
        }

        /// <summary>
        /// Index is not serialized, so it is rebuilt here each time the asset is loaded.
        /// </summary>
        public void OnAfterDeserialize() {
            InitIndexes();
        }

        [Serializable]
        public class ImprovementListChild : ReorderableArray<ImprovementData> {
        }
    }
}
