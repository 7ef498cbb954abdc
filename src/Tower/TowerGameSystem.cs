/*
 * Sets up a tower round: on Start it picks the location, adds the builder for its game mode,
 * applies a one-time tower bonus and, outside tutorial mode, initializes the builder. It also
 * holds the play state that others read, switching to GameOver on a game-over event and back to
 * Play when a continue is used.
 */
using System;

using Enums;
using Events;

using Locations;

using UI;

using UnityEngine;

using Utils;

namespace Tower
{
    public class TowerGameSystem : Gamelogic.Extensions.Singleton<TowerGameSystem>
    {
        private GameStates _state = GameStates.Play;
        public GameStates CurrentState => _state;
        public AbstractTowerBuilder ActiveBuilder { get; set; }
        public LocationInfo Location;
        public TowerBackground Background;

        private EventManager _eventManager;
        
        private void Start()
        {
            _state = GameStates.Play;
            // A location from the shared data system overrides the one set in the inspector;
            // Location must be set one way or the other before Init.
            if (PersistentSingleton<DataShareSystem>.Instance.CurrentLocation != null)
            {
                Location = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation;
            }
            
            Init();

            var scoreSystem = PersistentSingleton<ScoreSystem>.Instance;
            // The bonus is consumed: it is applied as a CustomModifier and then deactivated for
            // this location, so it counts for one round.
            if (scoreSystem.TowerBonusIsActive(Location.Name))
            {
                var modifier = this.gameObject.AddComponent<CustomModifier>();
                modifier.Init(ModificatorTypes.TowerCoins, scoreSystem.GetTowerBonusValue(Location.Name), Location, null);
                scoreSystem.DeactivateTowerBonus(Location.Name);
            }

            // In tutorial mode the builder is added but InitBuilder is not run here.
            if (Gamelogic.Extensions.Singleton<TowerPlayUiSystem>.Instance.TutorialMode == false)
                InitBuilder();
        }

        public void Init()
        {
            // Each call adds a new builder component, and an unknown game mode throws before
            // Background.Init runs.
            switch (Location.GameMode)
            {
                case GameMode.Stack:
                    ActiveBuilder = gameObject.AddComponent<TowerBuilder>();
                    break;
                case GameMode.BlockReduce:
                    ActiveBuilder = gameObject.AddComponent<FutureBuilder>();
                    (ActiveBuilder as FutureBuilder).MoveToCenter = String.Equals(Location.Name, "Egypt");
                    break;
                case GameMode.Physics:
                    ActiveBuilder = gameObject.AddComponent<CollapsingTowerBuilder>();
                    break;
                default:
                    throw new Exception("Unknown game mode: " + Location.GameMode);
            }
            
            Background.Init(Location);
        }

        public void InitBuilder()
        {
            ActiveBuilder.Init(Location);
        }

        private void OnEnable()
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<GameOverEvent>(OnGameOverEnter);
            _eventManager.AddListener<ContinueUsedEvent>(OnContinueUsed);
        }

        private void OnDisable()
        {
            _eventManager.RemoveListener<GameOverEvent>(OnGameOverEnter);
            _eventManager.RemoveListener<ContinueUsedEvent>(OnContinueUsed);
        }

        private void OnGameOverEnter(GameOverEvent e)
        {
            _state = GameStates.GameOver;
        }

        private void OnContinueUsed(ContinueUsedEvent e)
        {
            _state = GameStates.Play;
        }
    }
}
