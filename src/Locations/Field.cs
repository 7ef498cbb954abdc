/*
 * Holds the buildings of the location shown on an isometric world. Load borrows that location's
 * instances from BuildingsPool, makes them children of the field and places each one through
 * SetTileObject. SetTileObject records every tile a building covers in a coordinate map and moves
 * its pool entry to this location. RemoveTileObject and ClearField undo the map,
 * ReturnBuildingsToPoolAsync hands instances back, and GetUserBuildingsSaveData turns placed user
 * buildings into save entries.
 */
using System.Collections;
using System.Collections.Generic;
using IsoTools;
using Saves;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Locations
{
    [RequireComponent(typeof(IsoWorld))]
    public class Field : Gamelogic.Extensions.Singleton<Field>
    {
        public LocationsList LocationsList;
        public LocationInfo Location;
        public SpriteRenderer Background;

        [HideInInspector] public string UserDisplayName;

        public IsoWorld World;

        /// <summary>
        /// One entry per covered tile, keyed by tile x and y, so a 2×2 building appears under four
        /// keys.
        /// </summary>
        private Dictionary<Vector2, IBuilding> _tileObjects;
        /// <summary>
        /// Each placed building once, used when returning buildings to the pool and when saving.
        /// </summary>
        private List<IBuilding> _tileObjectsList;
        private BuildingsPool _buildingsPool;
        private bool _isApplicationQuitting;
        /// <summary>
        /// Children left in the scene are destroyed here by ClearField, so placed content only
        /// comes from Load or later calls.
        /// </summary>
        private void Awake()
        {
            _tileObjects = new Dictionary<Vector2, IBuilding>();
            _tileObjectsList = new List<IBuilding>();
            
            if (Location != null)
            {
                Background.sprite = Location.LocationBackground;
            }
            
            if (World == null)
            {
                World = GetComponent<IsoWorld>();
            }
            ClearField();
        }
        /// <summary>
        /// Assigns the inherited singleton instance and caches the pool each time the object is
        /// enabled.
        /// </summary>
        void OnEnable()
        {
            instance = this;
            _buildingsPool = PersistentSingleton<BuildingsPool>.Instance;
        }
        void OnApplicationQuit()
        {
            _isApplicationQuitting = true;
        }

        /// <summary>
        /// Rebuilds both maps from every IBuilding child, inactive ones included, placing each one
        /// as SetTileObject does.
        /// </summary>
        public void ReadChildrenAsTileObjects()
        {
            _tileObjects = new Dictionary<Vector2, IBuilding>();
            _tileObjectsList = new List<IBuilding>();

            var tileObjects = GetComponentsInChildren<IBuilding>(true);

            foreach (var tileObject in tileObjects)
            {
                SetTileObject(tileObject);
            }
        }

        public IBuilding GetTileObject(Vector2 coords)
        {
            return _tileObjects.ContainsKey(coords) ? _tileObjects[coords] : null;
        }

        /// <summary>
        /// Shifts the building one tile toward negative x while IsoHelper reports an intersection,
        /// rounds the position, then claims every tile in a sizeX by sizeY block from that corner.
        /// Example: a 2×1 building at (2, 4) claims (2, 4) and (3, 4). A tile already taken makes
        /// Dictionary.Add throw.
        /// </summary>
        public void SetTileObject(IBuilding building)
        {
            if (building == null)
            {
                Debug.LogWarning("SetTileObject building null");
                return;
            }
            
            //prevent going outside
            while (IsoHelper.ObjectsIsIntersect(this, building.IsoObject.position, building.IsoObject.size))
            {
                var oldPosition = building.IsoObject.position;
                building.IsoObject.position = new Vector3(oldPosition.x -1, oldPosition.y, oldPosition.z);
            }
            
            var position = IsoTools.Internal.IsoUtils.Vec3Round(building.IsoObject.position);
            building.IsoObject.position = position;

            for (int i = 0; i < building.IsoObject.sizeX; i++)
            {
                for (int j = 0; j < building.IsoObject.sizeY; j++)
                {
                    _tileObjects.Add(new Vector2(position.x + i, position.y + j), building);
                }
            }
            
            // The pool move must come before SetLocation, because ChangeBuildingLocation uses the
            // building's current location as the key to remove it from.
            PersistentSingleton<BuildingsPool>.Instance.ChangeBuildingLocation(building, Location.Name);
            building.SetLocation(Location);
            
            _tileObjectsList.Add(building);
        }

        public void RemoveTileObject(Vector2 coords)
        {
            var to = GetTileObject(coords);
            RemoveTileObject(to);
        }
        public void RemoveTileObject(IBuilding building)
        {
            if (building == null)
            {
                return;
            }

            // Keys are rebuilt from the current rounded position and size, so they match only
            // while the building is still where it was placed.
            var position = IsoTools.Internal.IsoUtils.Vec3Round(building.IsoObject.position);
            
            for (int i = 0; i < building.IsoObject.sizeX; i++)
            {
                for (int j = 0; j < building.IsoObject.sizeY; j++)
                {
                    _tileObjects.Remove(new Vector2(position.x + i, position.y + j));
                }
            }
            
            _tileObjectsList.Remove(building);
        }

        public void ClearField()
        {
            //на случай если список не создан
            if (_tileObjects == null || _tileObjectsList == null)
            {
                _tileObjects = new Dictionary<Vector2, IBuilding>();
                _tileObjectsList = new List<IBuilding>();
            }
            
            _tileObjects.Clear();
            _tileObjectsList.Clear();

            // Going from the last child down keeps the remaining indices valid while children are
            // destroyed immediately.
            for (var i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Spreads the returns over frames. Once 0.1 s of real time has passed since the start, it
        /// yields after every further building, because the start time is never reset. The tile
        /// maps are left as they are.
        /// </summary>
        public IEnumerator ReturnBuildingsToPoolAsync()
        {
            var time = Time.realtimeSinceStartup;
            foreach (var tileObject in _tileObjectsList)
            {
                _buildingsPool.ReturnBuilding(tileObject);
                
                if (Time.realtimeSinceStartup - time > 0.1f)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Reads the location's entry from the last save, then sets Location, display name and
        /// background before placing the pool's buildings and decorations for that name. A missing
        /// save entry logs an error and leaves the field unchanged.
        /// </summary>
        public void Load(string locationName)
        {
            var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
            var locationData =
                System.Array.Find(save.Locations, data => { return string.Equals(data.Name, locationName);});

            if (locationData == null)
            {
                Debug.LogError("Can't get last save " + locationName);
                return;
            }

            Location = LocationsList.GetByName(locationName);
            UserDisplayName = locationData.UserDisplayName;
            Background.sprite = Location.LocationBackground;

            var buildings = BuildingsPool.Instance.GetBuildingsByLocation(locationName);

            foreach (var building in buildings)
            {
                building.gameObject.SetActive(true);
                building.gameObject.transform.SetParent(transform);
                SetTileObject(building);
            }
            
        }

        /// <summary>
        /// Only placed UserBuilding instances are saved, and decorations are skipped. Dates use the
        /// round-trip "O" format that BuildingsPool.ActivateBuildings parses back, and coin fields
        /// are filled only for passive-income buildings.
        /// </summary>
        public UserBuildingSaveData[] GetUserBuildingsSaveData()
        {
            var dataList = new List<UserBuildingSaveData>();
            foreach (var building in _tileObjectsList)
            {
                if (building is UserBuilding)
                {
                    var userBuilding = (UserBuilding) building;
                    var userBuildingSaveData = new UserBuildingSaveData
                    {
                        Name = building.Name,
                        Position = new SerializableVector3(building.IsoObject.position),
                        Level = (int) userBuilding.UpgradeComponent.Level,
                        X2Speed = userBuilding.UpgradeComponent.X2Speed,
                        UpgradeInProgress = userBuilding.UpgradeComponent.UpgradeInProgress,
                        UpgradeStartDate = userBuilding.UpgradeComponent.UpgradeStartDate.ToString("O"),
                        UpgradeEndDate = userBuilding.UpgradeComponent.UpgradeEndDate.ToString("O"),
                        UpgradeLevels = userBuilding.UpgradeComponent.UpgradeLevels
                    };

                    if (userBuilding.BonusType == Enums.BonusType.PassiveIncome)
                    {
                        userBuildingSaveData.CoinsWaitingStartTime =
                            userBuilding.PassiveComponent.CoinsWaitingStartTime.ToString("O");
                        userBuildingSaveData.CoinsPool = userBuilding.PassiveComponent.CoinsPool;
                    }

                    dataList.Add(userBuildingSaveData);
                }
            }

            return dataList.ToArray();
            
        }
    }
}
