// Stand-in for DOTween (DG.Tweening): ShortcutExtensions, the shortcut tweens on engine types
// (Transform, Material). Each tween's target is the object it was called on.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Shortcut tweens on Transform and Material.
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>Moves the world position to endValue.</summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.position, v => target.position = v,
                endValue, duration, Lerp.Vector3);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v,
                endValue, duration, Lerp.Vector3);
        }

        /// <summary>Moves only the local x; the other axes stay free.</summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration, Lerp.Float);
        }

        /// <summary>Moves only the local z; the other axes stay free.</summary>
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.localPosition.z, z =>
            {
                Vector3 p = target.localPosition;
                p.z = z;
                target.localPosition = p;
            }, endValue, duration, Lerp.Float);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v,
                endValue, duration, Lerp.Vector3);
        }

        /// <summary>
        /// Turns the local rotation to the given Euler angles, the short way round on each axis.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localEulerAngles,
                v => target.localRotation = Quaternion.Euler(v), endValue, duration, Lerp.Euler);
        }

        /// <summary>
        /// Punches the local position towards start + punch and shakes back to the start.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            return new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = v,
                punch, duration, Lerp.Punch(duration, vibrato, elasticity));
        }

        /// <summary>
        /// Punches the local Euler angles by the given amount and swings back to the start.
        /// </summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            return new ValueTweener<Vector3>(target, () => target.localEulerAngles,
                v => target.localRotation = Quaternion.Euler(v), punch, duration, Lerp.Punch(duration, vibrato, elasticity));
        }

        /// <summary>
        /// Punches the local scale by the given amount and swings back to the start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v,
                punch, duration, Lerp.Punch(duration, vibrato, elasticity));
        }

        /// <summary>Fades the material colour's alpha only.</summary>
        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, Lerp.Float);
        }
    }
}
