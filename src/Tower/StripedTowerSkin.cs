/*
 * Skin asset that cycles through sets of block prefabs by tower height, with a separate ground
 * prefab. GetBlock chooses the set by height modulo the set count, then picks the game, tower or
 * falling prefab from it.
 */
using System;
using UnityEngine;

namespace Tower
{
	[Serializable]
	[CreateAssetMenu(fileName="TowerSkin", menuName="Tower/Striped Skin")]
	public class StripedTowerSkin : TowerSkin
	{
		[Serializable]
		public class TowerBlocks
		{
			[Tooltip("Активный блок, который ставит игрок")]
			public GameObject GameBlockPrefab;
			
			[Tooltip("Установленный блок")]
			public GameObject TowerBlockPrefab;
			
			[Tooltip("Падающий после установки, 'отрезанная' часть")]
			public GameObject FallingBlockPrefab;
		}
		
		[Header("Blocks")]
		[Tooltip("Блок основания башни")]
		public GameObject GroundPrefab;

		[Tooltip("Блоки башни")]
		public TowerBlocks[] Blocks;
		
		public override GameObject GetBlock(Enums.BlockTypes type, int height)
		{
			// For example, with 3 sets, height 7 uses set 1. If Blocks is empty, the modulo by
			// zero throws DivideByZeroException, even when the ground type is requested.
			var heightMod = height % Blocks.Length;
			switch (type)
			{
				case Enums.BlockTypes.Ground:
					return GroundPrefab;
				case Enums.BlockTypes.Game:
					return Blocks[heightMod].GameBlockPrefab;
				case Enums.BlockTypes.Tower:
					return Blocks[heightMod].TowerBlockPrefab;
				case Enums.BlockTypes.Falling:
					return Blocks[heightMod].FallingBlockPrefab;
				default:
					// Any block type not listed here gets no prefab.
					return null;
			}
		}
	}
}
