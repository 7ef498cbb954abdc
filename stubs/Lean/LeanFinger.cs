// Stand-in for Lean Touch's LeanFinger: one simulated finger, fed through LeanTouch's input API.
using UnityEngine;

namespace Lean.Touch
{
    /// <summary>
    /// A finger touching the screen: where it is, where it started, how long it has been down and
    /// whether it started over the GUI.
    /// </summary>
    public class LeanFinger
    {
        /// <summary>The finger's number; 0 for the first finger.</summary>
        public int Index { get; internal set; }

        /// <summary>Seconds since the finger went down (unscaled time).</summary>
        public float Age { get; internal set; }

        /// <summary>True on the frame the finger was released as a tap.</summary>
        public bool Tap { get; internal set; }

        public int TapCount { get; internal set; }

        /// <summary>Whether the touch is over a GUI element (given by whoever fed the touch).</summary>
        public bool IsOverGui { get; internal set; }

        public Vector2 StartScreenPosition { get; internal set; }

        public Vector2 ScreenPosition { get; internal set; }

        /// <summary>The move from the start of the touch to now (to its end, once released).</summary>
        public Vector2 SwipeScreenDelta
        {
            get { return ScreenPosition - StartScreenPosition; }
        }

        /// <summary>
        /// The world point under the finger at the given distance from the camera (Camera.main by
        /// default).
        /// </summary>
        public Vector3 GetWorldPosition(float distance, Camera camera = null)
        {
            if (camera == null)
            {
                camera = Camera.main;
            }

            if (camera == null)
            {
                Debug.LogError("LeanFinger.GetWorldPosition: no camera to convert the screen point with.");
                return default(Vector3);
            }

            return camera.ScreenToWorldPoint(new Vector3(ScreenPosition.x, ScreenPosition.y, distance));
        }
    }
}
