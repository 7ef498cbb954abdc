// Stand-in for UnityEngine.EventSystems.EventSystem: holds the selected UI object. No scene holds
// one here, so `current` makes one on demand; it is dropped when the world resets.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The UI event system: the current selection. There are no devices, so a test or the start
    /// selects an object through SetSelectedGameObject, as a press on a button would.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;

        private GameObject _currentSelected;

        static EventSystem()
        {
            EngineLoop.Resetting += () => _current = null;
        }

        /// <summary>
        /// The active event system; one is created (on an object of its own) when none exists.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (_current == null)
                {
                    var go = new GameObject("EventSystem");
                    _current = go.AddComponent<EventSystem>();
                }

                return _current;
            }
        }

        /// <summary>The selected object, or null (also once it has been destroyed).</summary>
        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected == null ? null : _currentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            _currentSelected = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_current == null)
            {
                _current = this;
            }
        }
    }
}
