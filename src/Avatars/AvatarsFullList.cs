/*
 * An asset that gathers several avatar list assets into one array.
 */
using UnityEngine;

namespace Avatars
{
	[System.Serializable]
	[CreateAssetMenu(fileName = "_AvatarsList", menuName = "Scriptable Objects/Avatars Full List")]
	public class AvatarsFullList : ScriptableObject
	{
		public AvatarList[] List;
	}
}
