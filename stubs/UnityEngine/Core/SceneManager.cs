// Stand-in for UnityEngine.SceneManagement: scenes are not written; loading one destroys every
// object not kept with DontDestroyOnLoad, lets the start create what the scene holds, and raises
// activeSceneChanged and sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name)
        {
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// Scene switching. A load requested during a frame happens at the end of that frame; an async
    /// load holds at progress 0.9 while allowSceneActivation is false.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>The scene the world starts in, which holds the objects that start the game.</summary>
        public const string BootScene = "Boot";

        private static readonly List<KeyValuePair<string, AsyncOperation>> _pending = new List<KeyValuePair<string, AsyncOperation>>();
        private static Scene _active = new Scene(BootScene);

        /// <summary>
        /// Set by the start: creates what the named scene holds, after the old scene's objects are
        /// gone and before the scene-change events.
        /// </summary>
        public static Action<string> SceneBuilder;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            _pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, null));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            _pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        internal static void ProcessPending()
        {
            while (_pending.Count > 0)
            {
                var next = _pending[0];
                var op = next.Value;
                if (op != null)
                {
                    op.progress = Mathf.Max(op.progress, 0.9f);
                    if (!op.allowSceneActivation)
                    {
                        return;
                    }
                }

                _pending.RemoveAt(0);
                Switch(next.Key);
                op?.Complete();
            }
        }

        internal static void Reset()
        {
            _pending.Clear();
            _active = new Scene(BootScene);
        }

        private static void Switch(string sceneName)
        {
            EngineLoop.TearDown(EngineLoop.LiveObjects().Where(o => o.transform.parent == null && !o.KeepOnLoad));

            var previous = _active;
            _active = new Scene(sceneName);
            Raise(SceneBuilder, sceneName);
            Raise(activeSceneChanged, previous, _active);
            Raise(sceneLoaded, _active, LoadSceneMode.Single);
        }

        /// <summary>
        /// Calls each handler in turn; one that throws is logged and the others still run, as in
        /// Unity.
        /// </summary>
        private static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }

            foreach (var handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    EngineLoop.LogException(e.InnerException ?? e);
                }
            }
        }
    }
}
