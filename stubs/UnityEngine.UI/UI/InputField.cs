// Stand-in for UnityEngine.UI.InputField: holds the text it shows; a tap on it opens the on-screen
// keyboard, and what is typed there becomes its text and ends the edit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A text entry field; the code sets and reads its text, the player types into it.
    /// </summary>
    public class InputField : Selectable, IPointerClickHandler
    {
        [SerializeField]
        private string _text = string.Empty;

        private readonly UnityEvent<string> _onEndEdit = new UnityEvent<string>();
        private TouchScreenKeyboard _keyboard;

        /// <summary>null is kept as "".</summary>
        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        /// <summary>Raised with the text when the player confirms what was typed.</summary>
        public UnityEvent<string> onEndEdit
        {
            get { return _onEndEdit; }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                _keyboard = TouchScreenKeyboard.Open(_text);
            }
        }

        private void Update()
        {
            if (_keyboard != null && (_keyboard.done || _keyboard.wasCanceled))
            {
                var keyboard = _keyboard;
                _keyboard = null;
                if (keyboard.done)
                {
                    _text = keyboard.text;
                    _onEndEdit.Invoke(_text);
                }
            }
        }
    }
}
