// Stand-in for UnityEngine.TouchScreenKeyboard: there is no on-screen keyboard; the open keyboard
// waits until a test or the start types into it through Finish.
namespace UnityEngine
{
    /// <summary>The kind of on-screen keyboard (the one the game opens).</summary>
    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    /// <summary>
    /// An on-screen keyboard. Open shows one (closing the previous one); it stays open with the
    /// given text until Finish enters the player's text and closes it, done or canceled.
    /// </summary>
    public sealed class TouchScreenKeyboard
    {
        private static TouchScreenKeyboard _open;

        private string _text;
        private bool _done;
        private bool _wasCanceled;

        static TouchScreenKeyboard()
        {
            EngineLoop.Resetting += () => _open = null;
        }

        private TouchScreenKeyboard(string text)
        {
            _text = text ?? string.Empty;
        }

        public string text
        {
            get { return _text; }
        }

        /// <summary>True once the keyboard closed, confirmed or dismissed, as Unity's.</summary>
        public bool done
        {
            get { return _done || _wasCanceled; }
        }

        /// <summary>True once the player dismissed the keyboard without confirming.</summary>
        public bool wasCanceled
        {
            get { return _wasCanceled; }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false)
        {
            if (_open != null)
            {
                _open._wasCanceled = true;
            }

            _open = new TouchScreenKeyboard(text);
            return _open;
        }

        /// <summary>
        /// The player types into the open keyboard and closes it: the text replaces the keyboard's
        /// text and it reports done, with canceled true also wasCanceled (dismissed unconfirmed).
        /// False if no keyboard is open.
        /// </summary>
        public static bool Finish(string text, bool canceled = false)
        {
            var keyboard = _open;
            if (keyboard == null)
            {
                return false;
            }

            _open = null;
            keyboard._text = text ?? string.Empty;
            if (canceled)
            {
                keyboard._wasCanceled = true;
            }
            else
            {
                keyboard._done = true;
            }

            return true;
        }
    }
}
