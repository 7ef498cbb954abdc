/*
 * Makes a hand pointer on a UI element bob back and forth while the component is enabled. When the
 * bobbing tween is killed, the hand returns to the position it had at Awake.
 */
using DG.Tweening;
using UnityEngine;

namespace Tutorials
{
    public class HandScript : MonoBehaviour
    {
        public const float Distance = 60f;
        public const float AnimationTime = 0.4f;
        public const Ease AnimationEase = Ease.InOutSine;

        public Vector2 Direction = Vector2.one;

        private RectTransform _rectTransform;
        private Tween _tween;
        private Vector2 _startPos;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _startPos = _rectTransform.anchoredPosition;
        }
        
        private void OnEnable()
        {
            if (_tween != null && _tween.IsPlaying())
            {
                _tween.Kill(false);
            }
            
            // The hand moves 60 units opposite to Direction and back, 0.4 s each way, without end;
            // the default (1, 1) gives an offset of about (-42.4, -42.4).
            var newPos = _rectTransform.anchoredPosition - Direction.normalized * Distance;
            _tween = _rectTransform.DOAnchorPos(newPos, AnimationTime).SetLoops(-1, LoopType.Yoyo).SetEase(AnimationEase).OnKill(
                () =>
                {
                    _rectTransform.anchoredPosition = _startPos;
                });
        }

        private void OnDisable()
        {
            if (_tween != null)
            {
                _tween.Kill(false);
            }
        }
    }
}
