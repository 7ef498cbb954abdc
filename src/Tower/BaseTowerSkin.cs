/*
 * A skin asset that returns one prefab per block type from four Inspector fields. The height
 * argument is ignored, so every level of a tower gets the same prefab, and an unknown type returns
 * null.
 */
using System;
using UnityEngine;

using Enums;

namespace Tower
{
    [Serializable, CreateAssetMenu(fileName = "TowerSkin", menuName = "Tower/Base Skin")]
    public class BaseTowerSkin : TowerSkin
    {
        [Header("Blocks")]
        [Tooltip("Блок основания башни")]
        public GameObject GroundPrefab;

        [Tooltip("Активный блок, который ставит игрок")]
        public GameObject GameBlockPrefab;

        [Tooltip("Установленный блок")]
        public GameObject TowerBlockPrefab;

        [Tooltip("Падающий после установки, 'отрезанная' часть")]
        public GameObject FallingBlockPrefab;

        /// <summary>
        /// Init's preload asks for heights 1 and 2, which here both yield the same prefab.
        /// </summary>
        public override GameObject GetBlock(BlockTypes type, int height)
        {
            switch (type)
            {
                case BlockTypes.Ground:
                    return GroundPrefab;
                case BlockTypes.Game:
                    return GameBlockPrefab;
                case BlockTypes.Tower:
                    return TowerBlockPrefab;
                case BlockTypes.Falling:
                    return FallingBlockPrefab;
            }

            return null;
        }
    }
}
