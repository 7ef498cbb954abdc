/*
 * An asset holding a price and a reorderable array of avatar entries, with a nested concrete
 * subclass for the array.
 */
using Malee;
using UnityEngine;

namespace Avatars
{
	[System.Serializable]
	[CreateAssetMenu(fileName = "AvatarList", menuName = "Scriptable Objects/Avatars List")]
	public class AvatarList : ScriptableObject
	{
		public int Price;

		[Reorderable] public AvatarListChild Avatars;

		[System.Serializable]
		public class AvatarListChild : ReorderableArray<AvatarData>
		{
		}
	}
}
