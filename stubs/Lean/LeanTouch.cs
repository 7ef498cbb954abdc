// Stand-in for Lean Touch: there is no touch screen, so the start or a test feeds one finger
// through a small input API (SimulateTap/Down/Move/Up/Swipe); the queued input is delivered one
// step per frame, before Update, through Lean Touch's static finger events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    /// <summary>
    /// Finger events. Input queued with the Simulate methods is delivered from the next frame on,
    /// one step a frame: a tap raises OnFingerDown, then on the next frame OnFingerUp and
    /// OnFingerTap; a swipe raises OnFingerDown, then OnFingerUp and OnFingerSwipe; a finger that is
    /// down raises OnFingerSet every frame (with its current position) until it is released.
    /// A press and release fed with SimulateDown/SimulateUp is neither a tap nor a swipe.
    /// </summary>
    public static class LeanTouch
    {
        private const float DefaultTapThreshold = 0.2f;

        private static readonly Queue<Step> _queue = new Queue<Step>();
        private static LeanFinger _finger;

        public static event Action<LeanFinger> OnFingerDown;

        public static event Action<LeanFinger> OnFingerSet;

        public static event Action<LeanFinger> OnFingerUp;

        public static event Action<LeanFinger> OnFingerTap;

        public static event Action<LeanFinger> OnFingerSwipe;

        static LeanTouch()
        {
            EngineLoop.BeforeUpdate += Deliver;
            EngineLoop.Resetting += () =>
            {
                _queue.Clear();
                _finger = null;
            };
        }

        /// <summary>The longest press, in seconds, that counts as a tap.</summary>
        public static float CurrentTapThreshold
        {
            get { return DefaultTapThreshold; }
        }

        /// <summary>A tap at a screen point: down on the next frame, up and tap on the one after.</summary>
        public static void SimulateTap(Vector2 screenPosition, bool overGui = false)
        {
            _queue.Enqueue(Step.Down(screenPosition, overGui));
            _queue.Enqueue(Step.Release(null, true, false));
        }

        /// <summary>The finger goes down at a screen point and stays down.</summary>
        public static void SimulateDown(Vector2 screenPosition, bool overGui = false)
        {
            _queue.Enqueue(Step.Down(screenPosition, overGui));
        }

        /// <summary>The finger that is down moves to a screen point.</summary>
        public static void SimulateMove(Vector2 screenPosition)
        {
            _queue.Enqueue(Step.Move(screenPosition));
        }

        /// <summary>The finger that is down is released where it is.</summary>
        public static void SimulateUp()
        {
            _queue.Enqueue(Step.Release(null, false, false));
        }

        /// <summary>A swipe: down at from, then released at to with OnFingerSwipe.</summary>
        public static void SimulateSwipe(Vector2 from, Vector2 to)
        {
            _queue.Enqueue(Step.Down(from, false));
            _queue.Enqueue(Step.Release(to, false, true));
        }

        private static void Deliver()
        {
            if (_finger != null)
            {
                _finger.Age += Time.unscaledDeltaTime;
            }

            Step step = _queue.Count > 0 ? _queue.Dequeue() : null;
            if (step == null)
            {
                if (_finger != null)
                {
                    Raise(OnFingerSet, _finger);
                }

                return;
            }

            switch (step.Kind)
            {
                case StepKind.Down:
                    if (_finger != null)
                    {
                        // A new press while the finger is still down releases it first.
                        var held = _finger;
                        _finger = null;
                        Raise(OnFingerUp, held);
                    }

                    _finger = new LeanFinger
                    {
                        Index = 0,
                        IsOverGui = step.OverGui,
                        StartScreenPosition = step.Position.Value,
                        ScreenPosition = step.Position.Value
                    };
                    Raise(OnFingerDown, _finger);
                    Raise(OnFingerSet, _finger);
                    break;
                case StepKind.Move:
                    if (_finger != null)
                    {
                        _finger.ScreenPosition = step.Position.Value;
                        Raise(OnFingerSet, _finger);
                    }

                    break;
                case StepKind.Release:
                    if (_finger == null)
                    {
                        break;
                    }

                    var finger = _finger;
                    _finger = null;
                    if (step.Position.HasValue)
                    {
                        finger.ScreenPosition = step.Position.Value;
                    }

                    if (step.IsTap)
                    {
                        finger.Tap = true;
                        finger.TapCount = 1;
                    }

                    Raise(OnFingerUp, finger);
                    if (step.IsTap)
                    {
                        Raise(OnFingerTap, finger);
                    }

                    if (step.IsSwipe)
                    {
                        Raise(OnFingerSwipe, finger);
                    }

                    break;
            }
        }

        /// <summary>Raises a finger event; a handler's exception is logged, as Unity logs it.</summary>
        private static void Raise(Action<LeanFinger> handler, LeanFinger finger)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(finger);
            }
            catch (Exception e)
            {
                EngineLoop.LogException(e);
            }
        }

        private enum StepKind
        {
            Down,
            Move,
            Release
        }

        /// <summary>One frame's worth of queued input.</summary>
        private sealed class Step
        {
            public StepKind Kind;
            public Vector2? Position;
            public bool OverGui;
            public bool IsTap;
            public bool IsSwipe;

            public static Step Down(Vector2 position, bool overGui)
            {
                return new Step {Kind = StepKind.Down, Position = position, OverGui = overGui};
            }

            public static Step Move(Vector2 position)
            {
                return new Step {Kind = StepKind.Move, Position = position};
            }

            public static Step Release(Vector2? position, bool tap, bool swipe)
            {
                return new Step {Kind = StepKind.Release, Position = position, IsTap = tap, IsSwipe = swipe};
            }
        }
    }
}
