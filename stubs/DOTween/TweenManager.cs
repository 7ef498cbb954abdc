// Stand-in for DOTween's tween manager (DG.Tweening.Core, internal): the live tweens, stepped once a frame by
// the engine stand-in's loop after Update and the coroutines, and dropped when the world resets.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Holds every tween that plays on its own (nested tweens belong to their sequence).
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _hooked;

        internal static void Add(Tween t)
        {
            Hook();
            _tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            _tweens.Remove(t);
        }

        /// <summary>
        /// The tweens of their own that are still alive, in creation order.
        /// </summary>
        internal static List<Tween> ActiveTweens()
        {
            var list = new List<Tween>();
            foreach (var t in _tweens)
            {
                if (t.Active)
                {
                    list.Add(t);
                }
            }

            return list;
        }

        private static void Hook()
        {
            if (_hooked)
            {
                return;
            }

            _hooked = true;
            EngineLoop.AfterUpdate += Step;
            EngineLoop.Resetting += Clear;
        }

        /// <summary>
        /// Advances every playing tween by the frame's game time. Tweens made during the step
        /// start on the next one.
        /// </summary>
        private static void Step()
        {
            float dt = Time.deltaTime;
            foreach (var t in _tweens.ToArray())
            {
                t.Update(dt);
            }
        }

        /// <summary>
        /// A new world: every tween dies without callbacks.
        /// </summary>
        private static void Clear()
        {
            foreach (var t in _tweens)
            {
                t.Drop();
            }

            _tweens.Clear();
        }
    }
}
