/*
 * Keeps one hidden copy of each building and decoration per location, so fields can borrow
 * instances and hand them back instead of creating new ones. Init gathers every prefab into
 * AllBuildings for lookup by name. OnLoadComplete then creates the instances for each saved
 * location, and ActivateBuildings adds any missing available buildings and wonders and restores
 * upgrade and passive-income state from the save. Instances wait under this object, inactive,
 * until a field takes them. DeleteAll destroys them all and starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saves;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Locations
{
    public class BuildingsPool : Utils.PersistentSingleton<BuildingsPool>
    {
        public LocationsList LocationsList;
        public BuildingsList[] BuildingsLists;
        public BuildingsList WondersList;
        
        /// <summary>
        /// Prefabs, not instances. GetPrefabByName searches them in the order of BuildingsLists,
        /// followed by the wonders.
        /// </summary>
        public List<IBuilding> AllBuildings;
        /// <summary>
        /// Live instances per location name. Several methods cast these entries to UserBuilding, so
        /// any other type stored here makes those methods throw.
        /// </summary>
        private Dictionary<string, List<IBuilding>> _userBuildings;
        /// <summary>
        /// Decoration instances per location name. They are never cast to UserBuilding and never
        /// moved by ChangeBuildingLocation.
        /// </summary>
        private Dictionary<string, List<IBuilding>> _decorations;

        /// <summary>
        /// Wonder instances that GetRandomWonder rolls from. Only ActivateBuildings fills this
        /// list, and each entry is also stored in _userBuildings.
        /// </summary>
        private List<WonderBuilding> _wonders;

        /// <summary>
        /// Parking position for instances that have no saved position yet.
        /// </summary>
        private readonly Vector3 _outOfField = new Vector3(-100, -100, 0);
        
        public override void Awake()
        {
            base.Awake();
            Init();
        }

        /// <summary>
        /// Resets all pool state. If BuildingsLists is null, it returns before the wonders are
        /// added, so AllBuildings stays empty.
        /// </summary>
        private void Init()
        {
            _userBuildings = new Dictionary<string, List<IBuilding>>();
            _decorations = new Dictionary<string, List<IBuilding>>();
            _wonders = new List<WonderBuilding>();
            AllBuildings = new List<IBuilding>();
            if (BuildingsLists == null)
                return;
            
            foreach (var bl in BuildingsLists)
            {
                if (bl.Buildings == null)
                    continue;
                
                foreach (var building in bl.Buildings.Array)
                {
                    AllBuildings.Add(building);
                }
            }

            foreach (var wonder in WondersList.Buildings.Array)
            {
                AllBuildings.Add(wonder);
            }
        }

        /// <summary>
        /// Creates one saved location's instances, parented here and inactive. The location name is
        /// added as a key in both dictionaries, so loading the same name twice before DeleteAll
        /// throws. A saved name with no prefab is skipped, and a prefab of the wrong type fails the
        /// cast and throws.
        /// </summary>
        public void OnLoadComplete(LocationSaveData saveData)
        {
            _userBuildings.Add(saveData.Name, new List<IBuilding>());
            _decorations.Add(saveData.Name, new List<IBuilding>());

            foreach (var decorationSaveData in saveData.Decorations)
            {
                var prefab = (SimpleBuilding) GetPrefabByName(decorationSaveData.Name);
                
                if(prefab == null)
                    continue;

                var building = InstanciateBuilding(prefab.gameObject, saveData.Name, decorationSaveData.Position.ToVector3());
                building.gameObject.transform.SetParent(transform);
                building.gameObject.SetActive(false);
                _decorations[saveData.Name].Add(building);
            }

            foreach (var userBuildingSaveData in saveData.UserBuildings)
            {
                var prefab = (UserBuilding) GetPrefabByName(userBuildingSaveData.Name);
                
                if(prefab == null)
                    continue;

                var building = InstanciateBuilding(prefab.gameObject, saveData.Name, userBuildingSaveData.Position.ToVector3());
                building.gameObject.transform.SetParent(transform);
                building.gameObject.SetActive(false);
                _userBuildings[saveData.Name].Add(building);
            }
          
        }
        
        /// <summary>
        /// Instantiates at the origin and then writes the saved position to IsoObject. The prefab
        /// must carry an IBuilding component, and the location comes from LocationsList by name.
        /// </summary>
        private IBuilding InstanciateBuilding(GameObject prefab, string locationName, Vector3 position)
        {
            var buildingInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            var building = buildingInstance.GetComponent<IBuilding>();
            building.IsoObject.position = position;
            building.SetLocation(LocationsList.GetByName(locationName));
            return building;
        }

        /// <summary>
        /// Run after the OnLoadComplete calls. It makes four passes: missing available buildings,
        /// wonders, upgrade progress, then passive income. Locations that were never loaded are
        /// skipped in every pass.
        /// </summary>
        public void ActivateBuildings(OnlineSaveData save)
        {
            var saveLocations = save.Locations;
            
            foreach (var location in LocationsList.Locations.Array)
            {
                if(!_userBuildings.ContainsKey(location.Name))
                    continue;
                
                foreach (var simpleBuilding in location.AvailableBuildings.Buildings.Array)
                {
                    // A building already in this location's buildings or decorations is not
                    // duplicated. Only missing ones are created, at _outOfField.
                    if (GetBuildingByName(location.Name, simpleBuilding.Name) == null)
                    {
                        var buildingInstance =
                            InstanciateBuilding(simpleBuilding.gameObject, location.Name, _outOfField);
                        buildingInstance.gameObject.transform.SetParent(transform);
                        buildingInstance.gameObject.SetActive(false);

                        _userBuildings[location.Name].Add(buildingInstance);
                    }
                }
            }
            
            //wonders
            foreach (var wonder in WondersList.Buildings.Array)
            {
                // An empty location searches every location, so a wonder saved anywhere is reused
                // rather than created again.
                var mBuilding = GetBuildingByName("", wonder.Name);

                if (mBuilding == null)
                {
                    // New wonders are filed under the last location in the list that the save
                    // loaded. This needs at least one loaded location.
                    var last = LocationsList.Locations.Array.Last(location => _userBuildings.ContainsKey(location.Name));
                    
                    var buildingInstance = InstanciateBuilding(wonder.gameObject, last.Name, _outOfField);
                    buildingInstance.gameObject.transform.SetParent(transform);
                    buildingInstance.gameObject.SetActive(false);

                    _userBuildings[last.Name].Add(buildingInstance);
                    _wonders.Add(buildingInstance as WonderBuilding);
                }
                else
                {
                    _wonders.Add(mBuilding as WonderBuilding);
                }
            }

            // Every instance in a loaded location is cast to UserBuilding, including wonders and
            // the buildings added above. Save data is matched by the first equal name, so two
            // instances with the same name get the same entry.
            foreach (var saveLocation in saveLocations)
            {
                var name = saveLocation.Name;

                if (!_userBuildings.ContainsKey(name))
                    continue;
                
                foreach (var building in _userBuildings[name])
                {
                    var userBuilding = (UserBuilding) building;
                    var userBuildingSaveData = Array.Find(saveLocation.UserBuildings,
                        b => string.Equals(b.Name, building.Name));

                    if (userBuildingSaveData == null)
                    {
                        // No save entry means a fresh building: level 0, no upgrade running, and
                        // both dates set to now.
                        userBuilding.UpgradeComponent.SetProgress(0, false, DateTime.UtcNow, DateTime.UtcNow, 0, false);
                        continue;
                    }
                    
                    
                    // An empty string becomes DateTime.MinValue. Other strings, such as the
                    // round-trip "O" form Field writes, are parsed and converted to UTC.
                    var dateStart = string.IsNullOrEmpty(userBuildingSaveData.UpgradeStartDate) ? DateTime.MinValue : DateTime.Parse(userBuildingSaveData.UpgradeStartDate).ToUniversalTime();
                    var dateEnd = string.IsNullOrEmpty(userBuildingSaveData.UpgradeEndDate) ? DateTime.MinValue : DateTime.Parse(userBuildingSaveData.UpgradeEndDate).ToUniversalTime();

                    userBuilding.UpgradeComponent.SetProgress(userBuildingSaveData.Level,
                        userBuildingSaveData.UpgradeInProgress,
                        dateStart, dateEnd, userBuildingSaveData.UpgradeLevels, userBuildingSaveData.X2Speed);
                }
            }
            
            //passive income
            foreach (var saveLocation in saveLocations)
            {
                var name = saveLocation.Name;

                if (!_userBuildings.ContainsKey(name))
                    continue;
                
                foreach (var building in _userBuildings[name])
                {
                    var userBuilding = (UserBuilding) building;
                    var userBuildingSaveData = Array.Find(saveLocation.UserBuildings,
                        b => string.Equals(b.Name, building.Name));

                    // Only passive-income buildings get timer state. The others are left
                    // unchanged.
                    if (userBuilding.BonusType == Enums.BonusType.PassiveIncome)
                    {
                        if (userBuildingSaveData == null)
                        {
                            // Without save data, the coin timer starts now with an empty pool.
                            userBuilding.PassiveComponent.SetProgress(DateTime.UtcNow, 0);
                        }
                        else
                        {
                            // A missing start time also falls back to now, while the saved
                            // CoinsPool is kept.
                            var startTime = string.IsNullOrEmpty(userBuildingSaveData.CoinsWaitingStartTime)
                                ? DateTime.UtcNow
                                : DateTime.Parse(userBuildingSaveData.CoinsWaitingStartTime).ToUniversalTime();

                            var coins = userBuildingSaveData.CoinsPool;
                            
                            userBuilding.PassiveComponent.SetProgress(startTime, coins);
                        }
                    }
                }
            }
            
        }


        /// <summary>
        /// Hides the building and reparents it here. It stays in its location list, so it is still
        /// part of the pool.
        /// </summary>
        public void ReturnBuilding(IBuilding building)
        {
            building.gameObject.transform.SetParent(transform);
            building.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns a new list with user buildings first, then decorations. An unknown location
        /// gives an empty list. The instances themselves are shared.
        /// </summary>
        public List<IBuilding> GetBuildingsByLocation(string location)
        {
            var results = new List<IBuilding>();

            if (_userBuildings.ContainsKey(location))
            {
                foreach (var building in _userBuildings[location])
                {
                    results.Add(building);
                }
            }
            
            if (_decorations.ContainsKey(location))
            {
                foreach (var decoration in _decorations[location])
                {
                    results.Add(decoration);
                }
            }

            return results;
        }
        
        public List<UserBuilding> GetUserBuildingsByLocation(string location)
        {
            var results = new List<UserBuilding>();

            if (_userBuildings.ContainsKey(location))
            {
                foreach (var building in _userBuildings[location])
                {
                    results.Add((UserBuilding) building);
                }
            }
            
            return results;
        }
        
        public List<UserBuilding> GetAllUserBuildgins()
        {
            var results = new List<UserBuilding>();

            foreach (var pair in _userBuildings)
            {
                foreach (var building in pair.Value)
                {
                    results.Add((UserBuilding) building);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the first instance whose Name equals buildingName. With a null or empty location
        /// it searches every location, user buildings before decorations; otherwise it searches
        /// only that location. Returns null if nothing matches.
        /// </summary>
        public IBuilding GetBuildingByName(string location, string buildingName)
        {

            if (string.IsNullOrEmpty(location))
            {
                //iterate user buildings
                foreach (var pair in _userBuildings)
                {
                    foreach (var building in pair.Value)
                    {
                        if(string.Equals(building.Name, buildingName))
                            return building;
                    }
                }
                
                //iterate decorations
                foreach (var pair in _decorations)
                {
                    foreach (var decoration in pair.Value)
                    {
                        if(string.Equals(decoration.Name, buildingName))
                            return decoration;
                    }
                }
            }
            else
            {
                //iterate user buildings
                if (_userBuildings.ContainsKey(location))
                    foreach (var building in _userBuildings[location])
                    {
                        if(string.Equals(building.Name, buildingName))
                            return building;
                    }
                
                if(_decorations.ContainsKey(location))
                    foreach (var decoration in _decorations[location])
                    {
                        if(string.Equals(decoration.Name, buildingName))
                            return decoration;
                    }
            }

            return null;
        }
        
        /// <summary>
        /// Linear search where the first name match wins, so a later prefab with the same name is
        /// never returned. Returns null when no prefab matches.
        /// </summary>
        public IBuilding GetPrefabByName(string buildingName)
        {
            foreach (var building in AllBuildings)
            {
                if (string.Equals(building.Name, buildingName))
                    return building;
            }

            return null;
        }

        /// <summary>
        /// Moves a user building's entry using building.Location as the old key, so this must run
        /// before the building's location changes, as Field.SetTileObject does. A decoration is not
        /// in _userBuildings, so Remove fails and nothing moves. Both location names must be loaded
        /// keys, or the indexer throws.
        /// </summary>
        public void ChangeBuildingLocation(IBuilding building, string newLocation)
        {
            if (string.Equals(building.Location.Name, newLocation))
                return;

            //remove
            var wasRemoved = _userBuildings[building.Location.Name].Remove(building);

            if (wasRemoved)
            {
                _userBuildings[newLocation].Add(building);
            }
        }

        /// <summary>
        /// Weighted pick: each eligible wonder fills as many slots as its weight (ChanceMultiply
        /// when ignoreMaxLvl is set, otherwise ChanceCount), and one slot is drawn. fromAllList
        /// skips the lock check. Example: weights 3 and 1 give four slots, so the first wonder wins
        /// 3 times in 4.
        /// </summary>
        public WonderBuilding GetRandomWonder(bool fromAllList = false, bool ignoreMaxLvl = false)
        {
            var buildingsForRoll = new List<WonderBuilding>();
            
            foreach (var wonderBuilding in _wonders)
            {
                var count = ignoreMaxLvl ? wonderBuilding.ChanceMultiply : wonderBuilding.ChanceCount;
                
                if (fromAllList)
                {
                    for (var i = 0; i < count; i++)
                    {
                        buildingsForRoll.Add(wonderBuilding);
                    }
                    continue;
                }

                if (wonderBuilding.LockToLocation == null)
                {
                    for (var i = 0; i < count; i++)
                    {
                        buildingsForRoll.Add(wonderBuilding);
                    }
                }
                else
                {
                    if (wonderBuilding.LockToLocation.Unlocked)
                    {
                        for (var i = 0; i < count; i++)
                        {
                            buildingsForRoll.Add(wonderBuilding);
                        }
                    }
                   
                }
               
            }

            if (buildingsForRoll.Count == 0)
            {
                Debug.LogWarning("Not have wonders");
                return null;
            }

            var roll = UnityEngine.Random.Range(0, buildingsForRoll.Count);
            
            return buildingsForRoll[roll];

        }
        
        /// <summary>
        /// Returns the live list, so changes made by callers affect later rolls.
        /// </summary>
        public List<WonderBuilding> GetAllWonders()
        {
            return _wonders;
        }

        /// <summary>
        /// Wonders need no separate pass because they are also in _userBuildings. Unity destroys
        /// objects at the end of the frame, and Init then rebuilds empty state.
        /// </summary>
        public void DeleteAll()
        {
            foreach (var pair in _userBuildings)
            {
                foreach (var building in pair.Value)
                {
                    Destroy(building.gameObject);
                }
            }
            foreach (var pair in _decorations)
            {
                foreach (var building in pair.Value)
                {
                    Destroy(building.gameObject);
                }
            }

            Init();
        }
        

    }
}
