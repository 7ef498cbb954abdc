using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Marks a string field that holds a location name, picked from a list in the inspector.
    /// </summary>
    public class LocationsDropdownAttribute : PropertyAttribute
    {
    }
}
