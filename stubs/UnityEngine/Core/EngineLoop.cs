// Stand-in for Unity's player loop: the live world, the MonoBehaviour messages sent by reflection,
// and a frame loop that the start (player/) and the tests drive in game time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Drives the stand-in world: each Frame() advances game time by one step and runs FixedUpdate,
    /// Start, Update, coroutines, tweens, LateUpdate and the end-of-frame work, as Unity does.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<GameObject> _bornInTeardown = new List<GameObject>();
        private static int _tearingDown;
        private static float _fixedAccumulator;
        private static double _lostTime;
        private static readonly object _laterLock = new object();
        private static List<Action> _later = new List<Action>();

        /// <summary>While above zero, new GameObjects are assets (prefabs), outside the live world.</summary>
        internal static int BuildingAsset;

        /// <summary>While above zero, AddComponent leaves the serialized fields to the caller.</summary>
        internal static int DeferFillIn;

        /// <summary>Called once per frame before Update: input, then physics hooks.</summary>
        internal static event Action BeforeUpdate;

        internal static event Action PhysicsStep;

        /// <summary>Called once per frame after Update and the coroutines: the tweens.</summary>
        internal static event Action AfterUpdate;

        internal static event Action EndOfFrame;

        /// <summary>Called by Reset so that the stand-ins can drop their static state.</summary>
        public static event Action Resetting;

        /// <summary>Every exception a message or coroutine threw, as Unity logs them.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Seconds of game time per frame (60 frames a second).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>
        /// When true, a frame waits until the wall clock has caught up with game time, so that the
        /// game's dates (DateTime.UtcNow) and its timers (Time) go at the same pace, as on a device;
        /// a frame that comes late runs at once, and game time does not catch up what it lost.
        /// </summary>
        public static bool PaceToWallClock;

        private static readonly System.Diagnostics.Stopwatch _wallClock = System.Diagnostics.Stopwatch.StartNew();

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
            if (_tearingDown > 0)
            {
                _bornInTeardown.Add(go);
            }
        }

        /// <summary>
        /// Destroys the given objects, as a scene unload does. Objects that the dying scripts make
        /// on the way out (asking a scene singleton from OnDisable, say) belong to the old scene and
        /// go with it.
        /// </summary>
        internal static void TearDown(IEnumerable<GameObject> roots)
        {
            _tearingDown++;
            try
            {
                foreach (var go in roots.ToList())
                {
                    DestroyNow(go);
                }
            }
            finally
            {
                _tearingDown--;
            }

            if (_tearingDown == 0)
            {
                var leftovers = _bornInTeardown.Where(o => !o.Destroyed && !o.transform.root.gameObject.KeepOnLoad).ToList();
                _bornInTeardown.Clear();
                foreach (var go in leftovers)
                {
                    DestroyNow(go.transform.root.gameObject);
                }
            }
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(o => !o.Destroyed).ToList();
        }

        /// <summary>
        /// Runs one frame.
        /// </summary>
        public static void Frame()
        {
            if (PaceToWallClock)
            {
                double ahead = Time.realtimeSinceStartup + FrameTime - _wallClock.Elapsed.TotalSeconds + _lostTime;
                if (ahead > 0)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
                else
                {
                    // A late frame's lost time is dropped, as Unity's maximumDeltaTime does: game
                    // time never runs ahead of real time to catch up.
                    _lostTime -= ahead;
                }
            }

            float dt = FrameTime;
            Time.Advance(dt);
            RunLater();
            BeforeUpdate?.Invoke();

            _fixedAccumulator += dt * Time.timeScale;
            while (_fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                PhysicsStep?.Invoke();
            }

            RunPendingStarts();
            Broadcast("Update");
            Coroutines.Step(Coroutines.Phase.Update);
            AfterUpdate?.Invoke();
            Broadcast("LateUpdate");
            Coroutines.Step(Coroutines.Phase.EndOfFrame);
            EndOfFrame?.Invoke();
            ProcessDestroyQueue();
            SceneManager.ProcessPending();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Queues an answer of a service stand-in (a login, a purchase, an ad): it arrives at the
        /// start of the next frame, on the game's loop, as the SDKs deliver theirs.
        /// </summary>
        internal static void Later(Action action)
        {
            lock (_laterLock)
            {
                _later.Add(action);
            }
        }

        /// <summary>
        /// Runs the answers queued before this frame; those they queue wait for the next.
        /// </summary>
        private static void RunLater()
        {
            List<Action> batch;
            lock (_laterLock)
            {
                batch = _later;
                _later = new List<Action>();
            }

            foreach (var action in batch)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        /// <summary>
        /// Runs as many frames as the given seconds of game time take.
        /// </summary>
        public static void RunSeconds(float seconds)
        {
            RunFrames(Mathf.Max(1, Mathf.CeilToInt(seconds / FrameTime - 0.001f)));
        }

        /// <summary>
        /// Runs frames until the condition holds or the game-time limit passes; true if it held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end)
                {
                    return false;
                }

                Frame();
            }

            return true;
        }

        /// <summary>
        /// Gives the empty serialized fields of the scripts on this script's object their blanks
        /// now, rather than when they wake, so that the start can wire the parts of an object it
        /// creates inactive.
        /// </summary>
        public static void FillIn(MonoBehaviour script)
        {
            foreach (var c in script.gameObject.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb && (mb.NeedsFillIn || mb == script))
                {
                    mb.NeedsFillIn = false;
                    Serialization.FillIn(mb);
                }
            }
        }

        /// <summary>Sends OnApplicationFocus to every live script, as the device does.</summary>
        public static void SetFocus(bool focus)
        {
            Broadcast("OnApplicationFocus", focus);
        }

        public static void SetPause(bool pause)
        {
            Broadcast("OnApplicationPause", pause);
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }

        /// <summary>
        /// Destroys every object and clears the loop, time and the stand-ins' static state: a new
        /// world, as a fresh start of the game has.
        /// </summary>
        public static void Reset()
        {
            TearDown(_objects.Where(o => !o.Destroyed && o.transform.parent == null));
            TearDown(_objects.Where(o => !o.Destroyed && o.transform.parent == null));
            _objects.Clear();
            _pendingStart.Clear();
            _destroyQueue.Clear();
            _fixedAccumulator = 0f;
            Exceptions.Clear();
            _later = new List<Action>();
            Coroutines.Clear();
            Time.Reset();
            _wallClock.Restart();
            _lostTime = 0d;
            SceneManager.Reset();
            Resetting?.Invoke();
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var go in _objects.ToList())
            {
                if (go.Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }

                foreach (var c in go.ComponentList.ToList())
                {
                    if (c is MonoBehaviour mb && mb.enabled && mb.Awoken && !mb.Destroyed &&
                        (mb.Started || message.StartsWith("OnApplication")) && go.activeInHierarchy)
                    {
                        Send(mb, message, args);
                    }
                }
            }
        }

        /// <summary>
        /// Calls a message on a script if its class (or a base class) declares it; a Start that
        /// returns IEnumerator runs as a coroutine.
        /// </summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }

            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>
        /// Awake and OnEnable of a component added to an active object.
        /// </summary>
        internal static void Wake(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                WakeBehaviour(mb);
            }
        }

        /// <summary>
        /// An object became active in the hierarchy: its scripts and those below it wake and enable.
        /// </summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy || go.Destroyed)
            {
                return;
            }

            foreach (var c in go.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb && !mb.Destroyed && go.activeInHierarchy)
                {
                    WakeBehaviour(mb);
                }
            }

            foreach (var child in go.transform.Children.ToList())
            {
                Activate(child.gameObject);
            }
        }

        /// <summary>
        /// An object became inactive in the hierarchy: its enabled scripts hear OnDisable and their
        /// coroutines stop.
        /// </summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (mb.EnableSent)
                    {
                        mb.EnableSent = false;
                        Send(mb, "OnDisable");
                    }
                }
            }

            foreach (var child in go.transform.Children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb))
            {
                return;
            }

            if (mb.enabled)
            {
                WakeBehaviour(mb);
            }
            else if (mb.EnableSent)
            {
                mb.EnableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        /// <summary>
        /// Destroys an object at once: a GameObject with its children and components, or one
        /// component. Scripts that woke hear OnDisable and OnDestroy.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.Destroyed)
            {
                return;
            }

            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToList())
                {
                    DestroyNow(child.gameObject);
                }

                foreach (var c in go.ComponentList.ToList())
                {
                    DestroyComponent(c);
                }

                if (go.transform.parent != null)
                {
                    go.transform.parent.Children.Remove(go.transform);
                }

                go.Destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.RemoveComponent(c);
            }
            else
            {
                obj.Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.Destroyed)
            {
                return;
            }

            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.EnableSent)
                {
                    mb.EnableSent = false;
                    Send(mb, "OnDisable");
                }

                if (mb.Awoken)
                {
                    Send(mb, "OnDestroy");
                }

                _pendingStart.Remove(mb);
            }

            c.Destroyed = true;
        }

        private static void WakeBehaviour(MonoBehaviour mb)
        {
            if (!mb.Awoken)
            {
                if (mb.NeedsFillIn)
                {
                    mb.NeedsFillIn = false;
                    Serialization.FillIn(mb);
                }

                mb.Awoken = true;
                Send(mb, "Awake");
            }

            if (!mb.Destroyed && mb.enabled && !mb.EnableSent && mb.gameObject.activeInHierarchy)
            {
                mb.EnableSent = true;
                Send(mb, "OnEnable");
                if (!mb.Started && !_pendingStart.Contains(mb))
                {
                    _pendingStart.Add(mb);
                }
            }
        }

        private static void RunPendingStarts()
        {
            while (_pendingStart.Count > 0)
            {
                var batch = _pendingStart.ToList();
                _pendingStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.Started || mb.Destroyed || !mb.isActiveAndEnabled)
                    {
                        continue;
                    }

                    mb.Started = true;
                    Send(mb, "Start");
                }
            }
        }

        private static void ProcessDestroyQueue()
        {
            var due = _destroyQueue.Where(p => p.Value <= Time.time).ToList();
            foreach (var pair in due)
            {
                _destroyQueue.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (_methods.TryGetValue(key, out var cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (m.GetParameters().Length == argCount || m.GetParameters().Length == 0) && !m.IsGenericMethod);
                if (found != null)
                {
                    break;
                }
            }

            _methods[key] = found;
            return found;
        }
    }
}
