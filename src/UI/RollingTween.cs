/*
 * Toggle slides the element 50 units right while fading it out, or starts it 50 units right and
 * slides it back while fading in. Awake captures the start position, and activeSelf picks the
 * direction.
 */
using DG.Tweening;
using UnityEngine;
using Utils;

namespace UI {
   [RequireComponent(typeof(CanvasGroup), typeof(RectTransform))]
   public class RollingTween : MonoBehaviour {
      private RectTransform _transform;
      private CanvasGroup _group;

      private Vector2 _startPos;

      private Tween _tween;

      private const float DeltaX = 50f;
      private const float TweenTime = 0.3f;

      private const Ease InEase = Ease.InSine;
      private const Ease OutEase = Ease.OutSine;
      
      private void Awake() {
         _transform = GetComponent<RectTransform>();
         _group = GetComponent<CanvasGroup>();
         _startPos = _transform.anchoredPosition;
      }

      public Tween Toggle() {
         // Only the fade tween is tracked, so calls during it return that tween instead of
         // starting another.
         if (_tween != null && _tween.IsPlaying()) {
            return _tween;
         }

         if (gameObject.activeSelf) {
            _transform.DOAnchorPosX(_startPos.x + DeltaX, TweenTime);
            return _tween = TweenHelper.FadeOut(_group, true, TweenTime, OutEase);
         }

         _transform.anchoredPosition = new Vector2(_startPos.x + DeltaX, _startPos.y);
         _transform.DOAnchorPosX(_startPos.x, TweenTime);
         return _tween = TweenHelper.FadeIn(_group, TweenTime, InEase);
      }
   }
}
