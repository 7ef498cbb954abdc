using UnityEngine;

namespace Locations
{
    /// <summary>
    /// A building that stands on a location's iso field (SimpleBuilding and its subclasses).
    /// Found with GetComponent(s)&lt;IBuilding&gt;.
    /// </summary>
    public interface IBuilding
    {
        /// <summary>
        /// The key of the building's parameters and save data.
        /// </summary>
        string Name { get; }

        IsoTools.IsoObject IsoObject { get; }

        SpriteRenderer Renderer { get; }

        GameObject gameObject { get; }

        LocationInfo Location { get; }

        void SetLocation(LocationInfo locationInfo);
    }
}
