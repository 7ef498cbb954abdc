// Stand-in for UnityEngine.EventSystems.EventSystem: no pointer reaches the UI here, so nothing is
// selected. No scene holds one, so `current` makes one on demand; it is dropped when the world resets.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The UI event system: the current selection, which stays empty.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;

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

        /// <summary>The selected object: none, as no pointer selects one.</summary>
        public GameObject currentSelectedGameObject
        {
            get { return null; }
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
