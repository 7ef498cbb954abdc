/*
 * Asset holding an ordered list of LocationInfo entries, with a lookup by service name and a
 * filter for locations the player can choose.
 */
using UnityEngine;
using System.Collections.Generic;
using Malee;
using Utils;

namespace Locations
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "LocationsList", menuName = "Scriptable Objects/Locations List")]
    public class LocationsList : ScriptableObject
    {
        [Reorderable]
        public LocationsListChild Locations;

        /// <summary>
        /// A non-generic subclass gives Unity serialization and the Reorderable drawer a concrete
        /// type to work with.
        /// </summary>
        [System.Serializable]
        public class LocationsListChild : ReorderableArray<LocationInfo>
        {
        }

        /// <summary>
        /// Compares Name with an exact, case-sensitive string match and returns the first match in
        /// list order, or null when none matches.
        /// </summary>
        public LocationInfo GetByName(string cityName)
        {
            foreach(LocationInfo l in Locations.Array)
            {
                if(string.Equals(l.Name, cityName))
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, keeping list order and only entries that are both
        /// unlocked and not hidden.
        /// </summary>
        public List<LocationInfo> GetUnlockedLocations()
        {
            List<LocationInfo> locs = new List<LocationInfo>();

            for(int i = 0; i < Locations.Array.Length; i++)
            {
                LocationInfo loc = Locations.Array[i];
                if(loc.Unlocked && !loc.Hidden)
                {
                    locs.Add(loc);
                }
            }
            return locs;
        }
    }
}
