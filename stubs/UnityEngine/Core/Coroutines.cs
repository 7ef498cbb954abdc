// Stand-in for Unity's coroutine scheduler and yield instructions (WaitForSeconds,
// WaitForEndOfFrame, WaitUntil, nested IEnumerator, Coroutine, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal bool Done;
        internal Func<bool> Waiting;
        internal Coroutines.Phase WakePhase = Coroutines.Phase.Update;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Root = root;
            Stack.Push(root);
        }
    }

    /// <summary>
    /// A background operation (a scene or bundle load); yielding it waits until isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }

    /// <summary>
    /// Runs coroutines: each resumes in the phase its last yield asked for.
    /// </summary>
    internal static class Coroutines
    {
        internal enum Phase
        {
            Update,
            EndOfFrame
        }

        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }

            var co = new Coroutine(owner, routine);
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                // On an inactive object this stub returns a Coroutine already marked done. Unity's
                // StartCoroutine logs an error and returns null in that case.
                Debug.LogError("Coroutine couldn't be started because the game object is inactive!");
                co.Done = true;
                return co;
            }

            _running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co != null)
            {
                co.Done = true;
                _running.Remove(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in _running.Where(c => c.Owner == owner && c.Root == routine).ToList())
            {
                Stop(co);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in _running.Where(c => ReferenceEquals(c.Owner, owner)).ToList())
            {
                Stop(co);
            }
        }

        internal static void Clear()
        {
            _running.Clear();
        }

        internal static void Step(Phase phase)
        {
            foreach (var co in _running.ToList())
            {
                if (co.Done || co.WakePhase != phase)
                {
                    continue;
                }

                if (co.Waiting != null && !co.Waiting())
                {
                    continue;
                }

                Advance(co);
            }

            _running.RemoveAll(c => c.Done);
        }

        /// <summary>
        /// Moves the coroutine on to its next yield and records what it waits for.
        /// </summary>
        private static void Advance(Coroutine co)
        {
            co.Waiting = null;
            co.WakePhase = Phase.Update;
            while (co.Stack.Count > 0)
            {
                var top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.LogException(e);
                    co.Done = true;
                    return;
                }

                if (co.Done)
                {
                    return;
                }

                if (!moved)
                {
                    co.Stack.Pop();
                    continue;
                }

                object current = top.Current;
                switch (current)
                {
                    case null:
                        return;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.Seconds;
                        co.Waiting = () => Time.time >= until - 0.0001f;
                        return;
                    case WaitForEndOfFrame _:
                        co.WakePhase = Phase.EndOfFrame;
                        return;
                    case Coroutine other:
                        co.Waiting = () => other.Done;
                        return;
                    case AsyncOperation op:
                        co.Waiting = () => op.isDone;
                        return;
                    case CustomYieldInstruction custom:
                        if (custom.keepWaiting)
                        {
                            co.Waiting = () => !custom.keepWaiting;
                        }

                        return;
                    case IEnumerator nested:
                        co.Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }

            co.Done = true;
        }
    }
}
