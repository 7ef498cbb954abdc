// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, a list of runtime
// listeners that Invoke calls in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments, as UnityEvent listeners take.</summary>
    public delegate void UnityAction();

    /// <summary>A callback with one argument, as UnityEvent&lt;T0&gt; listeners take.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// An event without arguments (e.g. Button.onClick).
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        /// <summary>Removes every registration of this callback.</summary>
        public void RemoveListener(UnityAction call)
        {
            _listeners.RemoveAll(l => l == call);
        }

        /// <summary>Calls the listeners in order; a listener added meanwhile waits for the next call.</summary>
        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    /// <summary>
    /// An event with one argument (e.g. Toggle.onValueChanged, ScrollRect.onValueChanged).
    /// </summary>
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            _listeners.Add(call);
        }

        /// <summary>Removes every registration of this callback.</summary>
        public void RemoveListener(UnityAction<T0> call)
        {
            _listeners.RemoveAll(l => l == call);
        }

        /// <summary>Calls the listeners in order; a listener added meanwhile waits for the next call.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
