// Stand-in for DOTween's physics module (DG.Tweening, DOTweenModulePhysics): a path tween on a
// Rigidbody, moving its transform's local position.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Shortcut tweens on Rigidbody.
    /// </summary>
    public static class DOTweenModulePhysics
    {
        /// <summary>
        /// Moves the body's local position along straight lines from where it is through each
        /// point in turn, at an even speed (DOTween's linear path). The target is the body.
        /// </summary>
        public static Tweener DOLocalPath(this Rigidbody target, Vector3[] path, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.transform.localPosition,
                v => target.transform.localPosition = v, Vector3.zero, duration, Lerp.LinearPath(path ?? new Vector3[0]));
        }
    }
}
