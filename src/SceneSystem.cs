/*
 * Drives scene changes for a persistent object. ChangeScene saves and starts an async load that is
 * held back from activating until loading is done and, when leaving the Location scene, buildings
 * are returned to the pool. Activation fires OnActiveSceneChanged, which sets up the location or
 * menu UI, clears the pending load and raises a scene-loaded event. _async doubles as the busy
 * flag, so only one load runs at a time.
 */
using System;
using System.Collections;
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using Locations;
using Saves;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

public class SceneSystem : PersistentSingleton<SceneSystem>
{
    public const string MainUiSceneName = "MainMenu";
    public const string LocationSceneName = "Location";
    public const string TowerSceneName = "Tower";

    private AsyncOperation _async;
    private Scene _currentScene;
    /// <summary>
    /// Tab set by LoadLocation; None means no tab is opened once Location loads. It keeps its value
    /// until the next LoadLocation call.
    /// </summary>
    private Enums.MenuTabs _showTabAfterLoading;

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode)
    {
    }

    /// <summary>
    /// Runs once the new scene activates. The Location setup reads CurrentLocation, which
    /// LoadLocation stored before the load started.
    /// </summary>
    private void OnActiveSceneChanged(Scene prevScene, Scene nextScene)
    {
        PersistentSingleton<MainUiSystem>.Instance.HideSpinner();
        if (string.Equals(nextScene.name, LocationSceneName))
        {
            PersistentSingleton<Ads.AdService>.Instance.HideBanner();
            PersistentSingleton<ImprovementsSystem>.Instance.ChangeLocation(PersistentSingleton<DataShareSystem>.Instance.CurrentLocation);
            Gamelogic.Extensions.Singleton<Field>.Instance.Load(PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name);

            if (_showTabAfterLoading != Enums.MenuTabs.None)
            {
                // Waits 0.3 seconds before switching the tab.
                StartCoroutine(ShowLocationTab(0.3f, _showTabAfterLoading));
            }
        }

        if (string.Equals(nextScene.name, MainUiSceneName))
        {
            PersistentSingleton<Ads.AdService>.Instance.HideBanner();
            PersistentSingleton<MainUiSystem>.Instance.ShowScreen(Enums.MenuScreens.Locations, Enums.Direction.Left);
        }
        else
        {
            PersistentSingleton<MainUiSystem>.Instance.HideAll();
        }

        _currentScene = nextScene;
        // Clearing _async here is what lets ChangeScene accept the next request.
        _async = null;
        PersistentSingleton<EventManager>.Instance.TriggerEvent(new SceneLoadedEvent(_currentScene.name));
    }

    private IEnumerator ShowLocationTab(float delay, Enums.MenuTabs tab)
    {
        yield return new WaitForSeconds(delay);
        Gamelogic.Extensions.Singleton<LocationTabsSystem>.Instance.CurrentTab = _showTabAfterLoading;
    }

    public void ChangeScene(string nextScene)
    {
        // While a load is pending, a new request is only logged and dropped.
        if (_async != null)
        {
            Debug.LogFormat( "Error on loading {0}, async in progress: {1}", nextScene, _async.progress);
            return;
        }

        PersistentSingleton<MainUiSystem>.Instance.ShowSpinner();
        // A failed save is logged but does not stop the scene change.
        try
        {
            PersistentSingleton<SaveSystem>.Instance.SaveToAllLocation();
        }
        catch (Exception _e)
        {
            Debug.LogError(_e);
        }
        StartCoroutine(LoadAsync(nextScene));
    }

    private IEnumerator LoadAsync(string nextScene)
    {

        _async = SceneManager.LoadSceneAsync(nextScene);
        _async.priority = 0;
        // With activation off, Unity stops progress at 0.9, so the wait below ends when loading is
        // finished but the old scene is still active.
        _async.allowSceneActivation = false;

        yield return new WaitUntil(() => _async.progress >= 0.9f);

        if (string.Equals(_currentScene.name, LocationSceneName))
        {
            if (string.Equals(nextScene, TowerSceneName))
            {
                // The screenshot is taken at end of frame so the rendered frame is complete. It is
                // then shown on EmptyScreen, placed first among its siblings.
                yield return new WaitForEndOfFrame();
                var texture = TweenHelper.TakeScreenshoot();
                var emptyScreen = PersistentSingleton<MainUiSystem>.Instance.EmptyScreen;
                emptyScreen.GetComponent<RawImage>().texture = texture;
                emptyScreen.anchoredPosition = Vector2.zero;
                emptyScreen.transform.SetAsFirstSibling();
                emptyScreen.gameObject.SetActive(true);
            }

            // Activation waits for this, so the buildings go back to the pool while the old
            // scene's Field still exists.
            yield return StartCoroutine(Gamelogic.Extensions.Singleton<Field>.Instance.ReturnBuildingsToPoolAsync());
        }

        _async.allowSceneActivation = true;
    }

    public void LoadLocation(LocationInfo location, Enums.MenuTabs showAfterLoading = Enums.MenuTabs.None)
    {
        try
        {
            // The same location is already open, so the menu is hidden instead of reloading. An
            // exception here is logged and the load goes ahead.
            if (_currentScene.name == LocationSceneName
            && PersistentSingleton<DataShareSystem>.Instance.CurrentLocation == location)
            {
                PersistentSingleton<MainUiSystem>.Instance.HideAll();
                return;
            }
        }
        catch (Exception _e)
        {
            Debug.LogError(_e);
        }

        // A request made while a load is pending is dropped by ChangeScene, and so is its location.
        if (_async != null)
        {
            return;
        }

        // Both are set before ChangeScene because OnActiveSceneChanged reads them after
        // activation.
        _showTabAfterLoading = showAfterLoading;
        PersistentSingleton<DataShareSystem>.Instance.CurrentLocation = location;
        ChangeScene(LocationSceneName);
    }

    public void LoadLastLocation(Enums.MenuTabs showAfterLoading = Enums.MenuTabs.None)
    {
        // If Location is already showing this location, this only hides the menu UI.
        LoadLocation(PersistentSingleton<DataShareSystem>.Instance.CurrentLocation, showAfterLoading);
    }
}
