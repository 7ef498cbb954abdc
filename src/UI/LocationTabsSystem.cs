/*
 * Drives the location screen's bottom tabs through a state machine keyed by Enums.MenuTabs.
 * Assigning CurrentTab runs the exit callback of the old tab and the entry callback of the new
 * one. Those callbacks turn the transition into animated or instant calls that slide panels up
 * from below the screen or down out of it, and that scale the menu buttons. One DOTween tween per
 * panel and per button is tracked, so a new animation can kill one still playing. A few helpers
 * load the tower scene and toggle elements around a screenshot.
 */
using System.Collections.Generic;
using DG.Tweening;
using Gamelogic.Extensions;
using UnityEngine;

namespace UI
{
    public class LocationTabsSystem : Singleton<LocationTabsSystem>
    {
        [Header("Tabs")]
        public CanvasGroup BottomMenu;

        public RectTransform BuildTab;
        public RectTransform MiraclesTab;
        public RectTransform ProfileTab;
        public RectTransform StoreTab;
        public RectTransform UpgradesTab;

        [Header("Tab Buttons")]
        public RectTransform BuildButton;

        public RectTransform MiraclesButton;
        public RectTransform ProfileButton;
        public RectTransform StoreButton;
        public RectTransform UpgradesTabButton;

		/// <summary>
		/// The duration in seconds is shared by panel slides and button scaling.
		/// </summary>
		[Header("Transition parameters")]
        [Tooltip("Скорость Смены экранов")]
        public float ScreenTransitionTime = 0.5f;
        [Tooltip("Масштаб кнопки активной вкладки")]
        [Range(1,2)]
        public float ButtonBigSize = 1.3f;
        [Tooltip("Easing type")]
        public Ease ScreenTransitionEase = Ease.OutSine;
        
        /// <summary>
        /// Each non-None state opens its tab on entry and closes it on exit, while None has no
        /// callbacks.
        /// </summary>
        private StateMachine<Enums.MenuTabs> _tabs;

        public Enums.MenuTabs CurrentTab {
            get { return _tabs.CurrentState; }
            set { _tabs.CurrentState = value; }
        }

        /// <summary>
        /// Holds at most one tween per transform, replaced whenever a new animation starts for it.
        /// </summary>
        private Dictionary<RectTransform, Tween> _buttonTweens;
        private Dictionary<RectTransform, Tween> _tabTweens;

        private void Awake()
        {
            // Init runs in Awake so the machine and dictionaries exist before any Start, including
            // this component's HideAll.
            Init();
        }

        public void Init()
        {
            // Calling Init again replaces the dictionaries and the machine, so earlier tweens are
            // no longer tracked.
            _buttonTweens = new Dictionary<RectTransform, Tween>();
            _tabTweens = new Dictionary<RectTransform, Tween>();
            InitTabs();
        }

        private void Start()
        {
            HideAll();
        }

        private void Update()
        {
            // No state registered here has an update callback.
            _tabs.Update();
        }

        private void InitTabs()
        {
            _tabs = new StateMachine<Enums.MenuTabs>();
            _tabs.AddState(Enums.MenuTabs.None);
            _tabs.AddState(Enums.MenuTabs.Build, OnTabOpened, null, OnTabClose);
            _tabs.AddState(Enums.MenuTabs.Miracles, OnTabOpened, null, OnTabClose);
            _tabs.AddState(Enums.MenuTabs.Profile, OnTabOpened, null, OnTabClose);
            _tabs.AddState(Enums.MenuTabs.Store, OnTabOpened, null, OnTabClose);
            _tabs.AddState(Enums.MenuTabs.Upgrades, OnTabOpened, null, OnTabClose);
        }

        public void HideAll()
        {
            // Leaving an open tab for None runs OnTabClose, which starts a slide-out; all panels
            // are then deactivated straight away.
            _tabs.CurrentState = Enums.MenuTabs.None;

            BuildTab.gameObject.SetActive(false);
            MiraclesTab.gameObject.SetActive(false);
            ProfileTab.gameObject.SetActive(false);
            StoreTab.gameObject.SetActive(false);
            UpgradesTab.gameObject.SetActive(false);
        }

        private RectTransform GetTabTransform(Enums.MenuTabs tab)
        {
            // None maps to no panel, so ShowTab and HideTab do nothing for it. An unknown value is
            // logged and treated the same way.
            switch (tab)
            {
                case Enums.MenuTabs.None:
                    return null;
                case Enums.MenuTabs.Build:
                    return BuildTab;
                case Enums.MenuTabs.Miracles:
                    return MiraclesTab;
                case Enums.MenuTabs.Profile:
                    return ProfileTab;
                case Enums.MenuTabs.Store:
                    return StoreTab;
                case Enums.MenuTabs.Upgrades:
                    return UpgradesTab;
                default:
                    Debug.LogErrorFormat("No have screen {0}", tab);
                    return null;
            }
        }

        private RectTransform GetButtonTransform(Enums.MenuTabs tab)
        {
            // None and unknown values give null, which makes MakeButtonBig and MakeButtonSmall
            // return early.
            switch (tab)
            {
                case Enums.MenuTabs.None:
                    return null;
                case Enums.MenuTabs.Build:
                    return BuildButton;
                case Enums.MenuTabs.Miracles:
                    return MiraclesButton;
                case Enums.MenuTabs.Profile:
                    return ProfileButton;
                case Enums.MenuTabs.Store:
                    return StoreButton;
                case Enums.MenuTabs.Upgrades:
                    return UpgradesTabButton;
                default:
                    Debug.LogErrorFormat("No have button {0}", tab);
                    return null;
            }
        }

        public void ShowTab(Enums.MenuTabs tab, bool withoutAnimation = false)
        {
            var tabTransform = GetTabTransform(tab);

            if (tabTransform == null)
                return;

            // A tween that is still running is killed first so two tweens never move the same panel
            // in opposite directions, and a hide's end does not close the panel shown now.
            if (_tabTweens.ContainsKey(tabTransform) && _tabTweens[tabTransform].IsPlaying())
            {
                _tabTweens[tabTransform].Kill();
            }

            // The instant path sets the panel in place and records no tween.
            if (withoutAnimation)
            {
                tabTransform.anchoredPosition = Vector2.zero;
                tabTransform.gameObject.SetActive(true);
            }
            else
            {
                // The panel starts one full height below its resting place and eases up to 0; for
                // example, a 900-high panel starts at y = -900.
                tabTransform.anchoredPosition = new Vector2(0, -tabTransform.rect.height);
                tabTransform.gameObject.SetActive(true);

                var tween = tabTransform.DOAnchorPosY(0f, ScreenTransitionTime).SetEase(ScreenTransitionEase);

                if (_tabTweens.ContainsKey(tabTransform))
                    _tabTweens[tabTransform] = tween;
                else
                    _tabTweens.Add(tabTransform, tween);
            }
        }

        public void HideTab(Enums.MenuTabs tab, bool withoutAnimation = false)
        {
            var tabTransform = GetTabTransform(tab);

            if (tabTransform == null)
                return;

            // Taken when switching straight to another tab, so the panel disappears at once.
            if (withoutAnimation)
            {
                tabTransform.gameObject.SetActive(false);
            }
            else
            {
                if (_tabTweens.ContainsKey(tabTransform) && _tabTweens[tabTransform].IsPlaying())
                {
                    _tabTweens[tabTransform].Kill();
                }

                // Snapping to 0 and activating first makes the slide-out start from the resting
                // place, even if the panel was hidden or mid-slide.
                tabTransform.anchoredPosition = Vector2.zero;
                tabTransform.gameObject.SetActive(true);

                // The panel eases down by its own height and is deactivated only when the tween
                // completes.
                var tween = tabTransform.DOAnchorPosY(-tabTransform.rect.height, ScreenTransitionTime)
                    .SetEase(ScreenTransitionEase)
                    .OnComplete(() => tabTransform.gameObject.SetActive(false));

                if (_tabTweens.ContainsKey(tabTransform))
                    _tabTweens[tabTransform] = tween;
                else
                    _tabTweens.Add(tabTransform, tween);
            }
        }

        public void MakeButtonBig(Enums.MenuTabs tab, bool withoutAnimation = false)
        {
            var tabTransform = GetButtonTransform(tab);

            if (tabTransform == null)
                return;

            // Killing a running shrink stops it from pulling the button back to scale 1 while it
            // grows.
            if (_buttonTweens.ContainsKey(tabTransform) && _buttonTweens[tabTransform].IsPlaying())
            {
                _buttonTweens[tabTransform].Kill();
            }
            if (withoutAnimation)
            {
                tabTransform.localScale = new Vector3(ButtonBigSize, ButtonBigSize, 1);
            }
            else
            {
                var tween = tabTransform.DOScale(new Vector3(ButtonBigSize, ButtonBigSize, 1f), ScreenTransitionTime)
                    .SetEase(ScreenTransitionEase);

                if (_buttonTweens.ContainsKey(tabTransform))
                    _buttonTweens[tabTransform] = tween;
                else
                    _buttonTweens.Add(tabTransform, tween);
            }
        }

        public void MakeButtonSmall(Enums.MenuTabs tab)
        {
            var tabTransform = GetButtonTransform(tab);

            if (tabTransform == null)
                return;

            if (_buttonTweens.ContainsKey(tabTransform) && _buttonTweens[tabTransform].IsPlaying())
            {
                _buttonTweens[tabTransform].Kill();
            }
            // Vector3.one restores the resting size from any partial grow.
            var tween = tabTransform.DOScale(Vector3.one, ScreenTransitionTime)
                .SetEase(ScreenTransitionEase);

            if (_buttonTweens.ContainsKey(tabTransform))
                _buttonTweens[tabTransform] = tween;
            else
                _buttonTweens.Add(tabTransform, tween);
        }

        /// <summary>
        /// When opened from None, the panel slides in. Any switch between tabs places it without
        /// animation.
        /// </summary>
        private void OnTabOpened(Enums.MenuTabs prevState, Enums.MenuTabs nextState)
        {
            ShowTab(_tabs.CurrentState, prevState != Enums.MenuTabs.None);
            MakeButtonBig(_tabs.CurrentState);
            // The event is raised after the panel and button are updated, and it carries both the
            // previous and the new tab.
            Utils.PersistentSingleton<Utils.EventManager>.Instance.TriggerEvent(new Events.LocationTabOpenEvent(prevState, nextState));
        }

        private void OnTabClose(Enums.MenuTabs prevState, Enums.MenuTabs nextState)
        {
            // CurrentState is read here as the tab being left, so this callback must run before
            // the state changes. Closing to None slides the panel out; a switch hides it at once.
            HideTab(_tabs.CurrentState, nextState != Enums.MenuTabs.None);
            // The button of the tab being left shrinks back to scale 1 with animation in both
            // cases.
            MakeButtonSmall(_tabs.CurrentState);
        }

        public void LoadTowerScene()
        {
            Utils.PersistentSingleton<SceneSystem>.Instance.ChangeScene("Tower");
        }

        /// <summary>
        /// Prepare the scene(hide some elements, etc.) before shooting a preview for the menu
        /// </summary>
        public void PrepareToTowerScreenshoot()
        {
            BottomMenu.gameObject.SetActive(false);
            BuildTab.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Return back after shooting
        /// </summary>
        public void ReturnFromTowerScreenshoot()
        {
            BottomMenu.gameObject.SetActive(true);
            BuildTab.gameObject.SetActive(true);
        }
    }
}
