/*
 * Holds shared game state (simulate flag, current location, building parameters) in a persistent
 * singleton and starts the game's other persistent singleton systems. Awake caps the frame rate,
 * loads building parameters if none are assigned, and calls Init unless SimulateMode is set. Init
 * activates each system's GameObject, precaches resources, then records those objects in _systems.
 * ResetGameWithSave hands a save to SaveSystem and runs PrepareToRestart, which clears buildings,
 * improvements and per-location pref keys, destroys every recorded system, the main UI and this
 * object, sets a flag and loads MainMenu. The teardown depends on Init having filled _systems
 * first.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Cloud;
using Gamelogic.Extensions;
using Locations;
using Saves;
using UI;
using UI.LocationTabs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

public class DataShareSystem : PersistentSingleton<DataShareSystem>
{
    /// <summary>
    /// When true, Awake skips Init, so no systems are activated or recorded, and PrepareToRestart
    /// then destroys only the main UI and this object.
    /// </summary>
    public bool SimulateMode;
    public LocationInfo CurrentLocation;
    /// <summary>
    /// Loaded from resources in Awake only when still null, so a value assigned before Awake is
    /// kept.
    /// </summary>
    public BuildingParams BuidingParameters;

    /// <summary>
    /// Resource path used by Awake when BuidingParameters has not been assigned.
    /// </summary>
    private const string BuidingParametersPath = "/BuidingParams";

    /// <summary>
    /// Filled only by Init and read by PrepareToRestart, which destroys each entry; each Init call
    /// appends, so a second call records every object twice.
    /// </summary>
    private List<GameObject> _systems = new List<GameObject>();

    public override void Awake()
    {
        base.Awake();
        
        // Caps the whole application at 60 frames per second.
        Application.targetFrameRate = 60;
        
        if (BuidingParameters == null)
        {
            BuidingParameters = ResourceLoader.GetData<BuildingParams>(BuidingParametersPath);
        }

        if (!SimulateMode)
        {
            Init();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Runs on resume only, when pause is false, forcing all canvases to update so the UI is
        // current when the app returns.
        if (!pause)
        {
            Canvas.ForceUpdateCanvases();
        }
    }

    /// <summary>
    /// Activating a GameObject runs its components' Awake and OnEnable on first activation, so this
    /// order is the startup order: EventManager first, PassiveCheckService last.
    /// </summary>
    public void Init()
    {
        PersistentSingleton<EventManager>.Instance.gameObject.SetActive(true);
        PersistentSingleton<ScoreSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<BuildingsPool>.Instance.gameObject.SetActive(true);
        PersistentSingleton<SaveSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<SceneSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Store.DailyGiftsService>.Instance.gameObject.SetActive(true);
        PersistentSingleton<ModificatorSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Achievements.AchievementSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<AnalyticsSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<CloudService>.Instance.gameObject.SetActive(true);
        PersistentSingleton<WonderPopupObserver>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Quests.QuestSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Tutorials.TutorialsObserver>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Ads.AdService>.Instance.gameObject.SetActive(true);
        PersistentSingleton<RateGameObserver>.Instance.gameObject.SetActive(true);
        PersistentSingleton<CityObserver>.Instance.gameObject.SetActive(true);
        PersistentSingleton<ImprovementsSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Avatars.SecretAvatarsObserver>.Instance.gameObject.SetActive(true);
        PersistentSingleton<IapManager>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Sound.MusicPlayer>.Instance.gameObject.SetActive(true);
        PersistentSingleton<Sound.SoundSystem>.Instance.gameObject.SetActive(true);
        PersistentSingleton<PassiveCheckService>.Instance.gameObject.SetActive(true);
        // Precaching runs only after every system above is active.
        PersistentSingleton<ResourceLoader>.Instance.PrecacheAll();

        // Records the objects for PrepareToRestart to destroy; the list also holds
        // CountryDetector's object, which Init does not activate here.
        _systems.Add(PersistentSingleton<PassiveCheckService>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Sound.MusicPlayer>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Sound.SoundSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<IapManager>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Avatars.SecretAvatarsObserver>.Instance.gameObject);
        _systems.Add(PersistentSingleton<ImprovementsSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<CityObserver>.Instance.gameObject);
        _systems.Add(PersistentSingleton<RateGameObserver>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Ads.AdService>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Tutorials.TutorialsObserver>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Quests.QuestSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<WonderPopupObserver>.Instance.gameObject);
        _systems.Add(PersistentSingleton<CloudService>.Instance.gameObject);
        _systems.Add(PersistentSingleton<AnalyticsSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Achievements.AchievementSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<Store.DailyGiftsService>.Instance.gameObject);
        _systems.Add(PersistentSingleton<SceneSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<SaveSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<BuildingsPool>.Instance.gameObject);
        _systems.Add(PersistentSingleton<ScoreSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<ModificatorSystem>.Instance.gameObject);
        _systems.Add(PersistentSingleton<CountryDetector>.Instance.gameObject);
        _systems.Add(PersistentSingleton<EventManager>.Instance.gameObject);
    }

    /// <summary>
    /// The save goes to SaveSystem before PrepareToRestart, which destroys SaveSystem's GameObject.
    /// </summary>
    public void ResetGameWithSave(OnlineSaveData saveData)
    {
        PersistentSingleton<SaveSystem>.Instance.SetLastSave(saveData);
        PrepareToRestart();
    }
    
    private void PrepareToRestart()
    {
        // The loading screen comes up before pools are emptied and objects are destroyed.
        PersistentSingleton<MainUiSystem>.Instance.ShowLoadingScreen();
        PersistentSingleton<BuildingsPool>.Instance.DeleteAll();
        PersistentSingleton<ImprovementsSystem>.Instance.DeleteAll();

        // Starts with the two gem keys; the loop below adds the per-location keys.
        var keysToRemove = new List<string>
        {
            PrefNames.GemsSink,
            PrefNames.GemsSource
        };

        // Every location in the LocationsList resource has its improvements' caches reset and its
        // keys queued for deletion.
        var locations = ResourceLoader.GetData<LocationsList>("LocationsList").Locations.Array;

        foreach (var location in locations)
        {
            foreach (var improvementData in location.Improvements.Improvements)
            {
                improvementData.ResetCache();
            }

            keysToRemove.Add(PrefNames.CrownsByLocation(location.Name));
            // These keys are built from the current UTC time, so only the tower-top keys PrefNames
            // derives for that time are deleted.
            keysToRemove.Add(PrefNames.MaxReachedTowerTop(location.Name, DateTime.UtcNow));
            keysToRemove.Add(PrefNames.MaxSendedTowerTop(location.Name, DateTime.UtcNow));
            keysToRemove.Add(PrefNames.CrownsByLocation(location.Name));
        }

        foreach (var key in keysToRemove)
        {
            ObscuredPrefs.DeleteKey(key);
        }

        // LocationUiSystem is destroyed only when a current location exists and its name is
        // exactly "Location"; the static string.Equals compare is ordinal and case-sensitive.
        if(CurrentLocation != null && string.Equals(CurrentLocation.Name, "Location"))
        {
            Destroy(Singleton<LocationUiSystem>.Instance.gameObject);
        }

        // Unity defers Destroy until the end of the frame, so these objects still exist while the
        // rest of this method runs.
        foreach (var system in _systems)
        {
            Destroy(system);
        }
        
        Destroy(PersistentSingleton<MainUiSystem>.Instance.gameObject);
        // This singleton is destroyed as well, so _systems and CurrentLocation go with it.
        Destroy(gameObject);
        
        // The flag is stored before the scene changes, for code in MainMenu to read.
        ObscuredPrefs.SetBool(PrefNames.ShowSuccessAfterLoad, true);
        // LoadScene with no mode argument loads in single mode, replacing every open scene.
        SceneManager.LoadScene("MainMenu");
    }
}
