/*
 * Rocks the object back and forth on its local Z axis between -RotateValue and +RotateValue in an
 * endless yoyo tween. The tween starts on enable and is killed on disable.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace Locations {
    public class FishermanAnimation : MonoBehaviour {
        public float RotateValue = 10f;
        public float RotateTime = 3f;
        public Ease RotateEase = Ease.InOutSine;

        private Tween _tween;
    
        private void OnEnable() {
            // With the defaults the swing goes from -10 to 10 degrees.
            var rotate1 = new Vector3(0, 0, -RotateValue);
            var rotate2 = new Vector3(0, 0, RotateValue);
            transform.localRotation = Quaternion.Euler(rotate1);
            _tween = transform.DOLocalRotate(rotate2, RotateTime).SetEase(RotateEase).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable() {
            // Kill(false) leaves the rotation where it stopped. OnEnable resets the start angle
            // before building a new tween.
            _tween.Kill(false);
        }
    }
}
