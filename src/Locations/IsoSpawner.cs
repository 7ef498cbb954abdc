/*
 * Moves pooled sprite objects in a straight line between two tile-coordinate points on the Field's
 * world object, fading them in at the start and out just before arrival, then returning them to
 * the pool. In play mode with AutoSpawn, enabling starts a chain: wait a random time, spawn one
 * random object, and when that object's move completes, wait and spawn again. Every created tween
 * and object is tracked in _tweens and _tweenedGo, so KillAll, run on disable, can stop tweens and
 * despawn objects still moving. Callers can also spawn directly through SpawnRandom or
 * SpawnObject.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Gamelogic.Extensions;
using IsoTools;
using Lean;
using UnityEngine;

namespace Locations
{
    /// <summary>
    /// Lifecycle methods also run in the editor; the Application.isPlaying check in OnEnable keeps
    /// the spawn chain from starting outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class IsoSpawner : MonoBehaviour
    {
        [Tooltip("Анимируемые объекты")]
        public GameObject[] ObjectsForSpawn;

        [Tooltip("Время между спавном объектов")]
        public Vector2 TimeBetweenSpawn;

        [Tooltip("Список возможных путей в тайловых координатах")]
        public Waypoint[] Paths;

        [Tooltip("Скорость перемещения объекта")]
        public Vector2 Speed;

        public bool AutoSpawn = true;
        public float FadeTime = 0.2f;

        [Space]
        public Color DebugColor = Color.red;

        private readonly Ease _tweenEase = Ease.Linear;

        private Coroutine _spawnCoroutine;
        /// <summary>
        /// Only the object started by the automatic chain is stored here, and only its move
        /// completion schedules the next spawn.
        /// </summary>
        private GameObject _autoSpawned;
        private List<GameObject> _tweenedGo;
        private List<Tween> _tweens;

        [System.Serializable]
        public class Waypoint
        {
            public Vector2 StartPos;
            public Vector2 EndPos;
        }

        private void Awake()
        {
            _tweenedGo = new List<GameObject>();
            _tweens = new List<Tween>();
        }

        private void OnEnable()
        {
            if (Application.isPlaying && AutoSpawn)
            {
                _spawnCoroutine = StartCoroutine(StartSpawn());
            }
        }

        private void OnDisable()
        {
            if (_spawnCoroutine != null)
            {
                StopCoroutine(_spawnCoroutine);
            }

            KillAll();
        }

        private IEnumerator StartSpawn()
        {
            // For example, a TimeBetweenSpawn of (2, 5) gives a delay anywhere from 2 to 5 seconds
            // before one object is spawned.
            var randomTime = Random.Range(TimeBetweenSpawn.x, TimeBetweenSpawn.y);
            yield return new WaitForSeconds(randomTime);
            _autoSpawned = SpawnRandom();
        }

        /// <summary>
        /// A null prefab, negative speed, or path index outside Paths each means choose randomly,
        /// so callers can fix any subset of the three.
        /// </summary>
        public GameObject SpawnRandom(GameObject prefab = null, float speed = -1, int pathIndex = -1)
        {
            if (prefab == null)
            {
                var randomPrefabIndex = Random.Range(0, ObjectsForSpawn.Length);
                prefab = ObjectsForSpawn[randomPrefabIndex];
            }

            if (speed < 0)
            {
                speed = Random.Range(Speed.x, Speed.y);
            }

            if (pathIndex < 0 || pathIndex >= Paths.Length)
            {
                pathIndex = Random.Range(0, Paths.Length);
            }

            var randomPath = Paths[pathIndex];

            return SpawnObject(prefab, speed, randomPath);
        }

        public GameObject SpawnObject(GameObject prefab, float speed, Waypoint waypoint)
        {
            // The object spawns at the origin; its real start point is set through IsoObject once
            // it is parented under the world.
            var go = LeanPool.Spawn(prefab, Vector3.zero, Quaternion.identity);
            var isoObject = go.GetComponent<IsoObject>();
            var sr = go.GetComponentInChildren<SpriteRenderer>();

            // Alpha starts at zero so the fade-in tween goes from invisible to opaque.
            sr.color = new Color(1f, 1f, 1f, 0f);
            var world = Singleton<Field>.Instance.World;
            go.transform.SetParent(world.transform);

            var startPos = waypoint.StartPos;
            var endPos = waypoint.EndPos;

            isoObject.position = startPos;

            // For example, a path from (0, 0) to (6, 8) is 10 tiles long; at speed 2 it takes 5 s,
            // and with FadeTime 0.2 the fade-out starts after 4.8 s, ending together with the
            // move.
            var distance = (endPos - startPos).magnitude;
            var moveTime = distance / speed;

            var fadeInTween = sr.DOFade(1f, FadeTime);
            var fadeOutTween = sr.DOFade(0f, FadeTime).SetDelay(moveTime - FadeTime);

            // Each fade removes itself from _tweens on completion, so the list holds only tweens
            // that can still be killed.
            fadeInTween.OnComplete(() => { _tweens.Remove(fadeInTween); });

            fadeOutTween.OnComplete(() => { _tweens.Remove(fadeOutTween); });

            var isoPos = startPos;
            // DOTween reads the getter for the start value, so the move runs from startPos to
            // endPos over moveTime at constant speed.
            var moveTween = DOTween.To(() => isoPos, pos => { isoObject.position = pos; }, endPos, moveTime).SetEase(_tweenEase);

            // Respawning is scheduled from here, only by the object the automatic chain spawned, so
            // a direct SpawnRandom starts no second chain. The object is removed from both lists
            // before despawning, so KillAll never despawns it a second time.
            moveTween.OnComplete(() =>
            {
                if (AutoSpawn && go == _autoSpawned)
                {
                    _autoSpawned = null;
                    _spawnCoroutine = StartCoroutine(StartSpawn());
                }

                _tweenedGo.Remove(go);
                _tweens.Remove(moveTween);
                LeanPool.Despawn(go);
            });

            _tweens.Add(fadeInTween);
            _tweens.Add(fadeOutTween);
            _tweens.Add(moveTween);
            _tweenedGo.Add(go);

            return go;
        }

        /// <summary>
        /// Kills every tracked tween without completing it, so no completion callback runs: objects
        /// stay where they stopped, stay in _tweenedGo, and the automatic chain does not
        /// reschedule.
        /// </summary>
        public void PauseAll()
        {
            if (_tweens != null)
            {
                foreach (var tween in _tweens)
                {
                    tween.Kill(false);
                }

                _tweens.Clear();
            }
        }

        /// <summary>
        /// Kill(false) skips completion callbacks, so killing tweens here neither schedules a
        /// respawn nor edits _tweens during the loop; every tracked object is then despawned and
        /// both lists are emptied.
        /// </summary>
        public void KillAll()
        {
            if (_tweens != null)
            {
                foreach (var tween in _tweens)
                {
                    tween.Kill(false);
                }

                _tweens.Clear();
            }

            if (_tweenedGo != null)
            {
                foreach (var tweenedGO in _tweenedGo)
                {
                    LeanPool.Despawn(tweenedGO);
                }

                _tweenedGo.Clear();
            }
        }
    }
}
