/*
 * Guides the player through placing and building one structure in a location, using a state
 * machine that shows a separate screen for each step. The first step is entered from Update right
 * after Start. Later steps advance on events: opening the Build tab, starting to move a building,
 * starting that building's upgrade, opening a popup and completing the upgrade. Each event is
 * accepted only in the step that expects it. The public Finish1 and Finish2 methods handle the
 * last two screens, and Finish2 destroys the object once its screen has faded out. While the
 * component is enabled, the location UI is held in tutorial mode.
 */
using System.Collections;
using DG.Tweening;
using Enums;
using Events;
using Gamelogic.Extensions;
using UI.LocationTabs;
using Utils;
using Locations;
using UnityEngine;
using Ease = DG.Tweening.Ease;

namespace Tutorials
{
    public class CityTutorial : AbstractTutorial
    {
        /// <summary>
        /// Steps in order of progression; Finish2 registers only a start handler, and its screen is
        /// faded out by the Finish2 method.
        /// </summary>
        private enum States
        {
            None,
            TabClick,
            TabInside,
            Move,
            BuildingClick,
            BuildingPopup,
            Finish1,
            Finish2
        }

        [Header("Links")]
        
        public CanvasGroup TabClickScreen;
        public CanvasGroup TabInsideScreen;
        public CanvasGroup MoveBuildingScreen;
        public CanvasGroup BuildingClickScreen;
        public CanvasGroup BuildingPopupScreen;
        public CanvasGroup FinishScreen1;
        public CanvasGroup FinishScreen2;
        public RectTransform BuildingMoveHand;
        /// <summary>
        /// Anchored position that the move hand travels to on each pass of the Move step's loop.
        /// </summary>
        public Vector3 BuildingMoveTargetPosition;

        private EventManager _eventManager;
        private Transform _prevParent;
        /// <summary>
        /// Building whose move started during TabInside; later steps match events to it by name and
        /// cast it to UserBuilding.
        /// </summary>
        private IBuilding _building;
        /// <summary>
        /// Set in Start and consumed by the first Update, which enters TabClick.
        /// </summary>
        private bool _needStartScreen;
        /// <summary>
        /// Hand anchored position captured when Move starts; each pass of the loop resets the hand
        /// there.
        /// </summary>
        private Vector3 _handStartPosition;
        private Tween _handMoveTween;
        private StateMachine<States> _stateMachine;

        private void Awake()
        {
            ResetScreen(TabClickScreen);
            ResetScreen(TabInsideScreen);
            ResetScreen(MoveBuildingScreen);
            ResetScreen(BuildingClickScreen);
            ResetScreen(BuildingPopupScreen);
            ResetScreen(FinishScreen1);
            ResetScreen(FinishScreen2);
            
            _stateMachine = new StateMachine<States>();
            _stateMachine.AddState(States.None);
            _stateMachine.AddState(States.TabClick, TabClickStart, null, TabClickEnd);
            _stateMachine.AddState(States.TabInside, TabInsideStart, null, TabInsideEnd);
            _stateMachine.AddState(States.Move, MoveStart, null, MoveEnd);
            _stateMachine.AddState(States.BuildingClick, BuildingClickStart, null, BuildingClickEnd);
            _stateMachine.AddState(States.BuildingPopup, BuildingPopupStart, null, BuildingPopupEnd);
            _stateMachine.AddState(States.Finish1, FinishStart1, null, FinishEnd1);
            _stateMachine.AddState(States.Finish2, FinishStart2);
            _stateMachine.CurrentState = States.None;
        }
        
        protected override void Start()
        {
            base.Start();
            _needStartScreen = true;
        }

        private void OnEnable()
        {
            // Tutorial mode is switched on at every enable and off at every disable, before the
            // event manager check, so it is cleared even when no listeners were added.
            Singleton<LocationUiSystem>.Instance.TutorialMode = true;
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BuildingUpgradeStartEvent>(OnUpgradeStart);
            _eventManager.AddListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            _eventManager.AddListener<BuildingMoveStartEvent>(OnBuildingMoveStart);
            _eventManager.AddListener<LocationTabOpenEvent>(OnTabOpened);
            _eventManager.AddListener<LocationPopupOpenEvent>(OnPopupOpened);
        }

        private void OnDisable()
        {
            Singleton<LocationUiSystem>.Instance.TutorialMode = false;
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<BuildingUpgradeStartEvent>(OnUpgradeStart);
            _eventManager.RemoveListener<BuildingUpgradeCompleteEvent>(OnUpgradeComplete);
            _eventManager.RemoveListener<BuildingMoveStartEvent>(OnBuildingMoveStart);
            _eventManager.RemoveListener<LocationTabOpenEvent>(OnTabOpened);
            _eventManager.RemoveListener<LocationPopupOpenEvent>(OnPopupOpened);
        }
        
        private void Update()
        {
            // The flag makes this transition happen exactly once, in the first Update after Start
            // rather than inside Start itself.
            if (_needStartScreen)
            {
                _needStartScreen = false;
                _stateMachine.CurrentState = States.TabClick;
            }
        }

        private void OnTabOpened(LocationTabOpenEvent e)
        {
            // Opening any other tab, or opening Build in a later step, is ignored.
            if (_stateMachine.CurrentState == States.TabClick && e.NextTab == MenuTabs.Build)
            {
                _stateMachine.CurrentState = States.TabInside;
            }
        }
        
        private void OnBuildingMoveStart(BuildingMoveStartEvent e)
        {
            // The moved building is remembered only on the TabInside to Move transition; moves
            // started in other steps leave it unchanged.
            if (_stateMachine.CurrentState == States.TabInside)
            {
                _building = e.Building;
                _stateMachine.CurrentState = States.Move;
            }
        }
        
        private void OnUpgradeStart(BuildingUpgradeStartEvent e)
        {
            // The step is tested first, so _building.Name is only read in Move, after
            // OnBuildingMoveStart has set it; an upgrade of any other building is ignored.
            if (_stateMachine.CurrentState == States.Move && string.Equals(e.Building.Name, _building.Name))
            {
                _stateMachine.CurrentState = States.BuildingClick;
            }
        }
        
        private void OnPopupOpened(LocationPopupOpenEvent e)
        {
            // Any popup opened during BuildingClick counts, because its type is not checked.
            if (_stateMachine.CurrentState == States.BuildingClick)
            {
                _stateMachine.CurrentState = States.BuildingPopup;
            }
        }
        
        /// <summary>
        /// Only the completion of the building placed in this tutorial, once its build has started,
        /// finishes; it is matched by name.
        /// </summary>
        private void OnUpgradeComplete(BuildingUpgradeCompleteEvent e)
        {
            // Accepting BuildingClick as well as BuildingPopup lets the tutorial finish even when
            // the build completes before any popup has been opened.
            if ((_stateMachine.CurrentState == States.BuildingClick || _stateMachine.CurrentState == States.BuildingPopup)
                && string.Equals(e.Building.Name, _building.Name))
            {
                _stateMachine.CurrentState = States.Finish1;
            }
        }

        private void OnBuildingPicked(BuildingPickStartEvent e)
        {
            if (_stateMachine.CurrentState == States.Move)
            {
                if (_handMoveTween != null)
                {
                    _handMoveTween.Kill(false);
                }
                
                BuildingMoveHand.GetComponent<HandScript>().enabled = false;
                StartCoroutine(StartMoveTween());
            }
        }
        
        private void OnBuildingDropped(BuildingPickEndEvent e)
        {
            if (_stateMachine.CurrentState == States.Move)
            {
                if (_handMoveTween != null)
                {
                    _handMoveTween.Kill(false);
                }
                
                StopAllCoroutines();
                
                BuildingMoveHand.anchoredPosition = _handStartPosition;
                BuildingMoveHand.GetComponent<HandScript>().enabled = true;
            }
        }

        private IEnumerator StartMoveTween()
        {
            // Each pass snaps the hand back to its start, then moves it to the target over 1 s
            // after a 0.3 s delay, then waits 1.6 s. That leaves it 0.3 s at the target (0.3 + 1.0
            // + 0.3 = 1.6). The step is rechecked only after each wait.
            while (_stateMachine.CurrentState == States.Move)
            {
                BuildingMoveHand.anchoredPosition = _handStartPosition;
                _handMoveTween = BuildingMoveHand.DOAnchorPos(BuildingMoveTargetPosition, 1f).SetEase(Ease.InOutSine).SetDelay(0.3f);
                
                yield return new WaitForSeconds(1.6f);
            }
        }
        
        private void TabClickStart(States prevstate, States nextstate)
        {
            // The button is found by name in the scene, and the hand is offset from it by two
            // thirds of the hand's own width and its full height; for example, a 90 by 60 rect
            // gives (60, 60).
            var tabButton = GameObject.Find("Building_Button");
            var handScript = TabClickScreen.GetComponentInChildren<HandScript>(true);
            var rectTransform = handScript.GetComponent<RectTransform>();
            handScript.transform.position = tabButton.transform.position + new Vector3(rectTransform.rect.size.x / 1.5f, rectTransform.rect.size.y, 0);
            TabClickScreen.FadeIn();
        }

        private void TabClickEnd(States prevstate, States nextstate)
        {
            TabClickScreen.FadeOut();
        }
        
        private void TabInsideStart(States prevstate, States nextstate)
        {
            TabInsideScreen.FadeIn();
        }

        private void TabInsideEnd(States prevstate, States nextstate)
        {
            TabInsideScreen.FadeOut();
        }
        
        private void MoveStart(States prevstate, States nextstate)
        {
            // Hides the cancel-move button, so the move cannot be cancelled during this step.
            Singleton<LocationUiSystem>.Instance.CancelMoveButton.gameObject.SetActive(false);
            MoveBuildingScreen.FadeIn();
            // The position is captured before HandScript is disabled and before the loop starts,
            // so StartMoveTween returns the hand here on every pass.
            _handStartPosition = BuildingMoveHand.anchoredPosition;
            
            if (_handMoveTween != null)
            {
                _handMoveTween.Kill(false);
            }
                
            // Disabling HandScript kills its own yoyo tween, which leaves the hand to the
            // StartMoveTween loop alone.
            BuildingMoveHand.GetComponent<HandScript>().enabled = false;
            StartCoroutine(StartMoveTween());
        }

        private void MoveEnd(States prevstate, States nextstate)
        {
            MoveBuildingScreen.FadeOut();
        }
        
        private void BuildingClickStart(States prevstate, States nextstate)
        {
            // The explicit cast throws if the moved building is not a UserBuilding.
            var building = (UserBuilding)_building;
            var handScript = BuildingClickScreen.GetComponentInChildren<HandScript>(true);
            var rectTransform = handScript.GetComponent<RectTransform>();
            // Places the hand below and to the left of the building, offset by two fifths of the
            // hand's width and half its height.
            handScript.transform.position = _building.gameObject.transform.position - new Vector3(rectTransform.rect.size.x / 2.5f, rectTransform.rect.size.y / 2, 0);

            // The screen fades in after a 1 s delay, and the building's upgrade timer is paused
            // only when that fade actually starts, so the build keeps running for about a second
            // first.
            BuildingClickScreen.FadeIn().SetDelay(1).OnStart(
                () =>
                {
                    building.UpgradeComponent.PauseTimer();
                });
            
            
            // Selection is enabled right away rather than after the delay, and BuildingClickEnd
            // switches it off again.
            Singleton<LocationUiSystem>.Instance.AllowSelectInTutorial = true;
        }

        private void BuildingClickEnd(States prevstate, States nextstate)
        {
            Singleton<LocationUiSystem>.Instance.AllowSelectInTutorial = false;
            BuildingClickScreen.FadeOut();
        }
        
        private void BuildingPopupStart(States prevstate, States nextstate)
        {
            var building = (UserBuilding)_building;
            var gems = building.UpgradeComponent.GetGemsCost();
            // A TutorialGemsEvent is sent only for a positive gem cost; a zero or negative cost
            // sends nothing.
            if (gems > 0)
            {
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new TutorialGemsEvent(gems));
            }

            BuildingPopupScreen.FadeIn();
        }

        private void BuildingPopupEnd(States prevstate, States nextstate)
        {
            // Leaving the popup step, including on upgrade completion, also closes the location
            // popup.
            Singleton<LocationUiSystem>.Instance.ClosePopup();
            BuildingPopupScreen.FadeOut();
        }
        
        private void FinishStart1(States prevstate, States nextstate)
        {
            FinishScreen1.FadeIn();
        }
        
        private void FinishEnd1(States prevstate, States nextstate)
        {
            FinishScreen1.FadeOut();
        }
        
        private void FinishStart2(States prevstate, States nextstate)
        {
            FinishScreen2.FadeIn();
        }
        
        public void Finish1()
        {
            // Advances to Finish2 from whatever step is current.
            _stateMachine.CurrentState = States.Finish2;
        }
        
        public void Finish2()
        {
            // The object is destroyed only after the fade-out tween completes.
            FinishScreen2.FadeOut(false).OnComplete(
                () =>
                {
                    Destroy(gameObject);
                });
        }
    }
}
