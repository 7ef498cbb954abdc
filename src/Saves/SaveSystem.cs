/*
 * Keeps the player's game state as one OnlineSaveData object in memory, and writes it as JSON to a
 * file, to ObscuredPrefs and through CloudService. At Start, per-location default saves are loaded
 * first. LoadAll then reads the save from the file, falls back to prefs and then to a generated
 * default, and pushes it into the score, gift, achievement, building and quest systems. Each save
 * calls PrepareSave, which builds a fresh object from the live systems plus player-only fields
 * copied from the last save, and that result becomes the new last save. Event handlers edit the
 * last save and trigger saves, and a clock triggers a full save every AutoSaveTime seconds.
 */
#region USINGS

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Achievements;
using Avatars;
using Cloud;
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using Facebook.Unity;
using Locations;
using Quests;
using Store;
using UI.iPhoneX;
using UnityDebug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Debug = UnityEngine.Debug;

#endregion

namespace Saves
{
    public class SaveSystem : PersistentSingleton<SaveSystem>
    {
        #region INSPECTOR FIELDS
        /// <summary>
        /// Set in the inspector or, when left empty, loaded from Resources in Awake;
        /// LoadDefaultSaves, LoadAll and GetDefaultSave all read its locations.
        /// </summary>
        public LocationsList LocationsList;
        /// <summary>
        /// Supplies the default avatar and display name for a generated save; loaded in Awake when
        /// not assigned.
        /// </summary>
        public OtherSettings Settings;
        #endregion

        #region FIELDS
        private const string LocationsListPath = "LocationsList";
        private const string WondersListPath = "Locations/Buildings_Wonders";
        private const string AchievementsListPath = "AchievementList";
        private const string OtherSettingsPath = "OtherSettings";
        private const string FreeAvatarsPath = "Avatars/FreeAvatars";
        /// <summary>
        /// Seconds between autosaves: the clock is advanced by Time.deltaTime, so its units are
        /// seconds.
        /// </summary>
        public const int AutoSaveTime = 300;
        /// <summary>
        /// Created in OnEnable and cleared in OnDisable; while it is null, Update stops ticking it,
        /// so no autosave fires.
        /// </summary>
        private Gamelogic.Extensions.Clock _autosaveTimer;
        private EventManager _eventManager;

        /// <summary>
        /// The save that PrepareSave copies player-only fields from and that each save replaces.
        /// LoadAll must set it before any save or event handler runs, since those read its fields
        /// directly.
        /// </summary>
        private OnlineSaveData _lastSave;
        /// <summary>
        /// Per-location saves from Resources, keyed by location name; LoadAll takes each location's
        /// Decorations from here, so this has to be filled first.
        /// </summary>
        private Dictionary<string, LocationSaveData> _defaultSaves;
        #endregion

        #region UNITY
        /// <summary>
        /// Fills missing inspector references before Start needs them, then marks every avatar in
        /// the free avatar list as seen.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if (LocationsList == null)
            {
                LocationsList = ResourceLoader.GetData<LocationsList>(LocationsListPath);
            }
            if (Settings == null)
            {
                Settings = ResourceLoader.GetData<OtherSettings>(OtherSettingsPath);
            }
            AvatarList freeAvatars = ResourceLoader.GetData<AvatarList>(FreeAvatarsPath);
            foreach (AvatarData avatar in freeAvatars.Avatars.Array)
            {
                avatar.SetAsSeen();
            }
        }

        /// <summary>
        /// Order matters: LoadAll reads _defaultSaves for decorations, so the defaults are loaded
        /// first.
        /// </summary>
        public void Start()
        {
            LoadDefaultSaves();
            LoadAll();
        }

        private void OnEnable()
        {
            // Cached so that OnDisable unsubscribes from the same manager instance.
            _eventManager = EventManager.Instance;
            _eventManager.AddListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
            _eventManager.AddListener<GiftActivatedEvent>(OnGiftActivated);
            _eventManager.AddListener<AvatarPurchaseEvent>(OnAvatarPurchased);
            _eventManager.AddListener<AvatarSelectEvent>(OnAvatarSelected);
            _eventManager.AddListener<DisplayNameChanged>(OnDisplayNameChanged);
            _eventManager.AddListener<ImprovementActivateEvent>(OnImprovementActivate);
            _eventManager.AddListener<VideoAdRewardEvent>(OnVideoAdRewarded);
            _eventManager.AddListener<GameOverEvent>(OnGameOver);
            _eventManager.AddListener<MyPrestigeRatingUpdated>(OnLeaderboardUpdated);
            _eventManager.AddListener<BuildingMoveEndEvent>(OnBuildingMoved);
            _eventManager.AddListener<X2BoosterUsed>(OnX2BoosterUsed);
            // Each enable starts a fresh clock counting down AutoSaveTime; AutoSave rearms it each
            // time it expires.
            _autosaveTimer = new Gamelogic.Extensions.Clock();
            _autosaveTimer.Reset(AutoSaveTime);
            _autosaveTimer.Unpause();
            _autosaveTimer.OnClockExpired += AutoSave;
        }

        private void OnDisable()
        {
            // Dropping the clock stops autosaves, because Update only ticks a non-null clock.
            _autosaveTimer = null;
            if (_eventManager != null)
            {
                _eventManager.RemoveListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
                _eventManager.RemoveListener<GiftActivatedEvent>(OnGiftActivated);
                _eventManager.RemoveListener<AvatarPurchaseEvent>(OnAvatarPurchased);
                _eventManager.RemoveListener<AvatarSelectEvent>(OnAvatarSelected);
                _eventManager.RemoveListener<DisplayNameChanged>(OnDisplayNameChanged);
                _eventManager.RemoveListener<ImprovementActivateEvent>(OnImprovementActivate);
                _eventManager.RemoveListener<VideoAdRewardEvent>(OnVideoAdRewarded);
                _eventManager.RemoveListener<GameOverEvent>(OnGameOver);
                _eventManager.RemoveListener<MyPrestigeRatingUpdated>(OnLeaderboardUpdated);
                _eventManager.RemoveListener<BuildingMoveEndEvent>(OnBuildingMoved);
                _eventManager.RemoveListener<X2BoosterUsed>(OnX2BoosterUsed);
            }
        }

        /// <summary>
        /// Losing focus writes only the local file, without the prefs or cloud steps of a full
        /// save.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                SaveOnlyToFile();
            }
        }

        private void AutoSave()
        {
            // Rearmed before saving, so the clock keeps running even if the save below throws.
            _autosaveTimer.Reset(AutoSaveTime);
            SaveToAllLocation();
        }

        private void Update()
        {
            if (_autosaveTimer != null)
            {
                _autosaveTimer.Update(Time.deltaTime);
            }
        }
        #endregion

        #region SAVE
        /// <summary>
        /// Full save: builds one snapshot, writes it to the file, prefs and cloud, then keeps it as
        /// the last save. A file error is only logged, so prefs and cloud still get the data;
        /// errors from the prefs or cloud steps are not caught here.
        /// </summary>
        public void SaveToAllLocation()
        {
            string savePath = GetSavePath();
            OnlineSaveData saveData = PrepareSave();
            try
            {
                SaveToTextFile(savePath, saveData);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            SaveToPrefs(saveData);
            // With a Facebook login and the autosave pref on, the save goes to the Facebook-linked
            // cloud record; in every other case it goes to the record without Facebook.
            if (FB.IsLoggedIn && ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, false))
            {
                CloudService.Instance.SendSaveToCloud(saveData, CloudService.NakamaSaveFbRecord);    
            }
            else
            {
                CloudService.Instance.SendSaveToCloud(saveData, CloudService.NakamaSaveWithoutFbRecord);
            }
            
            // Assigned last, so a throw in any step above leaves the previous last save in place.
            _lastSave = saveData;
        }

        /// <summary>
        /// PrepareSave sits inside the try, so a failure while building the snapshot is logged too
        /// and leaves _lastSave unchanged.
        /// </summary>
        public void SaveOnlyToFile()
        {
            var savePath = GetSavePath();
            try
            {
                var saveData = PrepareSave();
                SaveToTextFile(savePath, saveData);
                _lastSave = saveData;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Unlike the file-only save, exceptions from preparing or writing reach the caller.
        /// </summary>
        public void SaveOnlyToPrefs()
        {
            var saveData = PrepareSave();
            SaveToPrefs(saveData);
            _lastSave = saveData;
        }

        /// <summary>
        /// A Facebook login is needed in every case; force only skips the autosave-pref check. This
        /// path always uses the Facebook-linked record.
        /// </summary>
        public void SaveOnlyToCloud(bool force = false)
        {
            if (!FB.IsLoggedIn)
            {
                Debug.Log("save to cloud cancel: Facebook logged off");
                return;
            }
            
            if (!force && !ObscuredPrefs.GetBool(PrefNames.AutosaveEnabled, false))
            {
                Debug.Log("save to cloud cancel: Autosave turn off");
                return;
            }
            
            var saveData = PrepareSave();
            CloudService.Instance.SendSaveToCloud(saveData, CloudService.NakamaSaveFbRecord);
            _lastSave = saveData;
        }

        /// <summary>
        /// Starts from GetDefaultSave and overwrites its fields from the live systems and from
        /// _lastSave. String arrays are copied into new arrays, so later edits to _lastSave's
        /// arrays don't reach this snapshot. Location entries are objects copied by reference,
        /// though, so the per-location updates below also change _lastSave's entries.
        /// </summary>
        private OnlineSaveData PrepareSave()
        {
            var scoreSystem = ScoreSystem.Instance;
            var saveData = GetDefaultSave();
            saveData.DeviceId = ObscuredPrefs.GetString(PrefNames.NakamaUsedId);
            saveData.FacebookId = CloudService.FacebookId;
            saveData.PlayerDisplayName = _lastSave.PlayerDisplayName;
            saveData.SelectedAvatar = _lastSave.SelectedAvatar;
            // Times are stored as round-trip ISO 8601 strings through the "O" format.
            saveData.UpdatedAt = DateTime.UtcNow.ToString("O");
            saveData.Prestige = scoreSystem.AllCrowns;
            saveData.Gems = (int)scoreSystem.Gems;
            saveData.X2BoosterDurationSeconds = (double)scoreSystem.X2BoosterDurationSeconds;
            saveData.X2BoosterUseTime = scoreSystem.X2BoosterUseTime.ToString("O");
            saveData.NextWonderIndex = (int)scoreSystem.NextWonderIndex;
            saveData.FacebookRewardReceived = (bool)scoreSystem.FacebookRewardReceived;
            saveData.GiftsReceived = (int)DailyGiftsService.Instance.CurrentDay;
            saveData.GiftLastUseTime = DailyGiftsService.Instance.LastUseTime.ToString("O");
            saveData.GiftsStreak = (int)DailyGiftsService.Instance.GiftsStreak;
            saveData.MaxGiftsStreak = ObscuredPrefs.GetInt(PrefNames.MaxGiftsStreak, 0);
            saveData.PerfectStreakAchiev = ObscuredPrefs.GetInt(PrefNames.PerfectStreakAchiev, 0);
            saveData.AutocollectOff = _lastSave.AutocollectOff;
            saveData.Donated = _lastSave.Donated;
            saveData.Tutorials = _lastSave.Tutorials;
            saveData.RateGame = _lastSave.RateGame;
            saveData.TutorialScreens = new string[_lastSave.TutorialScreens.Length];
            Array.Copy(_lastSave.TutorialScreens, saveData.TutorialScreens, _lastSave.TutorialScreens.Length);
            saveData.VideoAdCount = _lastSave.VideoAdCount;
            saveData.TowerGamesCount = _lastSave.TowerGamesCount;
            saveData.LeaderboardTopResult = _lastSave.LeaderboardTopResult;
            saveData.LeaderboardCurrentResult = _lastSave.LeaderboardCurrentResult;
            saveData.Purchases = new string[_lastSave.Purchases.Length];
            Array.Copy(_lastSave.Purchases, saveData.Purchases, _lastSave.Purchases.Length);
            // A null Donates array is saved as an empty array.
            if (_lastSave.Donates != null)
            {
                saveData.Donates = new string[_lastSave.Donates.Length];
                Array.Copy(_lastSave.Donates, saveData.Donates, _lastSave.Donates.Length);
            }
            else
            {
                saveData.Donates = new string[0];
            }
            
            //wonders
            List<WonderBuilding> wonders = BuildingsPool.Instance.GetAllWonders();
            // The default-sized Wonders array is replaced by one entry for each wonder the pool
            // currently holds, with its unlocked upgrade count.
            saveData.Wonders = new WonderSaveData[wonders.Count];
            for (int i = 0; i < wonders.Count; i++)
            {
                saveData.Wonders[i] = new WonderSaveData
                {
                    Name = wonders[i].Name,
                    Upgrades = wonders[i].UpgradesUnlocked
                };
            }
            //achievements
            List<AbstractAchievement> achievements = AchievementSystem.Instance.ActiveAchievements;
            // Likewise, only active achievements are saved, each with its current level.
            saveData.Achievements = new AchievementSaveData[achievements.Count];
            for (int i = 0; i < achievements.Count; i++)
            {
                saveData.Achievements[i] = new AchievementSaveData
                {
                    Name = achievements[i].Data.SystemName,
                    Level = achievements[i].CurrentLevel
                };
            }
            //locations
            Field field = null;
            string currentLocationName = string.Empty;
            // Buildings and display name are refreshed only when the active scene is named
            // "Location" and the field has a location; otherwise every location keeps the
            // buildings held in _lastSave.
            bool isInLocation = string.Equals("Location", SceneManager.GetActiveScene().name);
            if (isInLocation)
            {
                field = Field.Instance;
                if (field != null && field.Location != null)
                {
                    currentLocationName = field.Location.Name;    
                }
            }
            // Sized from _lastSave rather than from the locations list, so the saved set of
            // locations follows the loaded save.
            saveData.Locations = new LocationSaveData[_lastSave.Locations.Length];
            Array.Copy(_lastSave.Locations, saveData.Locations, _lastSave.Locations.Length);
            for (int i = 0; i < _lastSave.Locations.Length; i++)
            {
                if (isInLocation && string.Equals(currentLocationName, saveData.Locations[i].Name))
                {
                    saveData.Locations[i].UserBuildings = field.GetUserBuildingsSaveData();
                    saveData.Locations[i].UserDisplayName = field.UserDisplayName;
                }
                saveData.Locations[i].Coins = scoreSystem.GetCoins(saveData.Locations[i].Name);
                saveData.Locations[i].Capital = scoreSystem.GetCapital(saveData.Locations[i].Name);
                saveData.Locations[i].BestScore = scoreSystem.GetBestScore(saveData.Locations[i].Name);
                // Decorations are not saved; LoadAll restores them from the default saves.
                saveData.Locations[i].Decorations = new SimpleBuildingSaveData[0];
                saveData.Locations[i].TowerBonusValue = scoreSystem.GetTowerBonusValue(saveData.Locations[i].Name);
                saveData.Locations[i].TowerBonusEndTime = scoreSystem.GetTowerBonusEndTime(saveData.Locations[i].Name).ToString("O");
                // Compresses the Improvements flags into (start, end) pairs of runs of true
                // values. A run starting at index 0 gets start -1, and a leading false gives the
                // pair -1,-1. Examples: [T,T,F,T,F] gives -1,1,3,3; [F,T,T] gives -1,-1,1,2; an
                // empty array gives -1,-1.
                List<int> rangesList = new List<int>();
                // lastTrueIndex holds where the current run of true values began; endNullRange is
                // true while inside such a run, and it starts true so that index 0 can open a run.
                int lastTrueIndex = -1;
                bool endNullRange = true;
                for (var j = 0; j < saveData.Locations[i].Improvements.Length; j++)
                {
                    if (endNullRange)
                    {
                        // A false ends the current run: record its start and its last index, j -
                        // 1.
                        if (!saveData.Locations[i].Improvements[j])
                        {
                            rangesList.Add(lastTrueIndex);
                            rangesList.Add(j - 1);
                            endNullRange = false;
                        }
                    }
                    else
                    {
                        // A true after falses opens a new run starting at j.
                        if (saveData.Locations[i].Improvements[j])
                        {
                            lastTrueIndex = j;
                            endNullRange = true;
                        }
                    }
                }
                // A run still open at the end reaches the last index.
                if (endNullRange)
                {
                    rangesList.Add(lastTrueIndex);
                    rangesList.Add(saveData.Locations[i].Improvements.Length - 1);
                }
                saveData.Locations[i].ImprovementsRanges = rangesList.ToArray();
            }
            //quests
            var completedQuests = new List<string>();
            // Only the names of completed quests are stored; QuestSystem.Init receives them back
            // on load.
            foreach (AbstractQuest quest in QuestSystem.Instance.AllQuests)
            {
                if (quest.Completed)
                {
                    completedQuests.Add(quest.Data.SystemName);
                }
            }
            saveData.Quests = completedQuests.ToArray();
            return saveData;
        }

        #endregion

        #region LOAD
        /// <summary>
        /// Loads one default LocationSaveData for each listed location, using the PhoneX variant
        /// when PhoneXDetecter reports one. For a location named Farm, the path is FarmDefault or
        /// FarmDefaultPhoneX. Names must be unique, since Dictionary.Add throws on a repeated key.
        /// </summary>
        private void LoadDefaultSaves()
        {
            _defaultSaves = new Dictionary<string, LocationSaveData>();
            foreach (LocationInfo locationInfo in LocationsList.Locations.Array)
            {
                var locationName = locationInfo.Name;
                var path = String.Format(PhoneXDetecter.IsIPhoneX() ? "{0}DefaultPhoneX" : "{0}Default", locationName);
                var save = LoadFromResources<LocationSaveData>(path);
                _defaultSaves.Add(locationName, save);
            }
        }

        /// <summary>
        /// Tries the file at GetSavePath, then the JSON in prefs, then a generated default save.
        /// The result is pushed out in a fixed order: scores and gifts, the two streak prefs,
        /// achievements, locations and buildings, wonders, then quests.
        /// </summary>
        public void LoadAll()
        {
            _lastSave = null;
            if (LocationsList == null)
            {
                LocationsList = ResourceLoader.GetData<LocationsList>(LocationsListPath);
            }
            string savePath = GetSavePath();
            UnityDebug.Log("Load from file");
            if (!TryLoadFromTextFile(savePath, out _lastSave))
            {
                // A file that exists but fails to load is reported as corrupted; a missing file
                // just falls through to prefs.
                if (File.Exists(savePath))
                {
                    UnityDebug.LogWarning("Save file corrupted");
                }
                UnityDebug.Log("Load from prefs");
                if (!TryLoadFromPrefs(out _lastSave))
                {
                    UnityDebug.Log("Load default save");
                    _lastSave = GetDefaultSave();
                }
            }
            ScoreSystem.Instance.Init(_lastSave);
            DailyGiftsService.Instance.Init(_lastSave);
            ObscuredPrefs.SetInt(PrefNames.MaxGiftsStreak, _lastSave.MaxGiftsStreak);
            ObscuredPrefs.SetInt(PrefNames.PerfectStreakAchiev, _lastSave.PerfectStreakAchiev);
            // Saved levels are applied after Init by matching SystemName; saved entries with no
            // active achievement are logged and skipped.
            AchievementSystem.Instance.Init();
            var achievements = AchievementSystem.Instance.ActiveAchievements;
            foreach (AchievementSaveData saveData in _lastSave.Achievements)
            {
                var achievement = achievements.Find((AbstractAchievement achievement) => string.Equals(saveData.Name, achievement.Data.SystemName));
                if (achievement == null)
                {
                    UnityDebug.LogErrorFormat("Not finded achievement: {0}", saveData.Name);
                    continue;
                }
                achievement.SetLevel(saveData.Level);
            }
            foreach (LocationSaveData saveData in _lastSave.Locations)
            {
                var locationInfo = LocationsList.GetByName(saveData.Name);
                // Decorations always come from the default save, which is why PrepareSave writes
                // them empty. A saved location name missing from the defaults throws
                // KeyNotFoundException.
                saveData.Decorations = _defaultSaves[saveData.Name].Decorations;
                // Rebuilds the flag array at the location's current improvement count, all false,
                // then sets every index covered by each (min, max) pair in ImprovementsRanges,
                // skipping negative indices. For five improvements, -1,1,3,3 gives [T,T,F,T,F].
                // Indices in the ranges must be below that count.
                if (locationInfo.Improvements == null)
                {
                    saveData.Improvements = new bool[0];
                }
                else
                {
                    saveData.Improvements = new bool[locationInfo.Improvements.Improvements.Length];
                    for (var i = 0; i < saveData.Improvements.Length; i++)
                    {
                        saveData.Improvements[i] = false;
                    }
                    for (var i = 0; i < saveData.ImprovementsRanges.Length; i += 2)
                    {
                        var min = saveData.ImprovementsRanges[i];
                        var max = saveData.ImprovementsRanges[i + 1];
                        for (var j = min; j <= max; j++)
                        {
                            if (j >= 0)
                            {
                                saveData.Improvements[j] = true;
                            }
                        }
                    }
                }
                // Each location goes to the pool only after its decorations and improvements are
                // rebuilt.
                BuildingsPool.Instance.OnLoadComplete(saveData);
            }
            // Activation runs after every location is loaded and before wonder upgrades are
            // applied.
            BuildingsPool.Instance.ActivateBuildings(_lastSave);
            var wonders = BuildingsPool.Instance.GetAllWonders();
            foreach (WonderSaveData saveData in _lastSave.Wonders)
            {
                // A saved wonder with no matching pool building is skipped silently.
                var wonder = wonders.Find((WonderBuilding building) => String.Equals(saveData.Name, building.Name));
                if (wonder == null)
                {
                    continue;
                }
                wonder.Init(saveData.Upgrades);
            }
            QuestSystem.Instance.Init(_lastSave.Quests);
        }

        #endregion

        #region SAVE DEFAULT
        /// <summary>
        /// Builds a blank save with one entry per listed location (empty display name), per
        /// achievement (level 0) and per building in the wonders list (0 upgrades). It also sets
        /// the default avatar and display name from Settings; other fields keep OnlineSaveData's
        /// own defaults.
        /// </summary>
        private OnlineSaveData GetDefaultSave()
        {
            var achievementList = ResourceLoader.GetData<AchievementList>(AchievementsListPath);
            var buildingsList = ResourceLoader.GetData<BuildingsList>(WondersListPath);
            var save = new OnlineSaveData
            {
                Locations = new LocationSaveData[LocationsList.Locations.Length],
                Achievements = new AchievementSaveData[achievementList.Achievements.Length],
                Wonders = new WonderSaveData[buildingsList.Buildings.Length],
                SelectedAvatar = Settings.DefaultAvatar,
                PlayerDisplayName = Settings.DefaultDisplayName
            };
            for (int i = 0; i < LocationsList.Locations.Length; i++)
            {
                LocationInfo locationInfo = LocationsList.Locations[i];
                save.Locations[i] = new LocationSaveData
                {
                    Name = locationInfo.Name,
                    UserDisplayName = string.Empty
                };
            }
            for (int i = 0; i < achievementList.Achievements.Length; i++)
            {
                AchievementData achievementData = achievementList.Achievements[i];
                save.Achievements[i] = new AchievementSaveData
                {
                    Name = achievementData.SystemName,
                    Level = 0
                };
            }
            for (int i = 0; i < buildingsList.Buildings.Length; i++)
            {
                SimpleBuilding building = buildingsList.Buildings[i];
                save.Wonders[i] = new WonderSaveData
                {
                    Name = building.Name,
                    Upgrades = 0
                };
            }
            return save;
        }
        #endregion
        
        #region GET/SET
        /// <summary>
        /// Returns the live object, not a copy, so a caller's changes reach the next save.
        /// </summary>
        public OnlineSaveData GetLastSave()
        {
            return _lastSave;
        }

        /// <summary>
        /// Replaces the in-memory save, then writes prefs before the file; a prefs failure skips
        /// the file write, and either failure is only logged. Nothing is sent to the cloud.
        /// </summary>
        public void SetLastSave(OnlineSaveData save)
        {
            _lastSave = save;
            var savePath = GetSavePath();
            try
            {
                SaveToPrefs(save);
                SaveToTextFile(savePath, save);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        #endregion

        #region SERIALIZE
        /// <summary>
        /// ObscuredPrefs.Save writes the stored value out right away instead of waiting.
        /// </summary>
        private static void SaveToPrefs(OnlineSaveData saveData)
        {
            string json = JsonUtility.ToJson(saveData);
            ObscuredPrefs.SetString(PrefNames.SaveData, json);
            ObscuredPrefs.Save();
        }

        /// <summary>
        /// Editor and debug builds write through File.CreateText, pretty-printed only in the
        /// editor; release builds use File.WriteAllText. Both replace any existing file.
        /// </summary>
        private static void SaveToTextFile(string savePath, OnlineSaveData saveData)
        {
            if (Application.isEditor || Debug.isDebugBuild)
            {
                string json = JsonUtility.ToJson(saveData, Application.isEditor);
                StreamWriter writer = File.CreateText(savePath);
                writer.Write(json);
                writer.Close();
            }
            else
            {
                string json = JsonUtility.ToJson(saveData);
                File.WriteAllText(savePath, json);
            }
        }

        /// <summary>
        /// A missing file returns false without logging; read or parse errors are logged and also
        /// return false.
        /// </summary>
        private static bool TryLoadFromTextFile(string savePath, out OnlineSaveData save)
        {
            if (!File.Exists(savePath))
            {
                save = null;
                return false;
            }
            try
            {
                string json = File.ReadAllText(savePath, Encoding.UTF8);
                save = JsonUtility.FromJson<OnlineSaveData>(json);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                save = null;
                return false;
            }
        }

        /// <summary>
        /// An empty or absent prefs entry counts as no save.
        /// </summary>
        private static bool TryLoadFromPrefs(out OnlineSaveData save)
        {
            string json = ObscuredPrefs.GetString(PrefNames.SaveData, string.Empty);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    save = JsonUtility.FromJson<OnlineSaveData>(json);
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    save = null;
                    return false;
                }   
            }
            save = null;
            return false;
        }

        /// <summary>
        /// The TextAsset must exist at the path: Resources.Load returns null for a missing asset,
        /// and reading text from it would throw.
        /// </summary>
        private static T LoadFromResources<T>(string savePath)
        {
            var json = Resources.Load<TextAsset>(savePath).text;
            return JsonUtility.FromJson<T>(json);
        }


        /// <summary>
        /// Editor and debug builds use Save.json and release builds use file.sv, both under
        /// persistentDataPath, so the two kinds of build keep separate files.
        /// </summary>
        private static string GetSavePath()
        {
            return Application.isEditor || Debug.isDebugBuild ? String.Format("{0}/Save.json", Application.persistentDataPath) : String.Format("{0}/file.sv", Application.persistentDataPath);
        }

        /// <summary>
        /// Removes only the save file; the prefs copy and _lastSave are left as they are, so the
        /// next LoadAll falls back to prefs.
        /// </summary>
        public void DeleteAll()
        {
            var savePath = GetSavePath();
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }
        #endregion

        #region EVENT

        /// <summary>
        /// Each activated gift triggers a full save.
        /// </summary>
        private void OnGiftActivated(GiftActivatedEvent e)
        {
            SaveToAllLocation();
        }

        /// <summary>
        /// Marks the player as a donor and adds the item name to Purchases once. In Donates, an
        /// existing entry gets its count raised and a new transaction; otherwise a new entry starts
        /// with count 1. Each transaction string joins the transaction id and the UTC time in "O"
        /// format with a backslash and a slash. The handler ends with a full save.
        /// </summary>
        private void OnPurchaseSuccess(PurchaseSuccessEvent e)
        {
            _lastSave.Donated = true;
            if (Array.FindIndex(_lastSave.Purchases, (string s) => string.Equals(s, e.Item.SystemName)) < 0)
            {
                var purchases = new string[_lastSave.Purchases.Length + 1];
                Array.Copy(_lastSave.Purchases, purchases, _lastSave.Purchases.Length);
                purchases[purchases.Length - 1] = e.Item.SystemName;
                _lastSave.Purchases = purchases;
            }
            List<PurchaseData> donatesData = _lastSave.GetPurchases();
            int existDonateDataIndex = donatesData.FindIndex((PurchaseData data) => data.ItemName.Equals(e.Item.SystemName));
            if (existDonateDataIndex >= 0)
            {
                donatesData[existDonateDataIndex].Count++;
                donatesData[existDonateDataIndex].Transactions.Add(String.Format("{0}\\/{1:O}", e.TransactionId, DateTime.UtcNow));
            }
            else
            {
                var donateData = new PurchaseData();
                donateData.ItemName = e.Item.SystemName;
                donateData.Count = 1;
                donateData.Transactions = new List<String>() {{String.Format("{0}\\/{1:O}", e.TransactionId, DateTime.UtcNow)}};
                donatesData.Add(donateData);
            }
            _lastSave.Donates = OnlineSaveData.SerializeDonates(donatesData);
            SaveToAllLocation();
        }

        private void OnAvatarSelected(AvatarSelectEvent e)
        {
            _lastSave.SelectedAvatar = e.AvatarData.SystemName;
            SaveToAllLocation();
        }

        /// <summary>
        /// Appends the avatar name to Purchases, then does a full save.
        /// </summary>
        private void OnAvatarPurchased(AvatarPurchaseEvent e)
        {
            var purchases = new string[_lastSave.Purchases.Length + 1];
            Array.Copy(_lastSave.Purchases, purchases, _lastSave.Purchases.Length);
            purchases[purchases.Length - 1] = e.AvatarData.SystemName;
            _lastSave.Purchases = purchases;
            SaveToAllLocation();
        }

        /// <summary>
        /// Empty names are ignored; otherwise the name is stored, a plain PlayerPrefs flag records
        /// the change, and a full save runs.
        /// </summary>
        private void OnDisplayNameChanged(DisplayNameChanged e)
        {
            if (string.IsNullOrEmpty(e.NewName))
            {
                return;
            }
            _lastSave.PlayerDisplayName = e.NewName;
            PlayerPrefs.SetInt(PrefNames.DisplayNameChanged, 1);
            SaveToAllLocation();
        }

        /// <summary>
        /// Marks the improvement in _lastSave's location entry, which PrepareSave then encodes into
        /// ranges; only the file is written.
        /// </summary>
        private void OnImprovementActivate(ImprovementActivateEvent e)
        {
            var locationIndex = Array.FindIndex(_lastSave.Locations, (LocationSaveData data) => String.Equals(e.Location.Name, data.Name));
            _lastSave.Locations[locationIndex].Improvements[e.Improvement.Index] = true;
            SaveOnlyToFile();
        }

        /// <summary>
        /// Counted in memory only; the next save of any kind stores it.
        /// </summary>
        private void OnVideoAdRewarded(VideoAdRewardEvent e)
        {
            _lastSave.VideoAdCount++;
        }

        /// <summary>
        /// A game that ended after a continue is not counted, but a full save always runs.
        /// </summary>
        private void OnGameOver(GameOverEvent e)
        {
            if (!e.ContinueUsed)
            {
                _lastSave.TowerGamesCount++;
            }
            SaveToAllLocation();
        }

        /// <summary>
        /// The top result only moves to a positive place lower than the stored one, while the
        /// current result takes any reported place; nothing is saved here.
        /// </summary>
        private void OnLeaderboardUpdated(MyPrestigeRatingUpdated e)
        {
            if (e.Me != null)
            {
                if (e.Me.Place > 0 && e.Me.Place < _lastSave.LeaderboardTopResult)
                {
                    _lastSave.LeaderboardTopResult = (int)e.Me.Place;
                }
                _lastSave.LeaderboardCurrentResult = (int)e.Me.Place;
            }
        }

        /// <summary>
        /// Building moves and booster use each trigger a full save.
        /// </summary>
        private void OnBuildingMoved(BuildingMoveEndEvent e)
        {
            SaveToAllLocation();
        }

        private void OnX2BoosterUsed(X2BoosterUsed e)
        {
            SaveToAllLocation();
        }
        #endregion
    }
}
