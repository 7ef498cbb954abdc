// Stand-in for IsoTools' IsoObject: an object with an iso position and size whose transform follows
// its world's IsoToScreen.
using UnityEngine;

namespace IsoTools
{
    /// <summary>
    /// An object on an isometric world. Setting position moves transform.position to the world's
    /// IsoToScreen of it (keeping the transform's z). The world is the nearest IsoWorld among the
    /// object and its parents, else the first live one; with none, the position is only stored.
    /// </summary>
    public class IsoObject : MonoBehaviour
    {
        [SerializeField] private Vector3 _position = Vector3.zero;
        [SerializeField] private Vector3 _size = Vector3.one;

        /// <summary>The iso position (x, y in tiles, z in levels).</summary>
        public Vector3 position
        {
            get { return _position; }
            set
            {
                _position = value;
                FixTransform();
            }
        }

        /// <summary>The footprint in tiles (x, y) and height in levels (z).</summary>
        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        public float sizeX
        {
            get { return _size.x; }
        }

        public float sizeY
        {
            get { return _size.y; }
        }

        private void OnEnable()
        {
            FixTransform();
        }

        /// <summary>Places the transform at the world's screen point for the iso position.</summary>
        internal void FixTransform()
        {
            var world = FindWorld();
            if (world == null)
            {
                return;
            }

            Vector2 screen = world.IsoToScreen(_position);
            transform.position = new Vector3(screen.x, screen.y, transform.position.z);
        }

        private IsoWorld FindWorld()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var world = t.GetComponent<IsoWorld>();
                if (world != null)
                {
                    return world;
                }
            }

            return FindObjectOfType<IsoWorld>();
        }
    }
}
