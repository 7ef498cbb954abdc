// Stand-in for DOTween (DG.Tweening): TweenExtensions, the control methods of a tween. Like
// DOTween's, they are extension methods, so a call on a null or dead tween does nothing.
namespace DG.Tweening
{
    /// <summary>
    /// Kill, Pause, Play and the state queries. A tween nested in a sequence is controlled
    /// through its sequence only.
    /// </summary>
    public static class TweenExtensions
    {
        /// <summary>
        /// Kills the tween (OnKill fires). With complete, a finite tween first jumps to its end
        /// value and fires OnComplete; an endless one is only killed.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.Active || t.Parent != null)
            {
                return;
            }

            t.DoKill(complete);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.Active && t.Parent == null)
            {
                t.Playing = false;
            }

            return t;
        }

        /// <summary>Resumes a paused tween (a new tween plays by itself).</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.Active && t.Parent == null && !t.Completed)
            {
                t.Playing = true;
            }

            return t;
        }

        /// <summary>True while alive and not paused or complete (also during its delay).</summary>
        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.Active && t.Playing;
        }

        /// <summary>True until the tween is killed.</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.Active;
        }
    }
}
