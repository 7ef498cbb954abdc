using Lean.Touch;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class LeanFingerExtensions
    {
        /// <summary>
        /// The shortest swipe, in screen pixels, that counts as one to the right (Lean Touch's
        /// default swipe threshold).
        /// </summary>
        private const float MinSwipeDistance = 50f;

        /// <summary>
        /// A swipe mostly to the right: its horizontal move is positive, longer than the vertical
        /// one and longer than MinSwipeDistance.
        /// </summary>
        public static bool IsToRight(this LeanFinger finger)
        {
            Vector2 delta = finger.SwipeScreenDelta;
            return delta.x > Mathf.Abs(delta.y) && delta.x > MinSwipeDistance;
        }
    }
}
