// Stand-in for DOTween (DG.Tweening): the Tween base and Tweener. A tween plays by itself from the
// frame loop's next tween step, waits its delay, takes its start value when it starts, runs its
// loops and callbacks, and is killed when it completes; a nested tween lives as long as its
// sequence.
using System;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    /// <summary>
    /// Base of every tween and sequence. Controlled through the extension methods in
    /// TweenSettingsExtensions (settings, callbacks) and TweenExtensions (Kill, Pause, Play...).
    /// </summary>
    public abstract class Tween
    {
        /// <summary>Slack, in seconds, for float time that falls just short of an end.</summary>
        private const double Epsilon = 1e-5;

        internal object Target;
        internal float Duration;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopType = LoopType.Restart;
        internal Ease EaseType = Ease.OutQuad;
        internal bool AutoKill = true;

        internal TweenCallback StartCallback;
        internal TweenCallback StepCompleteCallback;
        internal TweenCallback CompleteCallback;
        internal TweenCallback KillCallback;

        internal bool Active = true;
        internal bool Playing = true;
        internal bool Completed;

        /// <summary>The sequence this tween is nested in, or null for a tween of its own.</summary>
        internal Sequence Parent;

        /// <summary>Where a nested tween begins on its sequence's timeline.</summary>
        internal double SequencePosition;

        private bool _startupDone;
        private bool _startFired;
        private bool _delayDone;
        private double _delayElapsed;
        private int _completedLoops;
        private double _position;

        internal Tween()
        {
        }

        /// <summary>True once the tween has begun (after its delay): start values are taken.</summary>
        internal bool StartupDone
        {
            get { return _startupDone; }
        }

        /// <summary>All loops end to end; infinite for endless loops.</summary>
        internal double FullDuration
        {
            get { return Loops < 0 ? double.PositiveInfinity : (double) Duration * Loops; }
        }

        /// <summary>Takes the start values (a Tweener reads its target).</summary>
        internal abstract void Startup();

        /// <summary>Shows the state at a position inside one loop; loopIndex counts from 0.</summary>
        internal abstract void Apply(double loopPosition, int loopIndex);

        /// <summary>
        /// One step of the frame loop for a tween of its own: the delay, then time moves on.
        /// </summary>
        internal void Update(float deltaTime)
        {
            if (!Active || !Playing)
            {
                return;
            }

            if (TargetIsDestroyed())
            {
                // DOTween's safe mode: a tween whose target is gone dies quietly.
                DoKill(false);
                return;
            }

            double step = deltaTime;
            if (!_delayDone)
            {
                _delayElapsed += step;
                if (_delayElapsed < Delay)
                {
                    return;
                }

                step = _delayElapsed - Delay;
                _delayDone = true;
            }

            Goto(_completedLoops * (double) Duration + _position + step);
        }

        /// <summary>
        /// Moves forward to a position on the whole timeline (all loops), firing OnStart the first
        /// time, OnStepComplete at each loop's end and OnComplete at the end.
        /// </summary>
        internal void Goto(double fullPosition)
        {
            if (!EnsureStarted())
            {
                return;
            }

            bool justCompleted = MoveTo(fullPosition);
            if (!Active || !justCompleted)
            {
                return;
            }

            if (Parent == null)
            {
                Playing = false;
            }

            Fire(CompleteCallback);
            if (Parent == null && AutoKill && Active)
            {
                DoKill(false);
            }
        }

        /// <summary>
        /// Sets a nested tween back to an earlier position without callbacks (its sequence moves
        /// backwards or restarts a loop), so it can play and fire again.
        /// </summary>
        internal void Rewind(double fullPosition)
        {
            if (!_startupDone)
            {
                return;
            }

            Completed = false;
            if (Duration <= 0f)
            {
                _completedLoops = 0;
                _position = 0;
                SafeApply(0, 0);
                return;
            }

            int loop = (int) Math.Floor(fullPosition / Duration);
            if (Loops > 0 && loop >= Loops)
            {
                loop = Loops - 1;
            }

            _completedLoops = Math.Max(0, loop);
            _position = Math.Max(0, fullPosition - _completedLoops * (double) Duration);
            SafeApply(_position, _completedLoops);
        }

        /// <summary>
        /// Jumps to the end (finite loops only), as Kill(true) does.
        /// </summary>
        internal void CompleteNow()
        {
            if (!Active || Completed || Loops < 0)
            {
                return;
            }

            _delayDone = true;
            Goto(FullDuration);
        }

        /// <summary>
        /// Kills the tween: it stops for good, its nested tweens die with it, OnKill fires once.
        /// With complete, a finite tween first jumps to its end and fires OnComplete.
        /// </summary>
        internal void DoKill(bool complete)
        {
            if (!Active)
            {
                return;
            }

            if (complete)
            {
                CompleteNow();
                if (!Active)
                {
                    return;
                }
            }

            Active = false;
            Playing = false;
            TweenManager.Remove(this);
            KillChildren();
            Fire(KillCallback);
        }

        internal virtual void KillChildren()
        {
        }

        /// <summary>
        /// Ends the tween without callbacks (the world is reset).
        /// </summary>
        internal virtual void Drop()
        {
            Active = false;
            Playing = false;
        }

        /// <summary>
        /// Runs a callback as DOTween's safe mode does: an exception is logged as a warning and
        /// the tween goes on.
        /// </summary>
        internal void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        internal bool TargetIsDestroyed()
        {
            var obj = Target as UnityEngine.Object;
            return !ReferenceEquals(obj, null) && obj == null;
        }

        /// <summary>
        /// Takes the start values once and fires OnStart once; false if the tween died doing so.
        /// </summary>
        private bool EnsureStarted()
        {
            if (!Active)
            {
                return false;
            }

            if (!_startupDone)
            {
                _startupDone = true;
                _delayDone = true;
                try
                {
                    Startup();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("DOTween: a tween could not start and was killed: " + e.Message);
                    DoKill(false);
                    return false;
                }
            }

            if (!_startFired)
            {
                _startFired = true;
                Fire(StartCallback);
            }

            return Active;
        }

        /// <summary>
        /// Walks forward loop by loop to the position; true when the last loop has just ended.
        /// </summary>
        private bool MoveTo(double fullPosition)
        {
            if (Completed)
            {
                return false;
            }

            bool infinite = Loops < 0;
            if (Duration <= 0f)
            {
                // A zero-length loop ends as soon as it plays.
                SafeApply(0, infinite ? 0 : Loops - 1);
                if (infinite || !Active)
                {
                    return false;
                }

                for (; _completedLoops < Loops && Active; _completedLoops++)
                {
                    Fire(StepCompleteCallback);
                }

                Completed = Active;
                return Completed;
            }

            while (Active)
            {
                double loopEnd = (_completedLoops + 1) * (double) Duration;
                if (fullPosition < loopEnd - Epsilon)
                {
                    _position = Math.Max(0, fullPosition - _completedLoops * (double) Duration);
                    SafeApply(_position, _completedLoops);
                    return false;
                }

                _position = Duration;
                SafeApply(_position, _completedLoops);
                if (!Active)
                {
                    return false;
                }

                bool last = !infinite && _completedLoops + 1 >= Loops;
                if (!last)
                {
                    _completedLoops++;
                    _position = 0;
                }

                Fire(StepCompleteCallback);
                if (last)
                {
                    Completed = Active;
                    return Completed;
                }
            }

            return false;
        }

        private void SafeApply(double loopPosition, int loopIndex)
        {
            try
            {
                Apply(loopPosition, loopIndex);
            }
            catch (Exception e)
            {
                // Safe mode: a setter that fails (its target is gone) ends the tween.
                UnityEngine.Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + e.Message);
                DoKill(false);
            }
        }

        /// <summary>
        /// The eased fraction (0..1) of the change at a position inside a loop; Yoyo's odd loops
        /// run the same curve backwards.
        /// </summary>
        internal float EasedFraction(double loopPosition, int loopIndex)
        {
            double p = Duration > 0f ? loopPosition / Duration : 1.0;
            if (LoopType == LoopType.Yoyo && loopIndex % 2 == 1)
            {
                p = 1.0 - p;
            }

            return EaseManager.Evaluate(EaseType, (float) p);
        }
    }

    /// <summary>
    /// A tween that moves one value from its start (read when it starts) to an end value.
    /// </summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    /// <summary>
    /// The working Tweener: reads the start through a getter, writes through a setter, and makes
    /// each value from (start, end, eased fraction).
    /// </summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly T _end;
        private readonly Func<T, T, float, T> _evaluate;
        private T _start;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration,
            Func<T, T, float, T> evaluate)
        {
            Target = target;
            _getter = getter;
            _setter = setter;
            _end = end;
            Duration = Math.Max(0f, duration);
            _evaluate = evaluate;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            _start = _getter();
        }

        internal override void Apply(double loopPosition, int loopIndex)
        {
            _setter(_evaluate(_start, _end, EasedFraction(loopPosition, loopIndex)));
        }
    }
}
