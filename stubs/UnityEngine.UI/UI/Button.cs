// Stand-in for UnityEngine.UI.Button: a control whose onClick is a working UnityEvent.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A button. Nothing taps it here: a test or the start presses it by onClick.Invoke().
    /// </summary>
    public class Button : Selectable
    {
        [SerializeField]
        private UnityEvent _onClick = new UnityEvent();

        /// <summary>What a press calls: the scene's calls (a clone holds them) and runtime listeners (a clone starts with none).</summary>
        public UnityEvent onClick
        {
            get { return _onClick; }
        }
    }
}
