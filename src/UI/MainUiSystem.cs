/*
 * Drives the menu layer by sliding one full-screen panel in or out horizontally at a time, showing
 * at most one popup at a time from a queue, and running a separate spinner overlay. The two
 * GetScreen overloads map enum values to scene objects, and Init hides all of them and then shows
 * StartScreen. Callers enqueue popups with AddPopupAsFirst or AddPopupAsLast, and each frame
 * Update shows the first eligible item once no popup and no spinner is up. A right swipe and the
 * Escape key both lead to Back, except on the Tower scene or while the Location scene has no menu
 * screen over it. Screen and popup changes are announced through EventManager events.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Events;
using Lean.Touch;
using Sound;
using Store;
using UI.Buttons;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace UI
{
    public class MainUiSystem : PersistentSingleton<MainUiSystem>
    {
        /// <summary>
        /// A pending popup request, held in _popupQueue until HandlePopupsQueue can show it.
        /// </summary>
        private struct PopupQueueItem
        {
            public readonly Enums.Popups Popup;
            /// <summary>
            /// When true, HandlePopupsQueue skips the item unless the active scene is "Location"
            /// and the menu screen is Empty, so it waits in the queue until then.
            /// </summary>
            public readonly bool ShowOnlyOnLocation;
            /// <summary>
            /// Optional rect shown instead of the one GetScreen maps Popup to; null means the
            /// mapping is used.
            /// </summary>
            public readonly RectTransform CustomObject;
            /// <summary>
            /// Invoked just before the popup is shown so it can fill in the popup's content, as
            /// ShowNeedMoneyPopup does.
            /// </summary>
            public readonly Action ActionBeforeShow;


            public PopupQueueItem(Enums.Popups popup, bool showOnlyOnLocation, RectTransform customObject, Action actionBeforeShow)
            {
                Popup = popup;
                ShowOnlyOnLocation = showOnlyOnLocation;
                CustomObject = customObject;
                ActionBeforeShow = actionBeforeShow;
            }
        }


        [Header("Links")]
        public RectTransform EmptyScreen;
        public RectTransform LocationsSceen;
        public RectTransform SettingsScreen;
        public RectTransform LanguagesScreen;
        public RectTransform GiftsScreen;
        public RectTransform StoreScreen;
        public RectTransform PurchaseSuccessScreen;
        public RectTransform NeedMoneyScreen;
        public RectTransform DailyGiftBoxScreen;
        public RectTransform GiftSuccessScreen;
        public RectTransform SpinnerScreen;
        public RectTransform WonderScreen;
        public RectTransform CloudSettingsScreen;
        public RectTransform CloudNeedFacebookScreen;
        public RectTransform CloudAutoSaveScreen;
        public RectTransform SaveSyncScreen;
        public RectTransform CloudErrorPopup;
        public RectTransform CloudSavedPopup;
        public RectTransform CloudLoadedPopup;
        public RectTransform CityUnlockedPopup;
        public RectTransform PassiveIncomePopup;
        public RectTransform UnknownErrorPopup;
        [Space]
        public GameObject LoadingScreenPrefab;


        [Header("Transition parameters")]
        [Tooltip("Скорость Смены экранов")]
        public float ScreenTransitionTime = .5f;
        [Tooltip("Easing type")]
        public Ease ScreenTransitionEase = Ease.OutSine;
        
        /// <summary>
        /// Set at the end of Start's setup; ShowScreen ignores calls until then.
        /// </summary>
        private bool _loaded;
        public Enums.MenuScreens StartScreen = Enums.MenuScreens.Locations;
        /// <summary>
        /// The logical screen, which changes as soon as a transition starts rather than when its
        /// slide ends.
        /// </summary>
        public Enums.MenuScreens CurrentScreen { get; private set; }
        /// <summary>
        /// This field and _lastTransitionDir record the screen that was left and the direction of
        /// the latest transition.
        /// </summary>
        private Enums.MenuScreens _prevScreen;
        private Enums.Direction _lastTransitionDir;
        /// <summary>
        /// Rect of the visible screen, or EmptyScreen once a screen has been hidden.
        /// </summary>
        private RectTransform _currentScreen;
        /// <summary>
        /// One tween slot shared by show and hide; a new transition first calls Kill(true) on a
        /// running one, which completes it so its OnComplete deactivates the old screen.
        /// </summary>
        private Tween _screenTransition;

        public bool ScreenIsMooving
        {
            get { return _screenTransition != null && _screenTransition.IsPlaying(); }
        }

        /// <summary>
        /// None means no popup is up; during a HideCurrentPopup fade it keeps its value until the
        /// completion callback, so the queue doesn't open the next popup over a fading one.
        /// </summary>
        public Enums.Popups CurrentPopup { get; private set; }
        /// <summary>
        /// CanvasGroup of the popup on screen; while it is non-null, ShowPopup refuses to show
        /// another.
        /// </summary>
        private CanvasGroup _currentPopup;
        /// <summary>
        /// True from ShowSpinner until HideSpinner's fade-out completes; the popup queue is paused
        /// meanwhile.
        /// </summary>
        private bool _spinnerActive;
        private Tween _spinnerTween;
        /// <summary>
        /// Pending popups in priority order; HandlePopupsQueue scans from index 0.
        /// </summary>
        private List<PopupQueueItem> _popupQueue = new List<PopupQueueItem>();


        /// <summary>
        /// Init runs first so a current screen exists before _loaded lets ShowScreen act; the swipe
        /// handler added here is removed in OnDestroy.
        /// </summary>
        private void Start()
        {
            Init();

            LeanTouch.OnFingerSwipe += OnFingerSwipe;
            
            _loaded = true;

            // When the ShowSuccessAfterLoad flag was left set, a leftover object tagged "Loading"
            // is removed, CloudLoaded goes to the front of the queue, and the flag is cleared so
            // this happens only once.
            if (ObscuredPrefs.GetBool(PrefNames.ShowSuccessAfterLoad, false))
            {
                GameObject loadingScreen = GameObject.FindGameObjectWithTag("Loading");
                if (loadingScreen != null)
                {
                    Destroy(loadingScreen);    
                }
                
                AddPopupAsFirst(Enums.Popups.CloudLoaded);
                ObscuredPrefs.SetBool(PrefNames.ShowSuccessAfterLoad, false);
            }
        }


        private void OnDestroy()
        {
            LeanTouch.OnFingerSwipe -= OnFingerSwipe;
        }


        private void Update()
        {
            // The queue is polled every frame, and at most one popup can start per frame.
            HandlePopupsQueue();

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackPressed();
            }
        }

        private void HandlePopupsQueue()
        {
            if (_popupQueue.Count > 0 && CurrentPopup == Enums.Popups.None && !_spinnerActive)
            {
                string sceneName = SceneManager.GetActiveScene().name;
                // "On location" means the Location scene with no menu screen over it.
                bool nowOnLocation = string.Equals(sceneName, "Location") && CurrentScreen == Enums.MenuScreens.Empty;
                // Items without ShowOnlyOnLocation always match. Example: with the queue
                // [CityUnlocked (location only), NeedMoney] while the Locations screen is open,
                // the index is 1, so NeedMoney shows and CityUnlocked keeps waiting.
                int popupIndex = _popupQueue.FindIndex(queued => !queued.ShowOnlyOnLocation || nowOnLocation);
                if (popupIndex == -1)
                {
                    //Не показываем попапы вне локации
                    return;
                }

                var item = _popupQueue[popupIndex];
                if (item.ActionBeforeShow != null)
                {
                    // The callback runs before ShowPopup, so any data it sets is in place when the
                    // fade-in starts.
                    item.ActionBeforeShow();
                }
                ShowPopup(item.Popup, item.CustomObject);
                // The item leaves the queue after this one show attempt, even if ShowPopup found
                // no rect for it.
                _popupQueue.Remove(item);
            }
        }

        /// <summary>
        /// A right swipe steps back only inside the menu: not on the Tower scene, not on the bare
        /// Location view, with no popup open, and not at Locations, which Back would only slide
        /// away.
        /// </summary>
        private void OnFingerSwipe(LeanFinger leanFinger)
        {
            string sceneName = SceneManager.GetActiveScene().name;
            bool onTowerScene = string.Equals(sceneName, "Tower");
            bool onLocationScene = string.Equals(sceneName, "Location") && CurrentScreen == Enums.MenuScreens.Empty;

            if (leanFinger.IsToRight() && !onTowerScene && !onLocationScene && CurrentPopup == Enums.Popups.None &&
                CurrentScreen != Enums.MenuScreens.Locations)
            {
                Back();
            }
        }

        /// <summary>
        /// The Escape key is ignored on the Tower scene and on the bare Location view.
        /// </summary>
        private void OnBackPressed()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            bool onTowerScene = string.Equals(sceneName, "Tower");
            bool onLocationScene = string.Equals(sceneName, "Location") && CurrentScreen == Enums.MenuScreens.Empty;

            if (onTowerScene || onLocationScene)
            {
                return;
            }

            // Only these popups close with Escape; any other open popup, such as PurchaseSuccess,
            // DailyBox, SaveSync or PassiveIncome, stays open.
            if ((CurrentPopup == Enums.Popups.NeedMoney) || (CurrentPopup == Enums.Popups.GiftSuccess) ||
                (CurrentPopup == Enums.Popups.WonderReceived) || (CurrentPopup == Enums.Popups.CloudNeedFacebook) ||
                CurrentPopup == Enums.Popups.CloudAutosave || CurrentPopup == Enums.Popups.CloudError ||
                CurrentPopup == Enums.Popups.CloudSaved || CurrentPopup == Enums.Popups.CloudLoaded ||
                CurrentPopup == Enums.Popups.CityUnlocked || CurrentPopup == Enums.Popups.UnknownError)
            {
                HideCurrentPopup();
            }
            else if (CurrentPopup == Enums.Popups.None && CurrentScreen != Enums.MenuScreens.Locations)
            {
                // With no popup open, Escape steps back from any screen other than Locations.
                Back();
            }
        }

        /// <summary>
        /// From Empty, Locations slides in from the left; from Locations, it slides out to the
        /// right and leaves Empty. Any other screen hands the step to the first ScreenChangeButton
        /// found under it, so each such screen relies on containing one.
        /// </summary>
        private void Back()
        {
            if (CurrentScreen == Enums.MenuScreens.Empty) //Из пустого экрана
            {
                ShowScreen(Enums.MenuScreens.Locations, Enums.Direction.Left);
            }
            else if (CurrentScreen == Enums.MenuScreens.Locations) //Из локаций на пустой
            {
                HideCurrentScreen(Enums.Direction.Right);
            }
            else
            {
                var btn = _currentScreen.gameObject.GetComponentInChildren<ScreenChangeButton>();
                btn.GoToNextScreen();
            }
        }

        /// <summary>
        /// EmptyScreen is not deactivated here; only the start screen is switched on, placed at the
        /// origin and recorded as current.
        /// </summary>
        private void Init()
        {
            //Выключаем все экраны и попапы
            LocationsSceen.gameObject.SetActive(false);
            SettingsScreen.gameObject.SetActive(false);
            LanguagesScreen.gameObject.SetActive(false);
            GiftsScreen.gameObject.SetActive(false);
            StoreScreen.gameObject.SetActive(false);
            NeedMoneyScreen.gameObject.SetActive(false);
            PurchaseSuccessScreen.gameObject.SetActive(false);
            DailyGiftBoxScreen.gameObject.SetActive(false);
            GiftSuccessScreen.gameObject.SetActive(false);
            SpinnerScreen.gameObject.SetActive(false);
            WonderScreen.gameObject.SetActive(false);
            CloudSettingsScreen.gameObject.SetActive(false);
            CloudNeedFacebookScreen.gameObject.SetActive(false);
            CloudAutoSaveScreen.gameObject.SetActive(false);
            SaveSyncScreen.gameObject.SetActive(false);
            CloudErrorPopup.gameObject.SetActive(false);
            CloudSavedPopup.gameObject.SetActive(false);
            CloudLoadedPopup.gameObject.SetActive(false);
            CityUnlockedPopup.gameObject.SetActive(false);
            PassiveIncomePopup.gameObject.SetActive(false);
            UnknownErrorPopup.gameObject.SetActive(false);

            //Включаем стартовый экран
            var screen = GetScreen(StartScreen);
            screen.gameObject.SetActive(true);
            screen.anchoredPosition = Vector2.zero;
            _currentScreen = screen;
            CurrentScreen = StartScreen;
            _prevScreen = Enums.MenuScreens.Empty;
            _lastTransitionDir = Enums.Direction.Left;
            CurrentPopup = Enums.Popups.None;
        }

        /// <summary>
        /// Unmapped values log an error and return null; ShowScreen then logs "Screens is null" and
        /// stops.
        /// </summary>
        private RectTransform GetScreen(Enums.MenuScreens screenType)
        {
            switch (screenType)
            {
                case Enums.MenuScreens.Empty:
                    return EmptyScreen;
                case Enums.MenuScreens.Locations:
                    return LocationsSceen;
                case Enums.MenuScreens.Settings:
                    return SettingsScreen;
                case Enums.MenuScreens.Languages:
                    return LanguagesScreen;
                case Enums.MenuScreens.Gifts:
                    return GiftsScreen;
                case Enums.MenuScreens.Store:
                    return StoreScreen;
                case Enums.MenuScreens.CloudSettings:
                    return CloudSettingsScreen;
                default:
                    Debug.LogErrorFormat("No have screen {0}", screenType);
                    return null;
            }
        }

        /// <summary>
        /// Unmapped values log an error and return null, and ShowPopup then abandons the popup;
        /// ShowPopup only calls this when the queue item has no CustomObject.
        /// </summary>
        private RectTransform GetScreen(Enums.Popups popupType)
        {
            switch (popupType)
            {
                case Enums.Popups.PurchaseSuccess:
                    return PurchaseSuccessScreen;
                case Enums.Popups.NeedMoney:
                    return NeedMoneyScreen;
                case Enums.Popups.DailyBox:
                    return DailyGiftBoxScreen;
                case Enums.Popups.GiftSuccess:
                    return GiftSuccessScreen;
                case Enums.Popups.WonderReceived:
                    return WonderScreen;
                case Enums.Popups.CloudNeedFacebook:
                    return CloudNeedFacebookScreen;
                case Enums.Popups.CloudAutosave:
                    return CloudAutoSaveScreen;
                case Enums.Popups.SaveSync:
                    return SaveSyncScreen;
                case Enums.Popups.CloudError:
                    return CloudErrorPopup;
                case Enums.Popups.CloudSaved:
                    return CloudSavedPopup;
                case Enums.Popups.CloudLoaded:
                    return CloudLoadedPopup;
                case Enums.Popups.CityUnlocked:
                    return CityUnlockedPopup;
                case Enums.Popups.PassiveIncome:
                    return PassiveIncomePopup;
                case Enums.Popups.UnknownError:
                    return UnknownErrorPopup;
                default:
                    Debug.LogErrorFormat("No have popup {0}", popupType);
                    return null;
            }
        }

        /// <summary>
        /// Down and None are rejected; Left slides the screen to a negative x, and any other
        /// direction slides it to the right.
        /// </summary>
        public void HideCurrentScreen(Enums.Direction direction)
        {
            if (direction == Enums.Direction.Down || direction == Enums.Direction.None)
            {
                Debug.LogErrorFormat("Transition from {0} not supported", direction);
                return;
            }

            if (_screenTransition != null && _screenTransition.IsPlaying())
            {
                _screenTransition.Kill(true);
            }

            // Already on Empty there is nothing to slide, but the kill above has still finished
            // any running transition.
            if (CurrentScreen == Enums.MenuScreens.Empty)
            {
                return;
            }


            // Captured locally because _currentScreen is switched to EmptyScreen before the slide
            // ends.
            var prevScreen = _currentScreen;

            //Выбираем целевую позицию
            float targetPosX = direction == Enums.Direction.Left
                ? -_currentScreen.rect.width
                : _currentScreen.rect.width;
            // Example: a screen 1080 wide hidden to the Left tweens x from 0 to -1080 and is
            // deactivated on completion.
            _screenTransition = _currentScreen.DOAnchorPosX(targetPosX, ScreenTransitionTime).SetEase(ScreenTransitionEase).OnComplete(() =>
            {
                prevScreen.gameObject.SetActive(false);
                _currentScreen = EmptyScreen;
            });
            _prevScreen = CurrentScreen;
            _lastTransitionDir = direction;
            CurrentScreen = Enums.MenuScreens.Empty;
            _currentScreen = EmptyScreen;
            // Listeners hear that Empty is shown when the slide starts, not when it ends.
            EventManager.Instance.TriggerEvent(new MenuScreenShowEvent(Enums.MenuScreens.Empty));
        }

        /// <summary>
        /// Slides the next screen in from fromDir over the current one, which stays in place and is
        /// deactivated when the slide finishes.
        /// </summary>
        public void ShowScreen(Enums.MenuScreens nextMenu, Enums.Direction fromDir)
        {
            if (!_loaded)
            {
                return;
            }

            if (_screenTransition != null && _screenTransition.IsPlaying())
            {
                _screenTransition.Kill(true);
            }

            var prevScreen = _currentScreen;
            var nextScreen = GetScreen(nextMenu);

            // prevScreen is null only if _currentScreen was never set, for example when
            // StartScreen has no mapping.
            if (prevScreen == null || nextScreen == null)
            {
                Debug.LogError("Screens is null");
                return;
            }
            if (fromDir == Enums.Direction.Down || fromDir == Enums.Direction.None)
            {
                Debug.LogErrorFormat("Transition from {0} not supported", fromDir);
                return;
            }
            // Asking for the screen already shown starts no tween and fires no event.
            if (prevScreen == nextScreen)
            {
                return;
            }

            //Расставляем экраны по z-order
            prevScreen.transform.SetSiblingIndex(0);
            nextScreen.transform.SetSiblingIndex(1);

            //Задаем начальные позиции и включаем
            prevScreen.anchoredPosition = Vector2.zero;
            // Example: fromDir Left with a width of 1080 starts the screen at x = -1080, and it
            // then tweens to 0, the x just given to prevScreen.
            nextScreen.anchoredPosition = new Vector2(
                fromDir == Enums.Direction.Left ? -nextScreen.rect.width : nextScreen.rect.width, 0);
            nextScreen.gameObject.SetActive(true);

            //Запускаем анимацию
            _screenTransition = nextScreen.DOAnchorPosX(prevScreen.anchoredPosition.x, ScreenTransitionTime).SetEase(ScreenTransitionEase)
                .OnComplete(() =>
                {
                    prevScreen.gameObject.SetActive(false);
                });
            // State switches at the start of the slide, so CurrentScreen already names nextMenu
            // while the slide runs.
            _prevScreen = CurrentScreen;
            _lastTransitionDir = fromDir;
            CurrentScreen = nextMenu;
            _currentScreen = nextScreen;

            EventManager.Instance.TriggerEvent(new MenuScreenShowEvent(nextMenu));
        }

        /// <summary>
        /// Appends without checking for duplicates, so the same popup can be queued more than once.
        /// </summary>
        public void AddPopupAsLast(Enums.Popups popup, bool showOnlyOnLocation = false, RectTransform customPopup = null,
            Action actionBeforeShow = null)
        {
            var item = new PopupQueueItem(popup, showOnlyOnLocation, customPopup, actionBeforeShow);
            _popupQueue.Add(item);
        }

        /// <summary>
        /// Puts the item ahead of everything queued, but it does not interrupt a popup already on
        /// screen.
        /// </summary>
        public void AddPopupAsFirst(Enums.Popups popup,bool showOnlyOnLocation = false, RectTransform customPopup = null,
            Action actionBeforeShow = null)
        {
            var item = new PopupQueueItem(popup, showOnlyOnLocation, customPopup, actionBeforeShow);

            _popupQueue.Insert(0, item);
        }

        /// <summary>
        /// The spinner sits outside the popup queue; moving it to the last sibling draws it above
        /// the other children, and it fades in from alpha 0 over 0.3 s.
        /// </summary>
        public void ShowSpinner()
        {
            if (_spinnerActive)
            {
                return;
            }

            var popupRect = SpinnerScreen;
            var popupCanvas = popupRect.GetComponent<CanvasGroup>();
            if (popupCanvas == null)
            {
                popupCanvas = popupRect.gameObject.AddComponent<CanvasGroup>();
            }
            if (_spinnerTween != null && _spinnerTween.IsPlaying())
            {
                _spinnerTween.Kill(true);
            }

            popupRect.transform.SetSiblingIndex(popupRect.transform.parent.childCount - 1);
            popupRect.anchoredPosition = Vector2.zero;
            popupCanvas.alpha = 0;
            _spinnerTween = TweenHelper.FadeIn(popupCanvas, .3f);
            _spinnerActive = true;
        }

        /// <summary>
        /// _spinnerActive stays true until the fade-out ends, so a ShowSpinner call during the fade
        /// returns without effect.
        /// </summary>
        public void HideSpinner()
        {
            if (!_spinnerActive)
            {
                return;
            }

            var popupScreen = SpinnerScreen;
            var popupCanvas = popupScreen.GetComponent<CanvasGroup>();
            if (popupCanvas == null)
            {
                popupCanvas = popupScreen.gameObject.AddComponent<CanvasGroup>();
            }
            // A running fade-in is completed before the fade-out starts.
            if (_spinnerTween != null && _spinnerTween.IsPlaying())
            {
                _spinnerTween.Kill(true);
            }
            _spinnerTween = TweenHelper.FadeOut(popupCanvas).OnComplete(() =>
            {
                _spinnerActive = false;
                popupCanvas.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Shows one popup at once: it is raised to the last sibling, placed at the origin and
        /// faded in from alpha 0 over 0.3 s, and CurrentPopup is set immediately.
        /// </summary>
        private void ShowPopup(Enums.Popups popup, RectTransform popupRect)
        {
            if (_currentPopup != null)
            {
                Debug.LogErrorFormat("Need close current popup: {0}", CurrentPopup);
                return;
            }

            if (popupRect == null)
            {
                popupRect = GetScreen(popup);
            }

            if (popupRect == null)
            {
                Debug.LogErrorFormat("Can't find popup rect {0}", popup);
                // Resetting to None leaves the queue free to try its next item on the next frame.
                CurrentPopup = Enums.Popups.None;
                return;
            }

            var popupCanvas = popupRect.GetComponent<CanvasGroup>();
            if (popupCanvas == null)
            {
                popupCanvas = popupRect.gameObject.AddComponent<CanvasGroup>();
            }

            popupRect.transform.SetSiblingIndex(popupRect.transform.parent.childCount - 1);
            popupRect.anchoredPosition = Vector2.zero;
            popupCanvas.alpha = 0;
            TweenHelper.FadeIn(popupCanvas, .3f);

            CurrentPopup = popup;
            _currentPopup = popupCanvas;

            EventManager.Instance.TriggerEvent(new PopupShowEvent(popup));
        }

        /// <summary>
        /// The rect is deactivated and PopupHideEvent fires only after the fade-out ends.
        /// </summary>
        public void HideCurrentPopup()
        {
            if (CurrentPopup == Enums.Popups.None)
            {
                return;
            }

            var hiddenPopup = CurrentPopup;
            var hiddenCanvas = _currentPopup;
            TweenHelper.FadeOut(hiddenCanvas).OnComplete(() =>
            {
                hiddenCanvas.gameObject.SetActive(false);
                // The state is cleared only if no other popup took over during the fade, for
                // example after ForceHidePopup and a new ShowPopup.
                if (CurrentPopup == hiddenPopup)
                {
                    _currentPopup = null;
                    CurrentPopup = Enums.Popups.None;
                }

                EventManager.Instance.TriggerEvent(new PopupHideEvent(hiddenPopup));
            });
        }

        /// <summary>
        /// Hides at once with no fade, and fires PopupHideEvent even when CurrentPopup was already
        /// None.
        /// </summary>
        public void ForceHidePopup()
        {
            var hiddenPopup = CurrentPopup;

            if (_currentPopup != null)
            {
                _currentPopup.gameObject.SetActive(false);    
            }

            _currentPopup = null;
            CurrentPopup = Enums.Popups.None;

            EventManager.Instance.TriggerEvent(new PopupHideEvent(hiddenPopup));
        }

        /// <summary>
        /// NeedMoney goes to the front of the queue; the click sound and store item are applied
        /// only when the popup is actually shown, not when this is called.
        /// </summary>
        public void ShowNeedMoneyPopup(StoreItem storeItem)
        {
            AddPopupAsFirst(Enums.Popups.NeedMoney, false, null, () =>
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                NeedMoneyPopup.Instance.SetStoreItem(storeItem);
            });
        }

        /// <summary>
        /// The screen slides out to the left and the popup fades, but EmptyScreen is switched off
        /// immediately.
        /// </summary>
        public void HideAll()
        {
            //Выключаем панели
            if (_currentScreen != null && _currentScreen.gameObject.activeSelf)
            {
                HideCurrentScreen(Enums.Direction.Left);
            }
            if (CurrentPopup != Enums.Popups.None)
            {
                HideCurrentPopup();
            }

            EmptyScreen.gameObject.SetActive(false);
        }

        public void ShowLoadingScreen()
        {
            var loadingScreen = Instantiate(LoadingScreenPrefab, Vector3.zero, Quaternion.identity);
            loadingScreen.transform.localScale = Vector3.one;
        }
    }
}
