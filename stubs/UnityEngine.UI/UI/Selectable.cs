// Stand-in for UnityEngine.UI.Selectable: the base of the UI controls; holds whether the control
// takes input. No transition is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI control the player can use (button, toggle, scrollbar, input field).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        [SerializeField]
        private bool _interactable = true;

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }
    }
}
