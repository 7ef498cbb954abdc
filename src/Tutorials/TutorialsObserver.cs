using System;
using ClickBonuses;
using Events;
using Locations;
using Saves;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace Tutorials
{
    /// <summary>
    /// Starts each tutorial when its moment first comes: the city tutorial on entering a city while
    /// the save's Tutorials flag is set and nothing is built there (a new game), the bonuses
    /// tutorial on the first click bonus after it, the passive tutorial when a building first has
    /// coins to be picked by hand. A tutorial is made under the "MainCanvas" object and shown as
    /// MainUiSystem's Tutorial popup, one at a time. The city tutorial clears the Tutorials flag
    /// when it finishes; the others are noted in the save's TutorialScreens when shown.
    /// </summary>
    public class TutorialsObserver : PersistentSingleton<TutorialsObserver>
    {
        /// <summary>
        /// Seconds between looks for a building with coins to pick.
        /// </summary>
        public float PassiveCheckInterval = 1f;

        private const string CanvasTag = "MainCanvas";
        private const string LocationSceneName = "Location";
        private const string BonusesTutorialName = "BonusesTutorial";
        private const string PassiveTutorialName = "PassiveTutorial";

        private EventManager _eventManager;
        private AbstractTutorial _tutorial;
        private bool _hasTutorial;
        private bool _isCityTutorial;
        private float _passiveCheckTimer;

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.AddListener<ClickBonusSpawnEvent>(OnBonusSpawn);
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        private void OnDisable()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.RemoveListener<ClickBonusSpawnEvent>(OnBonusSpawn);
        }

        private void Update()
        {
            // A tutorial gone while its scene stays has finished: a scene change forgets it first.
            if (_hasTutorial && _tutorial == null)
            {
                if (_isCityTutorial)
                {
                    var save = GetSave();
                    if (save != null)
                    {
                        save.Tutorials = false;
                    }
                }
                ForgetTutorial();
            }

            _passiveCheckTimer -= Time.deltaTime;
            if (_passiveCheckTimer <= 0)
            {
                _passiveCheckTimer = PassiveCheckInterval;
                CheckPassiveTutorial();
            }
        }

        /// <summary>
        /// A tutorial destroyed with its scene was not finished.
        /// </summary>
        private void OnActiveSceneChanged(Scene prevScene, Scene nextScene)
        {
            if (_hasTutorial && _tutorial == null)
            {
                ForgetTutorial();
            }
        }

        private void OnSceneLoaded(SceneLoadedEvent e)
        {
            if (_hasTutorial && _tutorial == null)
            {
                ForgetTutorial();
            }

            if (!string.Equals(e.LoadedSceneName, LocationSceneName) || _hasTutorial)
            {
                return;
            }

            var save = GetSave();
            if (save != null && save.Tutorials)
            {
                // The tutorial begins by placing the city's first building; a city already built
                // on (the player left during it) counts it as done, as at its end.
                if (IsNewCity())
                {
                    StartCityTutorial();
                }
                else
                {
                    save.Tutorials = false;
                }
            }
        }

        /// <summary>
        /// Every building of the open city at level 0 with no build under way, as in a new game.
        /// </summary>
        private static bool IsNewCity()
        {
            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            foreach (var building in PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(location.Name))
            {
                if (building.UpgradeComponent.Level > 0 || building.UpgradeComponent.UpgradeInProgress)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The bonus stays unpickable until the tutorial's click step lets it go.
        /// </summary>
        private void OnBonusSpawn(ClickBonusSpawnEvent e)
        {
            var save = GetSave();
            if (_hasTutorial || save == null || save.Tutorials || WasShown(save, BonusesTutorialName))
            {
                return;
            }

            var bonusObject = e.BonusObject;
            var tutorial = CreateTutorial<BonusesTutorial>();
            if (tutorial == null)
            {
                return;
            }

            bonusObject.GetComponent<ClickBonusObject>().CanPick = false;
            Track(tutorial, false);
            Queue(tutorial, () =>
            {
                // The bonus may have gone with its scene; the tutorial then goes too.
                if (bonusObject == null)
                {
                    Destroy(tutorial.gameObject);
                    return;
                }

                tutorial.Init(bonusObject);
                AddButton(tutorial.FirstScreen, tutorial.FirstScreenOk);
                AddButton(tutorial.SecondScreen, tutorial.ClickedScreenOk);
                MarkShown(BonusesTutorialName);
            });
        }

        private void CheckPassiveTutorial()
        {
            if (_hasTutorial || !string.Equals(SceneManager.GetActiveScene().name, LocationSceneName))
            {
                return;
            }

            var save = GetSave();
            var location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            if (save == null || save.Tutorials || WasShown(save, PassiveTutorialName) || location == null)
            {
                return;
            }

            foreach (var building in PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(location.Name))
            {
                if (NeedsPicking(building))
                {
                    StartPassiveTutorial(building);
                    return;
                }
            }
        }

        /// <summary>
        /// The case where a tap on the building picks its coins: a passive building not collecting
        /// by itself, with coins waiting and no upgrade running.
        /// </summary>
        private static bool NeedsPicking(UserBuilding building)
        {
            if (building.BonusType != Enums.BonusType.PassiveIncome)
            {
                return false;
            }

            var passive = building.PassiveComponent;
            return !passive.AutoCollectWithMods && passive.CoinsPool > 0 && passive.TimeLeft <= 0 &&
                   !building.UpgradeComponent.UpgradeInProgress;
        }

        private void StartCityTutorial()
        {
            var tutorial = CreateTutorial<CityTutorial>();
            if (tutorial == null)
            {
                return;
            }

            Track(tutorial, true);
            Queue(tutorial, () =>
            {
                AddHands(tutorial);
                AddButton(tutorial.FinishScreen1, tutorial.Finish1);
                AddButton(tutorial.FinishScreen2, tutorial.Finish2);
            });
        }

        private void StartPassiveTutorial(UserBuilding building)
        {
            var tutorial = CreateTutorial<PassiveTutorial>();
            if (tutorial == null)
            {
                return;
            }

            // The tooltip's %N% is the coins waiting in the building.
            var coins = building.PassiveComponent.CoinsPool.ToFormattedString();
            Track(tutorial, false);
            Queue(tutorial, () =>
            {
                tutorial.SetValue(coins);
                AddButton(tutorial.Popup, tutorial.Popup.Hide);
                MarkShown(PassiveTutorialName);
            });
        }

        /// <summary>
        /// A full-screen object under the main canvas, made inactive as a waiting popup is; its
        /// serialized parts are the blanks of the fill-in, or what a prefab would hold.
        /// </summary>
        private static T CreateTutorial<T>() where T : AbstractTutorial
        {
            var canvas = GameObject.FindGameObjectWithTag(CanvasTag);
            if (canvas == null)
            {
                Debug.LogErrorFormat("No {0} object for {1}", CanvasTag, typeof(T).Name);
                return null;
            }

            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);

            var rect = (RectTransform) go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.localScale = Vector3.one;

            return go.AddComponent<T>();
        }

        /// <summary>
        /// The city tutorial finds these hands under its screens rather than by field; a prefab
        /// holds them, a blank tutorial gets them here once it has woken with its parts.
        /// </summary>
        private static void AddHands(CityTutorial tutorial)
        {
            AddHand(tutorial.TabClickScreen.transform);
            AddHand(tutorial.BuildingClickScreen.transform);

            if (tutorial.BuildingMoveHand.GetComponent<HandScript>() == null)
            {
                tutorial.BuildingMoveHand.gameObject.AddComponent<HandScript>();
            }
        }

        private static void AddHand(Transform screen)
        {
            if (screen.GetComponentInChildren<HandScript>(true) != null)
            {
                return;
            }

            var hand = new GameObject("Hand", typeof(RectTransform));
            hand.transform.SetParent(screen, false);
            hand.AddComponent<HandScript>();
        }

        /// <summary>
        /// A screen's button, which a prefab holds; a blank tutorial gets it here.
        /// </summary>
        private static void AddButton(Component screen, UnityAction handler)
        {
            var button = new GameObject("OkButton", typeof(RectTransform)).AddComponent<Button>();
            button.transform.SetParent(screen.transform, false);
            button.onClick.AddListener(handler);
        }

        /// <summary>
        /// Queues the tutorial as the Tutorial popup, shown on the city view; it wakes just before
        /// it is shown, then beforeShow runs.
        /// </summary>
        private static void Queue(AbstractTutorial tutorial, Action beforeShow)
        {
            var go = tutorial.gameObject;
            PersistentSingleton<MainUiSystem>.Instance.AddPopupAsLast(Enums.Popups.Tutorial, true, go.GetComponent<RectTransform>(), () =>
            {
                if (go == null)
                {
                    return;
                }

                go.SetActive(true);
                if (beforeShow != null)
                {
                    beforeShow();
                }
            });
        }

        private void Track(AbstractTutorial tutorial, bool isCityTutorial)
        {
            _tutorial = tutorial;
            _hasTutorial = true;
            _isCityTutorial = isCityTutorial;
        }

        private void ForgetTutorial()
        {
            _tutorial = null;
            _hasTutorial = false;
            _isCityTutorial = false;
        }

        private static OnlineSaveData GetSave()
        {
            return PersistentSingleton<SaveSystem>.Instance.GetLastSave();
        }

        private static bool WasShown(OnlineSaveData save, string tutorialName)
        {
            return save.TutorialScreens != null && Array.IndexOf(save.TutorialScreens, tutorialName) >= 0;
        }

        private static void MarkShown(string tutorialName)
        {
            var save = GetSave();
            if (save == null || WasShown(save, tutorialName))
            {
                return;
            }

            var screens = save.TutorialScreens ?? new string[0];
            var newScreens = new string[screens.Length + 1];
            Array.Copy(screens, newScreens, screens.Length);
            newScreens[screens.Length] = tutorialName;
            save.TutorialScreens = newScreens;
        }
    }
}
