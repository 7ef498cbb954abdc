// Stand-in for IsoTools' IsoWorld: the tile settings of an isometric world and the conversion
// between iso coordinates and screen (world-plane) coordinates, for a classic 2:1 diamond grid.
using UnityEngine;

namespace IsoTools
{
    /// <summary>
    /// An isometric world. IsoToScreen maps an iso point (x, y tiles, z levels) to the plane:
    /// x = (iso.x - iso.y) * tileSize, y = (iso.x + iso.y) * tileSize * tileRatio + iso.z * tileHeight;
    /// ScreenToIso is its exact inverse for a given iso z. Changing a tile setting re-places the
    /// IsoObjects below the world.
    /// </summary>
    public class IsoWorld : MonoBehaviour
    {
        [SerializeField] private float _tileSize = 32f;
        [SerializeField] private float _tileRatio = 0.5f;
        [SerializeField] private float _tileAngle = 45f;
        [SerializeField] private float _tileHeight = 32f;
        [SerializeField] private float _stepDepth = 0.1f;
        [SerializeField] private float _startDepth = 1f;

        /// <summary>Half the width of a tile's diamond on screen.</summary>
        public float tileSize
        {
            get { return _tileSize; }
            set { Change(ref _tileSize, value); }
        }

        /// <summary>Height to width ratio of a tile's diamond (0.5 for 2:1).</summary>
        public float tileRatio
        {
            get { return _tileRatio; }
            set { Change(ref _tileRatio, value); }
        }

        /// <summary>Kept as a setting; the 2:1 diamond maths does not use it.</summary>
        public float tileAngle
        {
            get { return _tileAngle; }
            set { Change(ref _tileAngle, value); }
        }

        /// <summary>Screen height of one iso z level.</summary>
        public float tileHeight
        {
            get { return _tileHeight; }
            set { Change(ref _tileHeight, value); }
        }

        /// <summary>Kept as a setting (depth sorting is not done: objects keep their z).</summary>
        public float stepDepth
        {
            get { return _stepDepth; }
            set { Change(ref _stepDepth, value); }
        }

        /// <summary>Kept as a setting (depth sorting is not done: objects keep their z).</summary>
        public float startDepth
        {
            get { return _startDepth; }
            set { Change(ref _startDepth, value); }
        }

        public Vector2 IsoToScreen(Vector3 isoPosition)
        {
            return new Vector2(
                (isoPosition.x - isoPosition.y) * _tileSize,
                (isoPosition.x + isoPosition.y) * _tileSize * _tileRatio + isoPosition.z * _tileHeight);
        }

        /// <summary>The iso point at the given iso z that IsoToScreen maps to this screen point.</summary>
        public Vector3 ScreenToIso(Vector2 screenPosition, float isoZ = 0f)
        {
            float difference = screenPosition.x / _tileSize;
            float sum = (screenPosition.y - isoZ * _tileHeight) / (_tileSize * _tileRatio);
            return new Vector3((sum + difference) * 0.5f, (sum - difference) * 0.5f, isoZ);
        }

        private void Change(ref float setting, float value)
        {
            if (setting == value)
            {
                return;
            }

            setting = value;
            foreach (var isoObject in GetComponentsInChildren<IsoObject>(true))
            {
                isoObject.FixTransform();
            }
        }
    }
}
