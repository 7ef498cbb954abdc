/*
 * Runs a step-by-step tutorial around one click bonus object that the caller passes to Init. Init
 * gives that object a tower bonus and blocks picking. A state machine then walks through five
 * screens: a 3-second intro, an explanation, a wait for the bonus click, a confirmation and a
 * countdown screen. Steps change when the clock ticked in Update expires, when a
 * ClickBonusUsedEvent arrives, or when the public FirstScreenOk and ClickedScreenOk methods are
 * called. Each step's start handler fades its screen in and its end handler fades it out. The
 * object destroys itself if the tower bonus is inactive or once its remaining time runs out.
 */
using ClickBonuses;
using DG.Tweening;
using Enums;
using Events;
using Gamelogic.Extensions;
using UI;
using UI.LocationTabs;
using Utils;
using UnityEngine;
using Ease = DG.Tweening.Ease;

namespace Tutorials
{
    public class BonusesTutorial : AbstractTutorial
    {
        /// <summary>
        /// Steps in the order they are entered; None is the idle step before Init and has no
        /// handlers.
        /// </summary>
        private enum States
        {
            None,
            Zero,
            Start,
            ClickWait,
            Clicked,
            GoToTower
        }
        
        public ClickBonusSettings BonusSettings;

        [Header("Screens")]
        public CanvasGroup ZeroScreen;
        public CanvasGroup FirstScreen;
        public CanvasGroup ClickWaitScreen;
        public CanvasGroup SecondScreen;
        public CanvasGroup GoToTowerScreen;
        
        [Header("Hands")]
        public RectTransform ClickHand;

        private GameObject _bonusObject;
        private EventManager _eventManager;
        private StateMachine<States> _stateMachine;
        /// <summary>
        /// Countdown ticked from Update; it is null whenever no step is timed, and that stops the
        /// ticking.
        /// </summary>
        private Clock _clock;
        
        private void Awake()
        {
            if (BonusSettings == null)
            {
                BonusSettings = ResourceLoader.GetData<ClickBonusSettings>("ClickBonusSettings");
            }
            
            ResetScreen(ZeroScreen);
            ResetScreen(FirstScreen);
            ResetScreen(ClickWaitScreen);
            ResetScreen(SecondScreen);
            ResetScreen(GoToTowerScreen);
            
            
            // Every step except None gets a start handler and an end handler, with the middle
            // argument left null; the machine stays in None until Init moves it to Zero.
            _stateMachine = new StateMachine<States>();
            _stateMachine.AddState(States.None);
            _stateMachine.AddState(States.Zero, OnZeroStart, null, OnZeroEnd);
            _stateMachine.AddState(States.Start, OnFirstScreenStart, null, OnFirstScreenEnd);
            _stateMachine.AddState(States.ClickWait, OnClickWaitStart, null, OnClickWaitEnd);
            _stateMachine.AddState(States.Clicked, OnSecondScreenStart, null, OnSecondScreenEnd);
            _stateMachine.AddState(States.GoToTower, OnGoToTowerStart, null, OnGoToTowerEnd);
            _stateMachine.CurrentState = States.None;
        }
        
        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<ClickBonusUsedEvent>(OnBonusUsed);
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<ClickBonusUsedEvent>(OnBonusUsed);
        }
        
        private void Update()
        {
            if (_clock != null)
            {
                _clock.Update(Time.deltaTime);
            }
        }

        public void Init(GameObject bonusObject)
        {
            _bonusObject = bonusObject;
            
            var bonusScript = _bonusObject.GetComponent<ClickBonusObject>();
            // The bonus is built from the settings' TowerModifierValueFrom and TowerBonusDuration,
            // and CanPick stays false until the click-wait step, so the bonus cannot be taken
            // early.
            var bonus = new ClickBonusTower(BonusSettings.TowerModifierValueFrom, BonusSettings.TowerBonusDuration);
            bonusScript.SetBonus(bonus);
            bonusScript.CanPick = false;
            
            // Init must run after Awake, because Awake creates the state machine.
            _stateMachine.CurrentState = States.Zero;
        }
        
        private void OnBonusUsed(ClickBonusUsedEvent e)
        {
            // Bonus uses in any other step are ignored, so only a click made while the hand is
            // shown advances the tutorial.
            if (_stateMachine.CurrentState == States.ClickWait)
            {
                _stateMachine.CurrentState = States.Clicked;
            }
        }
        
        private void OnZeroStart(States prevstate, States nextstate)
        {
            ZeroScreen.FadeIn();
            
            // A new clock moves to Start after 3 seconds; it only advances while Update ticks it.
            _clock = new Clock();
            _clock.OnClockExpired += delegate
            {
                _stateMachine.CurrentState = States.Start;
            };
            _clock.Reset(3f);
            _clock.Unpause();
        }

        private void OnZeroEnd(States prevstate, States nextstate)
        {
            // Dropping the clock stops Update from ticking it, so its expiry handler cannot fire
            // again after Zero is left.
            _clock = null;
            ZeroScreen.FadeOut();
        }

        private void OnFirstScreenStart(States prevstate, States nextstate)
        {
            // Puts the location UI into a playable view: from None only the menu tab is cleared,
            // from Avatars the UI switches to Playing and the tab is cleared, and from any other
            // state it just switches to Playing.
            if (Singleton<LocationUiSystem>.Instance.State.CurrentState == LocationUiStates.None)
            {
                Singleton<LocationTabsSystem>.Instance.CurrentTab = MenuTabs.None; 
            } 
            else if (Singleton<LocationUiSystem>.Instance.State.CurrentState == LocationUiStates.Avatars)
            {
                Singleton<LocationUiSystem>.Instance.State.CurrentState = LocationUiStates.Playing;
                Singleton<LocationTabsSystem>.Instance.CurrentTab = MenuTabs.None;
            }
            else
            {
                Singleton<LocationUiSystem>.Instance.State.CurrentState = LocationUiStates.Playing;
            }
            
            FirstScreen.FadeIn();
            Singleton<ClickBonusSpawner>.Instance.PauseTween();
        }
        
        private void OnFirstScreenEnd(States prevstate, States nextstate)
        {
            FirstScreen.FadeOut();
        }
        
        private void OnClickWaitStart(States prevstate, States nextstate)
        {
            // Selection is opened for the tutorial, building selection is blocked and picking is
            // enabled on the bonus object; OnClickWaitEnd switches both selection flags back.
            Singleton<LocationUiSystem>.Instance.AllowSelectInTutorial = true;
            Singleton<LocationUiSystem>.Instance.AllowSelectBuilding = false;
            _bonusObject.GetComponent<ClickBonusObject>().CanPick = true;
            
            // The hand sits 50 units to the right of the bonus object along world x.
            ClickHand.transform.position = _bonusObject.transform.position + new Vector3(50, 0, 0);
            
            ClickWaitScreen.FadeIn();
        }
        
        private void OnClickWaitEnd(States prevstate, States nextstate)
        {
            Singleton<LocationUiSystem>.Instance.AllowSelectInTutorial = false;
            Singleton<LocationUiSystem>.Instance.AllowSelectBuilding = true;
            ClickWaitScreen.FadeOut();
        }
        
        private void OnSecondScreenStart(States prevstate, States nextstate)
        {
            SecondScreen.FadeIn();
        }
        
        private void OnSecondScreenEnd(States prevstate, States nextstate)
        {
            SecondScreen.FadeOut();
        }
        
        private void OnGoToTowerStart(States prevstate, States nextstate)
        {
            string placeName = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
            
            // If the tower bonus for the current location is no longer active, there is nothing to
            // count down, so the tutorial removes itself at once.
            if (!PersistentSingleton<ScoreSystem>.Instance.TowerBonusIsActive(placeName))
            {
                Destroy(gameObject);
                return;
            }

            // The countdown lasts as long as the bonus has left; for example, 1 minute 30 seconds
            // gives 90 seconds, and when it expires the tutorial object is destroyed.
            var seconds = (float)PersistentSingleton<ScoreSystem>.Instance.TowerBonusTimeLeft(placeName).TotalSeconds;
            
            _clock = new Clock();
            _clock.OnClockExpired += delegate
            {
                Destroy(gameObject);
            };
            _clock.Reset(seconds);
            _clock.Unpause();
            
            GoToTowerScreen.FadeIn();
        }
        
        private void OnGoToTowerEnd(States prevstate, States nextstate)
        {
            GoToTowerScreen.FadeOut();
        }
        
        /// <summary>
        /// Sets ClickWait unconditionally, whatever step is current.
        /// </summary>
        public void FirstScreenOk()
        {
            _stateMachine.CurrentState = States.ClickWait;
        }
        
        /// <summary>
        /// Enters GoToTower regardless of the current step.
        /// </summary>
        public void ClickedScreenOk()
        {
            _stateMachine.CurrentState = States.GoToTower;
        }
    }
}
