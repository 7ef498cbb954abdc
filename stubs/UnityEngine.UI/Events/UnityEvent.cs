// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent, the calls a scene holds
// (persistent calls) and a list of runtime listeners, which Invoke calls in that order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments, as UnityEvent listeners take.</summary>
    public delegate void UnityAction();

    /// <summary>A callback with one argument, as UnityEvent&lt;T0&gt; listeners take.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// An event without arguments (e.g. Button.onClick). Its persistent calls are serialized: a
    /// clone holds them, pointed at the clone's own parts.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        [SerializeField]
        private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        /// <summary>
        /// A call the scene holds, as set in the inspector: the target's public method by name, with
        /// the arguments the scene gives it. The start wires a scene's buttons with it.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, params object[] arguments)
        {
            _persistentCalls.Add(new PersistentCall
            {
                Target = target,
                MethodName = methodName,
                Arguments = arguments.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)).ToArray()
            });
        }

        public int GetPersistentEventCount()
        {
            return _persistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return _persistentCalls[index].Target;
        }

        public string GetPersistentMethodName(int index)
        {
            return _persistentCalls[index].MethodName;
        }

        /// <summary>The arguments the scene gives a persistent call (the inspector shows them).</summary>
        public string[] GetPersistentArguments(int index)
        {
            return _persistentCalls[index].Arguments;
        }

        /// <summary>The runtime listeners, as the event system would call them.</summary>
        public UnityAction[] GetRuntimeListeners()
        {
            return _listeners.ToArray();
        }

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        /// <summary>Removes every registration of this callback.</summary>
        public void RemoveListener(UnityAction call)
        {
            _listeners.RemoveAll(l => l == call);
        }

        /// <summary>
        /// Calls the scene's calls (skipping a destroyed target), then the listeners in order; a
        /// listener added meanwhile waits for the next call.
        /// </summary>
        public void Invoke()
        {
            foreach (var call in _persistentCalls.ToArray().Where(c => c.Target != null))
            {
                var method = call.Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == call.MethodName && m.GetParameters().Length == call.Arguments.Length);
                var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
                try
                {
                    method.Invoke(call.Target, call.Arguments.Select((a, i) => types[i].IsEnum
                        ? Enum.Parse(types[i], a, true)
                        : Convert.ChangeType(a, types[i], CultureInfo.InvariantCulture)).ToArray());
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    /// <summary>A call the scene holds: the target, its method's name and the arguments given.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object Target;
        public string MethodName;
        public string[] Arguments;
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
