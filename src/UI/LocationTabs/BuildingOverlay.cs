/*
 * Base overlay tied to a building: it caches its RectTransform on first access and stores the
 * building for subclasses to read.
 */
using Locations;
using UnityEngine;

namespace UI.LocationTabs
{
    public class BuildingOverlay : MonoBehaviour
    {
        private RectTransform _rect;
        protected UserBuilding _building;

        public RectTransform Transform
        {
            get
            {
                if (_rect == null)
                {
                    _rect = GetComponent<RectTransform>();
                }
                return _rect;
            }
        }

        public void SetBuilding(UserBuilding building)
        {
            _building = building;
        }
    }
}
