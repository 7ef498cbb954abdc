// Stand-in for DOTween (DG.Tweening): Sequence, a timeline of nested tweens played one after the
// other, with its own delay, loops and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// A tween made of other tweens placed on a timeline (Append puts one after the last). The
    /// nested tweens take their start values and fire their callbacks when the timeline reaches
    /// them; they live and die with the sequence.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _children = new List<Tween>();
        private double _time;
        private int _lastLoop;

        internal Sequence()
        {
            EaseType = Ease.Linear;
            TweenManager.Add(this);
        }

        /// <summary>
        /// Puts a tween at the end of the timeline (after its own delay). No effect once the
        /// sequence has started, or for a tween that is dead or already nested.
        /// </summary>
        internal void AppendTween(Tween t)
        {
            if (t == null || t == this || StartupDone || !Active || !t.Active || t.Parent != null || t.StartupDone)
            {
                return;
            }

            TweenManager.Remove(t);
            t.Parent = this;
            t.AutoKill = false;
            if (t.Loops < 0)
            {
                t.Loops = 1;
            }

            t.SequencePosition = Duration + (double) t.Delay;
            t.Delay = 0f;
            Duration = (float) (t.SequencePosition + t.FullDuration);
            _children.Add(t);
        }

        internal override void Startup()
        {
        }

        internal override void Apply(double loopPosition, int loopIndex)
        {
            if (LoopType == LoopType.Restart && loopIndex != _lastLoop)
            {
                MoveChildren(0);
            }

            _lastLoop = loopIndex;
            MoveChildren(Duration * (double) EasedFraction(loopPosition, loopIndex));
        }

        internal override void KillChildren()
        {
            foreach (var child in _children)
            {
                child.DoKill(false);
            }
        }

        internal override void Drop()
        {
            base.Drop();
            foreach (var child in _children)
            {
                child.Drop();
            }
        }

        /// <summary>
        /// Brings the nested tweens to a time on the sequence's timeline: forwards in order with
        /// their callbacks, backwards in reverse order without them. Only the tweens whose span
        /// the move crosses are touched.
        /// </summary>
        private void MoveChildren(double time)
        {
            if (time >= _time)
            {
                for (int i = 0; i < _children.Count && Active; i++)
                {
                    var child = _children[i];
                    if (!child.Active || child.Completed || child.SequencePosition > time || child.TargetIsDestroyed())
                    {
                        continue;
                    }

                    child.Goto(Math.Min(time - child.SequencePosition, child.FullDuration));
                }
            }
            else
            {
                for (int i = _children.Count - 1; i >= 0 && Active; i--)
                {
                    var child = _children[i];
                    bool crossed = child.SequencePosition <= _time && child.SequencePosition + child.FullDuration >= time;
                    if (!crossed || !child.Active || !child.StartupDone || child.TargetIsDestroyed())
                    {
                        continue;
                    }

                    child.Rewind(Math.Max(0, Math.Min(time - child.SequencePosition, child.FullDuration)));
                }
            }

            _time = time;
        }
    }
}
