// Stand-in for UnityEngine.RectOffset: the padding of a layout group, in pixels.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Offsets from the edges of a rect, in pixels (the sides the game reads).
    /// </summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField]
        private int _left;

        [SerializeField]
        private int _right;

        public int left
        {
            get { return _left; }
        }

        /// <summary>left + right.</summary>
        public int horizontal
        {
            get { return _left + _right; }
        }
    }
}
