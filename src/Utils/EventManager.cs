using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Typed game events: a listener subscribes to one event class and TriggerEvent calls every
    /// listener of the event's class at once, before it returns.
    /// </summary>
    public class EventManager : PersistentSingleton<EventManager>
    {
        /// <summary>
        /// A subscribed handler and the call that hands it an event of its class.
        /// </summary>
        private sealed class Listener
        {
            public Delegate Handler;
            public Action<IGameEvent> Call;
        }

        private readonly Dictionary<Type, List<Listener>> _listeners = new Dictionary<Type, List<Listener>>();

        /// <summary>
        /// A handler added twice is kept once, so a component that subscribes again without
        /// unsubscribing still hears each event once.
        /// </summary>
        public void AddListener<T>(Action<T> handler) where T : IGameEvent
        {
            if (handler == null)
            {
                return;
            }

            List<Listener> list;
            if (!_listeners.TryGetValue(typeof(T), out list))
            {
                list = new List<Listener>();
                _listeners.Add(typeof(T), list);
            }

            if (list.Exists(l => l.Handler.Equals(handler)))
            {
                return;
            }

            list.Add(new Listener {Handler = handler, Call = e => handler((T) e)});
        }

        /// <summary>
        /// Removing a handler that was never added does nothing.
        /// </summary>
        public void RemoveListener<T>(Action<T> handler) where T : IGameEvent
        {
            if (handler == null)
            {
                return;
            }

            List<Listener> list;
            if (_listeners.TryGetValue(typeof(T), out list))
            {
                list.RemoveAll(l => l.Handler.Equals(handler));
            }
        }

        /// <summary>
        /// Calls the listeners of the event's own class in the order they were added. A listener
        /// added during the call waits for the next event; one removed during the call is not
        /// called any more.
        /// </summary>
        public void TriggerEvent(IGameEvent e)
        {
            if (e == null)
            {
                Debug.LogError("TriggerEvent: event is null");
                return;
            }

            List<Listener> list;
            if (!_listeners.TryGetValue(e.GetType(), out list) || list.Count == 0)
            {
                return;
            }

            foreach (var listener in list.ToArray())
            {
                if (list.Contains(listener))
                {
                    listener.Call(e);
                }
            }
        }
    }
}
