namespace UI.LocationTabs
{
    using System;
    using Ads;
    using Assets.Scripts.Utils;
    using CodeStage.AntiCheat.ObscuredTypes;
    using DG.Tweening;
    using Enums;
    using Events;
    using Gamelogic.Extensions;
    using Lean.Touch;
    using Locations;
    using Sound;
    using UnityEngine;
    using Utils;

    /// <summary>
    /// Drives the city screen through one state machine. Each state's start and end handlers show
    /// and hide its own panels, so changing State.CurrentState is the only way panels should be
    /// switched.
    /// </summary>
    public class LocationUiSystem : Singleton<LocationUiSystem>
    {
        [Header("Links")]
        public LocationTabsSystem TabsSystem;
        public CanvasGroup TowerButton;
        public PopupBuildingPanel BuildingPopup;
        public CanvasGroup AchievementsPanel;
        public CanvasGroup LeaderboardsPanel;
        public CanvasGroup AvatarsPanel;
        public CanvasGroup WorkersPanel;
        public CanvasGroup SpecialsPanel;
        public CanvasGroup QuestsPanel;
        public CanvasGroup X2PopupPanel;
        public CanvasGroup X2SuccessPanel;
        public BuildingsOverlaySystem BuildingOverlays;
        public CanvasGroup PrestigePanel;
        public CanvasGroup LocationTitle;
        public CanvasGroup CancelMoveButton;
        public CanvasGroup GemsPanel;
        public RectTransform PassiveSidePanel;
        public RectTransform X2BoosterIcon;
        public UnityEngine.UI.Button LeaderboardButton;
        public UnityEngine.UI.Button AchievementsButton;
        public RectTransform[] SideButtons;
        public RectTransform[] HeaderTransforms;
        [HideInInspector] public bool TutorialMode = false;
        [HideInInspector] public bool AllowSelectInTutorial = false;

        public bool AllowSelectBuilding = true;

        public StateMachine<LocationUiStates> State;

        /// <summary>
        /// Three slots, one for each tween started in OnAchievStart and OnAchievEnd: the panel,
        /// prestige and title. Adding a faded element means growing this array as well.
        /// </summary>
        private Tween[] _achievTweens = new Tween[3];
        /// <summary>
        /// Four slots, matching the leaderboard panel, prestige, title and gems tweens set in the
        /// leaderboard handlers.
        /// </summary>
        private Tween[] _leaderboardTweens = new Tween[4];

        private EventManager _eventManager;
        private UserBuilding _selectedBuilding;
        private Tween _popupTween;
        private Tween _avatarsTween;
        private Tween _questsTween;
        private Tween _specialsTween;
        private Tween _workersTween;
        private Tween _bottomMenuTween;
        /// <summary>
        /// Saved on the first finger's press so that tap and swipe can judge the state as it was
        /// when the touch began. A touch that starts while a panel or tab is open then never counts
        /// as a play tap, even if the panel has closed before the finger lifts.
        /// </summary>
        private LocationUiStates _onFingerDownState;
        /// <summary>
        /// Same snapshot for the bottom menu. A tap whose press closed a tab must not also select a
        /// building underneath it.
        /// </summary>
        private bool _onFingerDownTabOpened;

        // Awake es llamado antes de Start()
        private void Awake()
        {
            Init();
        }

        // Creacion de la maquina de estado de la UI y desactivacion de los paneles en el canvas no visibles en el comienzo
        public void Init()
        {
            State = new StateMachine<LocationUiStates>();

            State.AddState(LocationUiStates.Playing, OnPlayingStart, null, OnPlayingEnd);
            State.AddState(LocationUiStates.Moving, OnMovingStart, null, OnMovingEnd);
            State.AddState(LocationUiStates.Popup, OnPopupStart, null, OnPopupEnd);
            // Tab has no enter or exit handlers, so switching into it changes no panels here.
            State.AddState(LocationUiStates.Tab);
            State.AddState(LocationUiStates.Achievements, OnAchievStart, null, OnAchievEnd);
            State.AddState(LocationUiStates.Leaderboard, OnLeaderboardStart, null, OnLeaderboardEnd);
            State.AddState(LocationUiStates.Avatars, OnAvatarsStart, null, OnAvatarsEnd);
            State.AddState(LocationUiStates.Quests, OnQuestsStart, null, OnQuestsEnd);
            State.AddState(LocationUiStates.Workers, OnWorkersStart, null, OnWorkersEnd);
            State.AddState(LocationUiStates.Specials, OnSpecialsStart, null, OnSpecialsEnd);
            State.AddState(LocationUiStates.X2AdPopup, OnX2AdPopupStart, null, OnX2AdPopupEnd);
            State.AddState(LocationUiStates.X2AdSuccess, OnX2PopupSuccessStart, null, OnX2PopupSuccessEnd);

            // Desactivando los paneles en el comienzo
            BuildingPopup.gameObject.SetActive(false);

            // Panels start inactive with alpha 0 so the first FadeIn runs from fully hidden.
            AchievementsPanel.gameObject.SetActive(false);
            AchievementsPanel.alpha = 0f;

            LeaderboardsPanel.gameObject.SetActive(false);
            LeaderboardsPanel.alpha = 0f;

            CancelMoveButton.gameObject.SetActive(false);
            CancelMoveButton.alpha = 0;

            AvatarsPanel.gameObject.SetActive(false);
            AvatarsPanel.alpha = 0;
            // The position is reset to zero because these panels may be placed elsewhere in the
            // scene for editing. Code here only fades them and never moves them.
            AvatarsPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            QuestsPanel.gameObject.SetActive(false);
            QuestsPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            WorkersPanel.gameObject.SetActive(false);
            WorkersPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            X2PopupPanel.gameObject.SetActive(false);
            X2PopupPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            X2SuccessPanel.gameObject.SetActive(false);
            X2SuccessPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        // Inicialmente, el estado de la UI de la ventada del juego es Playing y este estado se queda activo hasta que el usuario interactue con los diferentes botones
        // por ejemplo, auleadores o popups
        private void Start()
        {
            // This is set in Start rather than in Init so OnPlayingStart runs after every Awake
            // has finished. It fades in the tower button and enables overlays and side buttons
            // from the first frame.
            State.CurrentState = LocationUiStates.Playing;
        }

        // Cuando el script esta activo, inicializa los eventos y las funciones del scritp
        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<BuildingMoveStartEvent>(OnBuildingMoveStart);
            _eventManager.AddListener<BuildingMoveEndEvent>(OnBuildingMoveEnd);
            _eventManager.AddListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
            _eventManager.AddListener<X2BoosterUsed>(OnX2BoosterUsed);
            _eventManager.AddListener<VideoAdRewardEvent>(OnVideoAdRewarded);
            _eventManager.AddListener<VideoAdClosedEvent>(OnVideoAdClosed);

            LeanTouch.OnFingerDown += OnFingerDown;
            LeanTouch.OnFingerTap += OnFingerTap;
            LeanTouch.OnFingerSwipe += OnFingerSwipe;

            // The booster may have changed while this object was disabled, when no X2BoosterUsed
            // event could arrive, so the icon is synced on each enable.
            X2BoosterIcon.gameObject.SetActive(PersistentSingleton<ScoreSystem>.Instance.X2BoosterIsActive);
        }

        // Cuando el script se apaga, quita los eventos y funciones que fueron anadidos con el script activo
        private void OnDisable()
        {
            _eventManager.RemoveListener<BuildingMoveStartEvent>(OnBuildingMoveStart);
            _eventManager.RemoveListener<BuildingMoveEndEvent>(OnBuildingMoveEnd);
            _eventManager.RemoveListener<PurchaseSuccessEvent>(OnPurchaseSuccess);
            _eventManager.RemoveListener<X2BoosterUsed>(OnX2BoosterUsed);
            _eventManager.RemoveListener<VideoAdRewardEvent>(OnVideoAdRewarded);
            _eventManager.RemoveListener<VideoAdClosedEvent>(OnVideoAdClosed);

            LeanTouch.OnFingerDown -= OnFingerDown;
            LeanTouch.OnFingerTap -= OnFingerTap;
            LeanTouch.OnFingerSwipe -= OnFingerSwipe;
        }

        // Manejando el estado de la UI de acuerdo si la ventana del juego esta en su estado regular o cuando hay un popup activo
        private void Update()
        {
            // Outside the tutorial, while in Playing, the tower button, overlays and side buttons
            // follow the bottom menu every frame. They are hidden whenever a tab is open.
            if (!TutorialMode)
            {
                if (State.CurrentState == LocationUiStates.Playing)
                {
                    TowerButton.gameObject.SetActive(TabsSystem.CurrentTab == MenuTabs.None);
                    BuildingOverlays.gameObject.SetActive(TabsSystem.CurrentTab == MenuTabs.None);
                    foreach (var sideButton in SideButtons)
                    {
                        sideButton.gameObject.SetActive(TabsSystem.CurrentTab == MenuTabs.None);
                    }
                }
                else if (State.CurrentState != LocationUiStates.Avatars && TabsSystem.CurrentTab != MenuTabs.None)
                {
                    State.CurrentState = LocationUiStates.Playing;
                }

                // The back key is ignored in tutorial mode.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    BackPressed();
                }
            }

            // In tutorial mode these stay hidden every frame, overriding anything a state handler
            // turned on.
            if (TutorialMode)
            {
                foreach (var sideButton in SideButtons)
                {
                    sideButton.gameObject.SetActive(false);
                }
                TowerButton.gameObject.SetActive(false);
            }
        }

        // Si la UI es llevada hasta el estado Playing, se activan todos los componentes relacionados con ese estado
        private void OnPlayingStart(LocationUiStates prevState, LocationUiStates nextState)
        {
            TweenHelper.FadeIn(TowerButton, 0.3f);
            BuildingOverlays.gameObject.SetActive(true);
            foreach (var sideButton in SideButtons)
            {
                sideButton.gameObject.SetActive(true);
            }
        }
        // Si la UI sale del estado Playing, se desactivan todos los componentes relacionados con ese estado
        private void OnPlayingEnd(LocationUiStates prevState, LocationUiStates nextState)
        {
            // The true argument is passed on every fade-out of a panel that Init deactivated. Keep
            // the same argument when adding panels so they behave alike.
            TweenHelper.FadeOut(TowerButton, true);
            BuildingOverlays.gameObject.SetActive(false);
            foreach (var sideButton in SideButtons)
            {
                sideButton.gameObject.SetActive(false);
            }
        }

        // Si el edificio es movido, el botton del menu se desaparece y se activa el boton para cancelar el movimiento
        private void OnMovingStart(LocationUiStates prevState, LocationUiStates nextState)
        {
            // Any running bottom menu fade is killed first, so a quick start and cancel of a move
            // cannot leave two tweens fighting over its alpha.
            if (_bottomMenuTween != null && _bottomMenuTween.IsPlaying())
            {
                _bottomMenuTween.Kill();
            }
            LeaderboardButton.gameObject.SetActive(false);
            AchievementsButton.gameObject.SetActive(false);
            // Any open tab is closed so the bottom menu fades out empty.
            TabsSystem.CurrentTab = MenuTabs.None;
            _bottomMenuTween = TweenHelper.FadeOut(TabsSystem.BottomMenu, true);
            TweenHelper.FadeIn(CancelMoveButton);
        }
        // Si la UI deja de estar en el estado de movimiento, se regresa el boton del menu y se desactiva el boton de cancelar movimiento
        private void OnMovingEnd(LocationUiStates prevState, LocationUiStates nextState)
        {
            if (_bottomMenuTween != null && _bottomMenuTween.IsPlaying())
            {
                _bottomMenuTween.Kill();
            }
            LeaderboardButton.gameObject.SetActive(true);
            AchievementsButton.gameObject.SetActive(true);
            _bottomMenuTween = TweenHelper.FadeIn(TabsSystem.BottomMenu);
            TweenHelper.FadeOut(CancelMoveButton, true);
            // This runs on every exit from Moving: after a cancel, after a BuildingMoveEndEvent,
            // and after any other state change. FieldEditor is always told to complete the move,
            // whatever ended it.
            Singleton<FieldEditor>.Instance.CompleteMove(true);
        }

        // Al abrir el popup del edificio se dispara el evento LocationPopupOpenEvent, se cierra la pestana del menu
        // y se muestra el popup
        private void OnPopupStart(LocationUiStates prevState, LocationUiStates nextState)
        {
            // The event carries the state being entered and fires before the tab closes and the
            // popup fades in.
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new LocationPopupOpenEvent(nextState));
            TabsSystem.CurrentTab = MenuTabs.None;
            // A running fade is killed before a new one starts, so reopening during a fade-out
            // cannot be finished off by the old tween. The same pattern is used in every handler
            // below.
            if (_popupTween != null && _popupTween.IsPlaying())
            {
                _popupTween.Kill();
            }
            _popupTween = TweenHelper.FadeIn(BuildingPopup.CanvasGroup);
        }

        // Al cerrar el popup del edificio se oculta el popup
        private void OnPopupEnd(LocationUiStates prevState, LocationUiStates nextState)
        {
            if (_popupTween != null && _popupTween.IsPlaying())
            {
                _popupTween.Kill();
            }
            _popupTween = TweenHelper.FadeOut(BuildingPopup.CanvasGroup, true);
        }

        // Si la ventana tiene como estado activo los logros del juego
        // se ocultan del canvas los paneles de prestigio y titulo para no tener interferencia visual
        private void OnAchievStart(LocationUiStates prevState, LocationUiStates nextState)
        {
            TabsSystem.CurrentTab = MenuTabs.None;
            for (var i = 0; i < _achievTweens.Length; i++)
            {
                if (_achievTweens[i] != null && _achievTweens[i].IsPlaying())
                {
                    _achievTweens[i].Kill();
                }
            }
            _achievTweens[0] = TweenHelper.FadeIn(AchievementsPanel);
            _achievTweens[1] = TweenHelper.FadeOut(PrestigePanel, true);
            _achievTweens[2] = TweenHelper.FadeOut(LocationTitle, true);
        }

        // cuando el estado deja de ser el de los logros del juego, se activan los paneles del prestigio y del titulo
        // y se desactiva el del logro
        private void OnAchievEnd(LocationUiStates prevState, LocationUiStates nextState)
        {
            for (var i = 0; i < _achievTweens.Length; i++)
            {
                if (_achievTweens[i] != null && _achievTweens[i].IsPlaying())
                {
                    _achievTweens[i].Kill();
                }
            }
            _achievTweens[0] = TweenHelper.FadeOut(AchievementsPanel, true);
            _achievTweens[1] = TweenHelper.FadeIn(PrestigePanel);
            _achievTweens[2] = TweenHelper.FadeIn(LocationTitle);
        }

        // Si la ventana tiene como estado activo el leaderboard del juego 
        // se ocultan del canvas los paneles de prestigio, titulo y gemas para no tener interferencia visual
        private void OnLeaderboardStart(LocationUiStates prevState, LocationUiStates nextState)
        {
            TabsSystem.CurrentTab = MenuTabs.None;
            for (var i = 0; i < _leaderboardTweens.Length; i++)
            {
                if (_leaderboardTweens[i] != null && _leaderboardTweens[i].IsPlaying())
                {
                    _leaderboardTweens[i].Kill();
                }
            }
            _leaderboardTweens[0] = TweenHelper.FadeIn(LeaderboardsPanel);
            _leaderboardTweens[1] = TweenHelper.FadeOut(PrestigePanel, true);
            _leaderboardTweens[2] = TweenHelper.FadeOut(LocationTitle, true);
            _leaderboardTweens[3] = TweenHelper.FadeOut(GemsPanel, true);
        }

        // cuando el estado deja de ser el leaderbord del juego, se activan los paneles del prestigio, del titulo y de gemas
        // y se desactiva el del leaderboard
        private void OnLeaderboardEnd(LocationUiStates prevState, LocationUiStates nextState)
        {
            for (var i = 0; i < _leaderboardTweens.Length; i++)
            {
                if (_leaderboardTweens[i] != null && _leaderboardTweens[i].IsPlaying())
                {
                    _leaderboardTweens[i].Kill();
                }
            }
            _leaderboardTweens[0] = TweenHelper.FadeOut(LeaderboardsPanel, true);
            _leaderboardTweens[1] = TweenHelper.FadeIn(PrestigePanel);
            _leaderboardTweens[2] = TweenHelper.FadeIn(LocationTitle);
            _leaderboardTweens[3] = TweenHelper.FadeIn(GemsPanel);
        }

        // El componente bottom menu deja de ser interactuable
        private void OnAvatarsStart(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            // The bottom menu is disabled while avatars are open. Update relies on this by leaving
            // the Avatars state alone when a tab is open.
            TabsSystem.BottomMenu.interactable = false;
            if (_avatarsTween != null && _avatarsTween.IsPlaying())
            {
                _avatarsTween.Kill();
            }
            _avatarsTween = TweenHelper.FadeIn(AvatarsPanel);
        }

        // Al salir del estado de avatares, se vuelve interactuable el menu
        private void OnAvatarsEnd(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            TabsSystem.BottomMenu.interactable = true;
            if (_avatarsTween != null && _avatarsTween.IsPlaying())
            {
                _avatarsTween.Kill();
            }
            _avatarsTween = TweenHelper.FadeOut(AvatarsPanel, true);
        }

        // Si la ventana tiene como estado activo quests y laas busquedas de los NPCS
        private void OnQuestsStart(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            if (_questsTween != null && _questsTween.IsPlaying())
            {
                _questsTween.Kill();
            }
            _questsTween = TweenHelper.FadeIn(QuestsPanel);
        }

        // cuando el estado deja de ser el de las quests del juego, se desactiva el panel de quests
        private void OnQuestsEnd(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            if (_questsTween != null && _questsTween.IsPlaying())
            {
                _questsTween.Kill();
            }
            _questsTween =  TweenHelper.FadeOut(QuestsPanel, true);
        }

        // obtiene del ui specials (manager) el panel activo y se abre
        private void OnSpecialsStart(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            // The field is overwritten on each entry with whatever panel SpecialsUi reports at
            // that moment. OnSpecialsEnd then fades out the same panel that was opened, not the
            // one assigned in the inspector.
            SpecialsPanel = Singleton<Assets.Scripts.UI.LocationTabs.SpecialsUi>.Instance.GetCurrentPanel();
            if (_specialsTween != null && _specialsTween.IsPlaying())
            {
                _specialsTween.Kill();
            }
            _specialsTween = TweenHelper.FadeIn(SpecialsPanel);
        }

        // se cierra el ui del specials (manager)
        private void OnSpecialsEnd(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            if (_specialsTween != null && _specialsTween.IsPlaying())
            {
                _specialsTween.Kill();
            }
            _specialsTween = TweenHelper.FadeOut(SpecialsPanel, true);
        }

        // se muestra el panel de los trabajadores del jugador
        private void OnWorkersStart(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            if (_workersTween != null && _workersTween.IsPlaying())
            {
                _workersTween.Kill();
            }
            _workersTween = TweenHelper.FadeIn(WorkersPanel);
        }

        // se oculta el panel de los trabajadores del jugador
        private void OnWorkersEnd(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            if (_workersTween != null && _workersTween.IsPlaying())
            {
                _workersTween.Kill();
            }
            _workersTween = TweenHelper.FadeOut(WorkersPanel, true);
        }

        // Se activa la pantalla para que pueda ver un video y obtener el X2
        private void OnX2AdPopupStart(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            TweenHelper.FadeIn(X2PopupPanel);
        }

        // Se oculta la pantalla para obtener el X2 por ver un video
        private void OnX2AdPopupEnd(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            TweenHelper.FadeOut(X2PopupPanel, true);
        }

        // Mensaje de exito al obtener el X2 por ver un video
        private void OnX2PopupSuccessStart(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            TweenHelper.FadeIn(X2SuccessPanel);
        }

        // Oculta el mensaje de exito del X2
        private void OnX2PopupSuccessEnd(LocationUiStates prevstate, LocationUiStates nextstate)
        {
            TweenHelper.FadeOut(X2SuccessPanel, true);
        }

        // Al comenzar el movimiento de un edificio, la UI pasa al estado Moving
        private void OnBuildingMoveStart(BuildingMoveStartEvent e)
        {
            // Entering Moving runs OnMovingStart, which hides the leaderboard and achievements
            // buttons and the bottom menu.
            State.CurrentState = LocationUiStates.Moving;
        }

        // se desactiva la opcion de mover
        private void OnBuildingMoveEnd(BuildingMoveEndEvent e)
        {
            // Leaving Moving this way also runs OnMovingEnd, which calls CompleteMove(true) on
            // FieldEditor.
            State.CurrentState = LocationUiStates.Playing;
        }

        // Cuando el primer dedo toca la pantalla, se guarda el estado actual y si hay una tab del menu (bottom menu) abierta
        private void OnFingerDown(LeanFinger leanFinger)
        {
            // Only the first finger is tracked, so a second finger during a pinch cannot overwrite
            // the snapshot.
            if (leanFinger.Index != 0)
                return;

            _onFingerDownState = State.CurrentState;
            _onFingerDownTabOpened = TabsSystem.CurrentTab != MenuTabs.None;
        }

        // Esta funcion es valida si el usuario toca la pantalla o si se ha dado click sobre algun elemento de la ventana de juego
        // se validan diferentes estados para saber si el ususario esta interactuando con algun componente que requiere un click
        // si hay un popup, se cierra automaticamente 
        private void OnFingerTap(LeanFinger leanFinger)
        {
            var mainUiSystem = PersistentSingleton<MainUiSystem>.Instance;

            // si se ha cambiado de pantalla y hay un popup abierto, ademas no se permite aun la interaccion del tap
            // se cancelan todos los eventos que tengan serie con la pantalla de juego
            if (mainUiSystem.CurrentScreen != Enums.MenuScreens.Locations
                    && mainUiSystem.CurrentPopup != Enums.Popups.None)
            {
                // While another screen and a popup are both up, taps are ignored. The one
                // exception is the Tutorial popup when AllowSelectInTutorial is set.
                if ((mainUiSystem.CurrentPopup != Enums.Popups.Tutorial) || !AllowSelectInTutorial)
                {
                    return;
                }
            }

            // cuando se da click sobre la imagen del edificio esto abre por default un popup con la info
            // y los botones de la informacion del edificio
            if (State.CurrentState == LocationUiStates.Popup)
            {
                // A first-finger tap outside the GUI closes the building popup and is used up. It
                // can never select another building in the same tap.
                if (!leanFinger.IsOverGui && leanFinger.Index == 0)
                {
                    ClosePopup();
                    return;
                }
            }

            // A tap selects only when it is off the GUI, the state is Playing both at press and
            // now, no tab was open at press, and the bottom menu is fully faded in. An alpha below
            // 1 means the menu is still mid-fade. Only the first finger counts.
            if (leanFinger.IsOverGui || _onFingerDownState != LocationUiStates.Playing || State.CurrentState != LocationUiStates.Playing
                || _onFingerDownTabOpened || TabsSystem.BottomMenu.alpha < 1f || leanFinger.Index != 0)
            {
                return;
            }

            // The tile lookup comes first. The raycast below only fills in a building when the
            // tile held none.
            var isoTilePosition = Utils.IsoHelper.GetIsoTilePosition(Field.Instance.World, leanFinger);

            var building = Field.Instance.GetTileObject(isoTilePosition) as UserBuilding;

            // The depth is the camera's distance to the z = 0 plane. For a camera at z = -10 the
            // touch is projected 10 units forward onto that plane.
            var worldPos = leanFinger.GetWorldPosition(-Camera.main.transform.position.z);
            // This casts a short ray of length 1 from the touch point along (1, 1). It effectively
            // collects the colliders at or just beside the touched spot.
            var raycastHit = Physics2D.RaycastAll(worldPos, Vector2.one, 1);

            global::ClickBonuses.ClickBonusObject cbo = null;
            // A valid bonus object ends the loop and takes priority over any building found by the
            // tile lookup or by an earlier hit. A tagged object without ClickBonusObject is logged
            // and skipped.
            foreach (var physicsHit in raycastHit)
            {
                if (physicsHit.collider != null)
                {
                    if (physicsHit.collider.gameObject.CompareTag("BonusObject"))
                    {
                        cbo = physicsHit.collider.gameObject.GetComponent<global::ClickBonuses.ClickBonusObject>();
                        if (cbo == null)
                        {
                            Debug.LogErrorFormat("GO no have click bonus data: {0}", physicsHit.collider.gameObject.name);
                            continue;
                        }
                        break;
                    }
                    else
                    {
                        // The first non-bonus collider with a UserBuilding parent is used only
                        // when the tile lookup returned nothing.
                        if (building == null)
                        {
                            building = physicsHit.collider.GetComponentInParent<UserBuilding>();                            
                        }
                    }
                }
            }

            // A bonus object that cannot be picked yet falls through, so the building under it may
            // still be selected.
            if (cbo != null && cbo.CanPick)
            {
                cbo.SetUsed();
                return;
            }
            else
            {
                if (building != null && AllowSelectBuilding)
                {
                    // A passive income building whose timer has run out and that is not upgrading
                    // collects its coins instead of opening the popup. In every other case the
                    // popup opens.
                    if (building.BonusType == BonusType.PassiveIncome && building.PassiveComponent.TimeLeft <= 0 && !building.UpgradeComponent.UpgradeInProgress)
                    {
                        // si el edificio da ingresos el sistema permite obtener sus ganancias si es que estas ya estan disponibles para el usuario
                        building.PassiveComponent.PickCoins();
                        return;
                    }
                    else
                    {
                        // si algun edificio es seleccionado, se abre un popup con la informacion unica de cada edificio, y las opciones de mover y mejorar
                        ShowBuildingPopup(building);
                    }
                }
            }
        }

        // cuando el usuario desliza el dedo hacia la derecha en la pantalla principal, se pasa a la pantalla a la izquierda de los locations
        private void OnFingerSwipe(LeanFinger leanFinger)
        {
            // A right swipe leaves for the screen on the left only on the bare city (the Empty
            // screen) with no main popup and outside the tutorial.
            if (!TutorialMode && leanFinger.IsToRight() && PersistentSingleton<MainUiSystem>.Instance.CurrentPopup == Enums.Popups.None
                    && PersistentSingleton<MainUiSystem>.Instance.CurrentScreen == Enums.MenuScreens.Empty)
            {
                // From these states the swipe leaves directly without closing the state first.
                // Avatars and Moving are not listed, so a swipe does nothing in them.
                if (State.CurrentState == LocationUiStates.Popup
                    || State.CurrentState == LocationUiStates.Achievements
                    || State.CurrentState == LocationUiStates.Leaderboard
                    || State.CurrentState == LocationUiStates.Specials
                    || State.CurrentState == LocationUiStates.Workers
                    || State.CurrentState == LocationUiStates.Quests
                    || State.CurrentState == LocationUiStates.X2AdPopup
                    || State.CurrentState == LocationUiStates.X2AdSuccess)
                {
                    PersistentSingleton<MainUiSystem>.Instance.ShowScreen(Enums.MenuScreens.Locations, Direction.Left);
                }
                else if (State.CurrentState == LocationUiStates.Playing)
                {
                    // In Playing, the press must also have started in Playing with no tab open. A
                    // swipe that begins on an open tab therefore does not leave the screen.
                    if (_onFingerDownState == LocationUiStates.Playing && !_onFingerDownTabOpened)
                    {
                        PersistentSingleton<MainUiSystem>.Instance.ShowScreen(Enums.MenuScreens.Locations, Direction.Left);
                    }
                }
            }
        }

        // Cuando se da back de la consola, en la vista locations, se puede cerrar una ventana de popup
        // desde la ventana regresa a la vista principal de locations
        // Desde aqui tambien ees posible llevar el bottom menu a un estado diferente
        private void BackPressed()
        {
            // Back is ignored while a main popup is shown, on a menu screen over the city, or while
            // a screen transition is running.
            if (PersistentSingleton<MainUiSystem>.Instance.CurrentPopup == Enums.Popups.None
                    && PersistentSingleton<MainUiSystem>.Instance.CurrentScreen == Enums.MenuScreens.Empty
                    && !PersistentSingleton<MainUiSystem>.Instance.ScreenIsMooving)
            {
                if (State.CurrentState == LocationUiStates.Playing)
                {
                    // Back works in steps: first it closes an open tab, and only then does it
                    // leave the screen.
                    if (TabsSystem.CurrentTab == MenuTabs.None)
                    {
                        PersistentSingleton<MainUiSystem>.Instance.ShowScreen(MenuScreens.Locations, Direction.Left);
                    }
                    else
                    {
                        TabsSystem.CurrentTab = MenuTabs.None;
                    }
                }
                else if (State.CurrentState == LocationUiStates.Popup
                    || State.CurrentState == LocationUiStates.Achievements
                    || State.CurrentState == LocationUiStates.Leaderboard
                    || State.CurrentState == LocationUiStates.Avatars
                    || State.CurrentState == LocationUiStates.Quests
                    || State.CurrentState == LocationUiStates.Workers
                    || State.CurrentState == LocationUiStates.Specials
                    || State.CurrentState == LocationUiStates.X2AdPopup
                    || State.CurrentState == LocationUiStates.X2AdSuccess)
                {
                    ClosePopup();
                }
            }
        }

        // Si el usuario realiza una compra y el estado actual es Specials, esta funcion se activa y el estado tambien sale de Specials
        private void OnPurchaseSuccess(PurchaseSuccessEvent e)
        {
            // A successful purchase closes the specials panel only when it is the current state.
            // Purchases made elsewhere leave the state unchanged.
            if (State.CurrentState == LocationUiStates.Specials)
            {
                State.CurrentState = LocationUiStates.Playing;
            }
        }

        // Cuando se usa el X2, se muestra su icono
        private void OnX2BoosterUsed(X2BoosterUsed e)
        {
            // The icon is only turned on here. Turning it off happens through the OnEnable sync.
            X2BoosterIcon.gameObject.SetActive(true);
        }

        // si el video recompensado es el del X2, se muestra el mensaje de exito
        private void OnVideoAdRewarded(VideoAdRewardEvent e)
        {
            if (e.AdSource == Enums.VideoAdSources.X2Booster)
            {
                // This switches to the success state whatever the current state is, so whatever
                // panel is open is closed by its end handler.
                State.CurrentState = LocationUiStates.X2AdSuccess;
            }
        }

        // si se cierra el video mientras el popup del X2 esta abierto, se vuelve al estado Playing
        private void OnVideoAdClosed(VideoAdClosedEvent e)
        {
            // Closing the video returns to Playing only from the offer popup. If the reward
            // already moved the state to X2AdSuccess, the success message stays.
            if (State.CurrentState == LocationUiStates.X2AdPopup)
            {
                State.CurrentState = LocationUiStates.Playing;
            }
        }

        // Se abre la ventana popup del edificio por default, con los botones de mover y mejorar
        public void ShowBuildingPopup(UserBuilding building)
        {
            // This is stored for MoveBuilding. It stays set after the popup closes and is replaced
            // only by the next popup.
            _selectedBuilding = building;
            BuildingPopup.SetBuilding(building);
            // The building is passed to the popup before the state change, so it is filled in
            // before OnPopupStart fades it in.
            State.CurrentState = LocationUiStates.Popup;
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
        }

        // se activa el ui de las logros disponibles
        public void ShowAchivementsPanel()
        {
            // Each Show method toggles. Calling it while its own state is active closes that state
            // through ClosePopup, which plays its own click sound.
            if (State.CurrentState == LocationUiStates.Achievements)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.Achievements;
            }
        }

        // se activa el ui del leaderbord
        public void ShowLeaderboardsPanel()
        {
            if (State.CurrentState == LocationUiStates.Leaderboard)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.Leaderboard;
            }
        }

        // se activa el ui de los avatares del jugador
        public void ShowAvatarsPanel()
        {
            if (State.CurrentState == LocationUiStates.Avatars)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.Avatars;
            }
        }

        // se activa el ui de las quets y busquedas de los NPCS
        public void ShowQuestsPanel()
        {
            if (State.CurrentState == LocationUiStates.Quests)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.Quests;
            }
        }

        // se activa el ui de especiales
        public void ShowSpecialsPanel()
        {
            if (State.CurrentState == LocationUiStates.Specials)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.Specials;
            }
        }

        // se activa el ui de los trabajadores del jugador
        public void ShowWorkersPanel()
        {
            if (State.CurrentState == LocationUiStates.Workers)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.Workers;
            }
        }

        // en uno de los botones laterales tenemos la opcion de obtener el X2 viendo un video
        // el ui gestiona aqui esa opcion
        public void ShowX2VideoPanel()
        {
            if (State.CurrentState == LocationUiStates.X2AdPopup)
            {
                ClosePopup();
            }
            else
            {
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                State.CurrentState = LocationUiStates.X2AdPopup;
            }
        }

        // cerrar la ventana de popup y volver a estado Playing
        public void ClosePopup()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            State.CurrentState = LocationUiStates.Playing;
        }

        // La opcion de mover un edificio a otra parte de la ventana de locations
        // de esto es responsible lo editor de locations
        public void MoveBuilding()
        {
            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            // The building last shown in the popup is moved. FieldEditor raises the move events
            // that switch this UI into Moving.
            Singleton<FieldEditor>.Instance.StartMove(_selectedBuilding, false);
        }

        // Opcion en la pagina de locations para que el usuario acceda a ver un video y obtener el X2
        public void ShowX2BoosterAd()
        {
            PersistentSingleton<AdService>.Instance.ShowVideo(VideoAdSources.X2Booster);
            // The pref is cleared right after the video is requested, without waiting for the
            // reward or close events.
            ObscuredPrefs.SetBool(PrefNames.X2TweenPaused, false);
        }

        // el ui desactiva elementos de la ventana del juego para tomar la captura de pantalla del juego 
        public void PrepareToTowerScreenshoot()
        {
            // These are switched off directly, without fades, so they are gone in the same frame
            // the screenshot is taken.
            TowerButton.gameObject.SetActive(false);
            GemsPanel.gameObject.SetActive(false);
            PassiveSidePanel.gameObject.SetActive(false);
            LocationTitle.gameObject.SetActive(false);
            PrestigePanel.gameObject.SetActive(false);
            // Only the first header is hidden, so HeaderTransforms must hold at least one element.
            HeaderTransforms[0].gameObject.SetActive(false);
        }

        // una vez se obtiene la captura de pantalla, el ui se activa nuevamente (ui de la ventana principal)
        public void ReturnFromTowerScreenshoot()
        {
            // This restores exactly the objects hidden by PrepareToTowerScreenshoot, and sets each
            // one active again whatever its state was before.
            TowerButton.gameObject.SetActive(true);
            GemsPanel.gameObject.SetActive(true);
            PassiveSidePanel.gameObject.SetActive(true);
            LocationTitle.gameObject.SetActive(true);
            PrestigePanel.gameObject.SetActive(true);
            HeaderTransforms[0].gameObject.SetActive(true);
        }

        // ui hide everything when tutorial starts
        public void PrepareToWelcomeTutorial()
        {
            // The state machine is left unchanged here. Update keeps the tower and side buttons
            // hidden only while TutorialMode is set.
            TweenHelper.FadeOut(TowerButton, true);
            TweenHelper.FadeOut(TabsSystem.BottomMenu, false);
            BuildingOverlays.gameObject.SetActive(false);
            foreach (var sideButton in SideButtons)
            {
                sideButton.gameObject.SetActive(false);
            }
            // Every header is hidden here, not just the first as in the screenshot preparation.
            foreach (var headerTransform in HeaderTransforms)
            {
                headerTransform.gameObject.SetActive(false);
            }
        }
    }
}
