using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Marks a string field that holds a building as "location/building", picked from a list in
    /// the inspector.
    /// </summary>
    public class UserBuildingDropdownAttribute : PropertyAttribute
    {
    }
}
