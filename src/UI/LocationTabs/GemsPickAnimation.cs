/*
 * Flies a burst of pooled gem icons from a start point to the balance target. Each icon moves and
 * scales over a time set by its distance and Speed. New icons appear one at a time, TimeBetween
 * apart. A shared counter of running tweens pauses the balance panel when a burst starts and
 * resumes it only when the last icon of all overlapping bursts lands.
 */
using System.Collections;
using DG.Tweening;
using Gamelogic.Extensions;
using Lean;
using UnityEngine;

namespace UI.LocationTabs
{
    public class GemsPickAnimation : Singleton<GemsPickAnimation>
    {
        [Header("Animation Params")]
        public float TimeBetween = 0.1f;
        public float Speed = 100f;
        public Ease MoveEase = Ease.InOutSine;

        [Header("Links")]
        public GameObject GemsPrefab;
        public RectTransform TargetPos;
        public RectTransform ObjectsParent;
        public CurrentBalancePanel BalancePanel;

        private const int MaxObjects = 10;
        private const float SpreadSize = 100f;

        private int _activeTweens;

        #region Animation

        public void StartAnimation(int objectsCount, Vector2 startPos, Vector2 startSize)
        {
            // No more than MaxObjects icons are spawned, however large the amount.
            var objects = Mathf.Min(objectsCount, MaxObjects);
            StartCoroutine(SpawnObjects(objects, startPos, startSize));
        }

        public void StartAnimation(int objectsCount, Vector2 startPos)
        {
            // This overload starts each icon at the target's size, so the icons do not change
            // scale in flight.
            StartAnimation(objectsCount, startPos, TargetPos.sizeDelta);
        }

        private IEnumerator SpawnObjects(int objectsCount, Vector2 startPos, Vector2 startSize)
        {
            // The whole batch is counted before any icon is spawned, so an early landing cannot
            // bring the count to zero and unpause the panel while icons are still to come.
            _activeTweens += objectsCount;

            if (BalancePanel != null)
            {
                BalancePanel.Pause();
            }

            for (var i = 0; i < objectsCount; i++)
            {
                // Each icon starts at a random point within SpreadSize of startPos.
                var start = startPos + Random.insideUnitCircle*SpreadSize;
                var end = (Vector2) TargetPos.position;

                var go = LeanPool.Spawn(GemsPrefab, start, Quaternion.identity);
                var goRect = go.GetComponent<RectTransform>();
                go.transform.SetParent(ObjectsParent);

                // Scales are measured against the prefab's own width. For example, a start width
                // of 200, a target width of 50 and a prefab width of 50 give scales 4 and 1.
                var startScale = startSize.x/goRect.sizeDelta.x;
                var endScale = TargetPos.sizeDelta.x/goRect.sizeDelta.x;
                go.transform.localScale = new Vector3(startScale, startScale, startScale);

                // A constant speed makes the time depend on distance. For example, 500 units at
                // Speed 100 take 5 seconds.
                var moveTime = (end - start).magnitude/Speed;
                go.transform.DOMove(end, moveTime)
                    .SetEase(MoveEase)
                    .OnComplete(() =>
                    {
                        LeanPool.Despawn(go);
                        OnTweenComplete();
                    });
                go.transform.DOScale(new Vector3(endScale, endScale, endScale), moveTime)
                    .SetEase(MoveEase);

                yield return new WaitForSeconds(TimeBetween);
            }
        }

        private void OnTweenComplete()
        {
            _activeTweens--;
            // The panel is unpaused only when every counted icon has landed.
            if (_activeTweens == 0 && BalancePanel != null)
            {
                BalancePanel.Unpause();
            }
        }

        #endregion
    }
}
