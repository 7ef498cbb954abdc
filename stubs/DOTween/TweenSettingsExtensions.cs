// Stand-in for DOTween (DG.Tweening): TweenSettingsExtensions, the chainable settings and callbacks
// of a tween or sequence. Each returns the tween it was called on, typed as it was.
namespace DG.Tweening
{
    /// <summary>
    /// Chainable settings: ease, loops, delay, callbacks, and Append for sequences.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.Active)
            {
                t.EaseType = ease;
            }

            return t;
        }

        /// <summary>
        /// Number of loops (-1: endless) and how each next loop runs. No effect once started.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.Active && !t.StartupDone)
            {
                t.Loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
                t.LoopType = loopType;
            }

            return t;
        }

        /// <summary>
        /// Seconds to wait before the tween starts (and takes its start value). No effect once
        /// started.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.Active && !t.StartupDone)
            {
                t.Delay = delay > 0f ? delay : 0f;
            }

            return t;
        }

        /// <summary>Fires once, when the tween starts after its delay.</summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.Active)
            {
                t.StartCallback = action;
            }

            return t;
        }

        /// <summary>Fires each time a loop ends, the last one included.</summary>
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.Active)
            {
                t.StepCompleteCallback = action;
            }

            return t;
        }

        /// <summary>Fires when the tween reaches its end (never for endless loops).</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.Active)
            {
                t.CompleteCallback = action;
            }

            return t;
        }

        /// <summary>Fires once, when the tween dies (killed, or completed with auto-kill).</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.Active)
            {
                t.KillCallback = action;
            }

            return t;
        }

        /// <summary>
        /// Puts a tween at the end of the sequence; it then plays only as part of it.
        /// </summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null)
            {
                s.AppendTween(t);
            }

            return s;
        }
    }
}
