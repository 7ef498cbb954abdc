/*
 * Fades out and returns to the pool the cut-off pieces that fall from the tower. Each time it is
 * enabled, it restores the original color, clears its velocity, restarts a HideTime clock and
 * listens for ContinueUsedEvent. The fade starts when the clock expires or the piece drops below
 * MinYForHide, and the piece is despawned once the fade completes. A continue despawns the piece
 * at once, and OnDisable kills any running fade.
 */
using DG.Tweening;
using Events;
using Gamelogic.Extensions;
using Lean;
using UnityEngine;
using Utils;

namespace Tower
{
    [RequireComponent(typeof(Rigidbody))]
    public class FallingBlock : MonoBehaviour
    {
        [Tooltip("Через сколько секунд блок пропадет с экрана")]
        public float HideTime = 5f;
        [Tooltip("Время анимации исчезновения")]
        public float FadeTime = 1f;
        [Tooltip("Тип анимации исчезновения")]
        public Ease FadeType = Ease.OutSine;

        [Tooltip("По достижении этого значения блок начнет пропадать")]
        public float MinYForHide;


        private Clock _timer;
        private Color _startColor;
        private Tween _tween;
        private Rigidbody _rigidbody;
        private Renderer _renderer;
        private EventManager _eventManager;

        void Awake()
        {
            _timer = new Clock();
            _rigidbody = GetComponent<Rigidbody>();
            _renderer = GetComponent<Renderer>();
            // The color is captured once from the material, so each reuse starts opaque again
            // after an earlier fade.
            _startColor = _renderer.material.color;
            _timer.OnClockExpired += FadeOut;
        }

        void OnEnable()
        {
            _renderer.material.color = _startColor;
            _rigidbody.velocity = Vector3.zero;
            _timer.Reset(HideTime);
            _timer.Unpause();
            _eventManager = EventManager.Instance;
            _eventManager.AddListener<ContinueUsedEvent>(OnContinueUsed);
        }

        void OnDisable()
        {
            _timer.Pause();
            // A fade cut short by a despawn (a continue) must not go on with the reused piece.
            if (_tween != null)
            {
                _tween.Kill();
            }
            if (_eventManager != null)
            {
                _eventManager.RemoveListener<ContinueUsedEvent>(OnContinueUsed);
            }
        }

        void OnContinueUsed(ContinueUsedEvent e)
        {
            LeanPool.Despawn(this.gameObject);
        }

        void Update()
        {
            // Falling below the line starts the fade early. Otherwise the hide clock advances by
            // frame time.
            if (transform.position.y < MinYForHide && !_timer.IsPaused)
            {
                FadeOut();
            }
            else
            {
                _timer.Update(Time.deltaTime);
            }
        }

        void FadeOut()
        {
            if (_tween != null && _tween.IsPlaying())
                return;
            // A paused timer means a fade is already under way; an expired one starts it.
            if (_timer.IsPaused)
                return;
            _timer.Pause();
            var go = gameObject;
            _tween = _renderer.material.DOFade(0f, FadeTime)
                         .SetEase(FadeType)
                         .OnComplete(() => {
                             // Despawns only if the object still exists and is active, so a piece
                             // that has already been deactivated is not despawned a second time.
                             if (go != null && go.activeSelf)
                                 LeanPool.Despawn(go);
                         });
        }
    }
}
