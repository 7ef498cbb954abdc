// Stand-in for Gamelogic Extensions' Singleton<T>: a scene-bound singleton whose instance is found
// in the live world or, where the scene would have held one, created on demand.
using UnityEngine;

namespace Gamelogic.Extensions
{
    /// <summary>
    /// Base of a scene object with one instance. Instance returns the cached instance, else the
    /// first live T, else a new GameObject named after T holding a new T in the active scene.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>The cached instance; subclasses may assign it in Awake or OnEnable.</summary>
        protected static T instance;

        static Singleton()
        {
            EngineLoop.Resetting += () => instance = null;
        }

        /// <summary>
        /// The live instance. A cached instance that was destroyed counts as none, so the world is
        /// searched again.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = Create();
                    }
                }

                return instance;
            }
        }

        private static T Create()
        {
            if (typeof(T).IsAbstract)
            {
                Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
                return null;
            }

            return new GameObject(typeof(T).Name).AddComponent<T>();
        }
    }
}
