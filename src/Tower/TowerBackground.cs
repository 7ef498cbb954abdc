/*
 * Scales a background sprite with tower height. Init records the base scale and enlarges it by (1
 * + GameScale). ZoomIn tweens back to that enlarged size, and ZoomOut shrinks the sprite toward
 * the base scale as the tower grows.
 */
using DG.Tweening;
using UnityEngine;

namespace Tower
{
    public class TowerBackground : MonoBehaviour
    {
        [Tooltip("Масштаб фона во время игры")]
        public float GameScale = 0.6f;

        [Tooltip("Какой высоты должна быть башня для 100% масштаба")]
        public int BlocksToFullScale = 30;

        private SpriteRenderer _renderer;
        private Vector3 _startScale;

        public SpriteRenderer Renderer
        {
            get
            {
                // Looks up the SpriteRenderer once, on first use, so Init can set the sprite even
                // before any other setup.
                if (_renderer == null)
                {
                    _renderer = GetComponent<SpriteRenderer>();
                }
                return _renderer;
            }
        }

        public void Init(Locations.LocationInfo location)
        {
            Renderer.sprite = location.TowerBackground;
            // Init must run before ZoomIn or ZoomOut, since _startScale is zero until it does.
            // Calling Init again compounds the enlargement.
            _startScale = transform.localScale;
            transform.localScale = _startScale * (1f + GameScale);
        }

        public void ZoomIn(float time = 1f, Ease ease = Ease.OutSine)
        {
            transform.DOScale(_startScale * (1f + GameScale), time)
                     .SetEase(ease);
        }

        public void ZoomOut(int towerHeight, float time = 1f, Ease ease = Ease.OutSine)
        {
            // The factor reaches 1 at BlocksToFullScale. For example, with GameScale 0.6 and 30
            // blocks, height 15 gives 1.6 − 0.3 = 1.3, and height 30 or more gives exactly the
            // base scale.
            var factor = Mathf.Min((float)towerHeight / (float)BlocksToFullScale, 1f);
            var tempScale = (1f + GameScale) - (GameScale * factor); 
            transform.DOScale(_startScale * tempScale, time) 
                     .SetEase(ease);
        }
    }
}
