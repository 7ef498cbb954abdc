/*
 * Base class for components that sit on the same GameObject as a UserBuilding. It finds and caches
 * that building, the shared ModificatorSystem and the shared EventManager the first time each is
 * read, so subclasses can use them without their own setup code.
 */
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using I2.Loc;
using IsoTools;
using Malee;
using Saves;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Locations {
    public abstract class BuildingComponent : MonoBehaviour {
        private UserBuilding _building;
        private ModificatorSystem _mods;
        private EventManager _eventManager;
        protected bool Loaded;

        /// <summary>
        /// Looked up on the same GameObject on first read. If no UserBuilding is attached, the
        /// lookup is repeated on every later read.
        /// </summary>
        public virtual UserBuilding Building {
            get {
                if (_building == null) {
                    _building = GetComponent<UserBuilding>();
                }

                return _building;
            }
        }
        
        protected ModificatorSystem Mods {
            get {
                if (_mods == null) {
                    _mods = PersistentSingleton<ModificatorSystem>.Instance;
                }

                return _mods;
            }
        }

        protected EventManager Events {
            get {
                if (_eventManager == null) {
                    _eventManager = PersistentSingleton<EventManager>.Instance;
                }

                return _eventManager;
            }
        }
    }
}
