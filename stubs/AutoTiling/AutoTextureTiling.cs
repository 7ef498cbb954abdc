// Stand-in for the "Auto Texture Tiling Tool" component (AutoTiling.AutoTextureTiling): it keeps
// each face's texture scale and offset; nothing is drawn.
using UnityEngine;

namespace AutoTiling
{
    /// <summary>
    /// Per-face texture tiling of a box.
    /// </summary>
    public class AutoTextureTiling : MonoBehaviour
    {
        public Vector2 topScale = Vector2.one;
        public Vector2 topOffset = Vector2.zero;
        public Vector2 bottomScale = Vector2.one;
        public Vector2 bottomOffset = Vector2.zero;
        public Vector2 leftScale = Vector2.one;
        public Vector2 leftOffset = Vector2.zero;
        public Vector2 rightScale = Vector2.one;
        public Vector2 rightOffset = Vector2.zero;
        public Vector2 frontScale = Vector2.one;
        public Vector2 frontOffset = Vector2.zero;
        public Vector2 backScale = Vector2.one;
        public Vector2 backOffset = Vector2.zero;
        public bool frontFlipX;
        public bool rightFlipX;

        /// <summary>Rebuilds the box's mesh and UVs from the fields; there is no mesh to build here.</summary>
        public void CreateMeshAndUVs()
        {
        }
    }
}
