// Stand-in for UnityEngine.Input: keys are fed by the start or a test through Press.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Q = 113
    }

    /// <summary>
    /// Key presses. A key given to Press is down during the next frame only.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _queued = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        static Input()
        {
            EngineLoop.BeforeUpdate += () =>
            {
                _down.Clear();
                _down.UnionWith(_queued);
                _queued.Clear();
            };
            EngineLoop.Resetting += () =>
            {
                _queued.Clear();
                _down.Clear();
            };
        }

        /// <summary>
        /// The player presses a key: GetKeyDown reports it during the next frame.
        /// </summary>
        public static void Press(KeyCode key)
        {
            _queued.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }
    }
}
