// Stand-in for the old Lean Pool (namespace Lean): a pool per prefab; despawned clones are
// deactivated and kept for the next Spawn of the same prefab.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lean
{
    /// <summary>
    /// Spawns clones of prefabs and takes them back. Despawn deactivates a clone and parks it under
    /// a holder object; Spawn reactivates a parked clone of the same prefab (its OnEnable runs
    /// again) or Instantiates a new one. Parked clones belong to the active scene and go with it.
    /// </summary>
    public static class LeanPool
    {
        private static readonly Dictionary<GameObject, Pool> _pools = new Dictionary<GameObject, Pool>();
        private static readonly Dictionary<GameObject, Pool> _poolOfClone = new Dictionary<GameObject, Pool>();
        private static readonly List<KeyValuePair<GameObject, float>> _delayed = new List<KeyValuePair<GameObject, float>>();

        static LeanPool()
        {
            EngineLoop.AfterUpdate += DespawnDue;
            EngineLoop.Resetting += () =>
            {
                _pools.Clear();
                _poolOfClone.Clear();
                _delayed.Clear();
            };
        }

        /// <summary>A clone of the prefab at the origin, unrotated, at the root.</summary>
        public static GameObject Spawn(GameObject prefab)
        {
            return Spawn(prefab, Vector3.zero, Quaternion.identity);
        }

        /// <summary>A clone of the prefab at the given place, at the root.</summary>
        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            if (prefab == null)
            {
                Debug.LogError("LeanPool: attempting to spawn a null prefab.");
                return null;
            }

            Pool pool;
            if (!_pools.TryGetValue(prefab, out pool))
            {
                pool = new Pool(prefab);
                _pools.Add(prefab, pool);
            }

            GameObject clone = pool.TakeParked();
            if (clone != null)
            {
                clone.transform.SetParent(null, false);
                clone.transform.position = position;
                clone.transform.rotation = rotation;
                clone.SetActive(true);
            }
            else
            {
                clone = Object.Instantiate(prefab, position, rotation);
                _poolOfClone[clone] = pool;
            }

            pool.Spawned.Add(clone);
            return clone;
        }

        /// <summary>Despawns the component's GameObject.</summary>
        public static void Despawn(Component clone, float delay = 0f)
        {
            if (clone == null)
            {
                Debug.LogWarning("LeanPool: attempting to despawn a null clone.");
                return;
            }

            Despawn(clone.gameObject, delay);
        }

        /// <summary>
        /// Gives a clone back to its pool, now or after delay seconds. A GameObject that no pool
        /// spawned is destroyed instead.
        /// </summary>
        public static void Despawn(GameObject clone, float delay = 0f)
        {
            if (clone == null)
            {
                Debug.LogWarning("LeanPool: attempting to despawn a null clone.");
                return;
            }

            if (delay > 0f)
            {
                _delayed.Add(new KeyValuePair<GameObject, float>(clone, Time.time + delay));
                return;
            }

            Pool pool;
            if (!_poolOfClone.TryGetValue(clone, out pool))
            {
                Debug.LogWarning("LeanPool: " + clone.name + " was not spawned by a pool; it is destroyed instead.");
                Object.Destroy(clone);
                return;
            }

            if (!pool.Spawned.Remove(clone))
            {
                Debug.LogWarning("LeanPool: " + clone.name + " is already despawned.");
                return;
            }

            clone.SetActive(false);
            clone.transform.SetParent(pool.Holder().transform, false);
            pool.Parked.Add(clone);
        }

        private static void DespawnDue()
        {
            if (_delayed.Count == 0)
            {
                return;
            }

            var due = _delayed.Where(p => p.Value <= Time.time).ToList();
            foreach (var pair in due)
            {
                _delayed.Remove(pair);
                if (pair.Key != null)
                {
                    Despawn(pair.Key);
                }
            }
        }

        /// <summary>The clones of one prefab: those out in the world and those parked.</summary>
        private sealed class Pool
        {
            public readonly HashSet<GameObject> Spawned = new HashSet<GameObject>();
            public readonly List<GameObject> Parked = new List<GameObject>();
            private readonly GameObject _prefab;
            private GameObject _holder;

            public Pool(GameObject prefab)
            {
                _prefab = prefab;
            }

            /// <summary>A parked clone that still exists (a scene load may have destroyed some).</summary>
            public GameObject TakeParked()
            {
                foreach (var gone in Spawned.Where(c => c == null).ToList())
                {
                    Spawned.Remove(gone);
                    _poolOfClone.Remove(gone);
                }

                while (Parked.Count > 0)
                {
                    var clone = Parked[Parked.Count - 1];
                    Parked.RemoveAt(Parked.Count - 1);
                    if (clone != null)
                    {
                        return clone;
                    }

                    _poolOfClone.Remove(clone);
                }

                return null;
            }

            /// <summary>The object parked clones wait under, made again if a scene load took it.</summary>
            public GameObject Holder()
            {
                if (_holder == null)
                {
                    _holder = new GameObject("LeanPool (" + _prefab.name + ")");
                }

                return _holder;
            }
        }
    }
}
