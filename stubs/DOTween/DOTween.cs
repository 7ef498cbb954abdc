// Stand-in for DOTween (DG.Tweening): the DOTween static class, the game's entry for generic
// tweens, sequences and killing by target.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Creates generic tweens and sequences, and kills tweens by target.
    /// </summary>
    public static class DOTween
    {
        /// <summary>
        /// A tween of a float from the getter's value (read when the tween starts) to endValue.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(null, getter, setter, endValue, duration, Lerp.Float);
        }

        /// <summary>
        /// A tween of a Vector2 from the getter's value (read when the tween starts) to endValue.
        /// </summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTweener<Vector2>(null, getter, setter, endValue, duration, Lerp.Vector2);
        }

        /// <summary>
        /// A new empty sequence; it plays by itself once the tweens are appended.
        /// </summary>
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>
        /// Kills every tween of its own whose target is the given object (a shortcut's target is
        /// the object it was called on); with complete, each first jumps to its end. Returns the
        /// number killed.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null)
            {
                return 0;
            }

            int count = 0;
            foreach (var t in TweenManager.ActiveTweens())
            {
                if (t.Active && ReferenceEquals(t.Target, targetOrId))
                {
                    t.DoKill(complete);
                    count++;
                }
            }

            return count;
        }
    }
}
