/*
 * Editor-creatable asset holding a reorderable, serialized array of SimpleBuilding entries for a
 * location.
 */
using System;
using Malee;
using UnityEngine;

namespace Locations
{
	[Serializable]
	[CreateAssetMenu(fileName = "LocationBuildings", menuName = "Scriptable Objects/Location Buildings")]
	public class BuildingsList : ScriptableObject
	{
		[Reorderable]
		public BuildingsListChild Buildings;

		[Serializable]
		public class BuildingsListChild : ReorderableArray<SimpleBuilding>
		{
		}
	}
}
