// Stand-in for the "Auto Texture Tiling Tool" component (AutoTiling.AutoTextureTiling): it keeps
// each face's texture scale and offset and computes the faces' UV rectangles; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace AutoTiling
{
    /// <summary>
    /// Per-face texture tiling of a box. CreateMeshAndUVs turns the scale and offset fields into
    /// UV rectangles, kept in FaceUVs.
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

        private readonly Dictionary<string, Rect> _faceUVs = new Dictionary<string, Rect>();

        /// <summary>
        /// The UV rectangle of each face ("top", "bottom", "left", "right", "front", "back") from
        /// the last CreateMeshAndUVs: from offset to offset + scale. A face flipped in x runs from
        /// offset.x + scale.x back to offset.x, i.e. its x is offset.x + scale.x and its width is
        /// -scale.x. Empty until CreateMeshAndUVs runs.
        /// </summary>
        public IReadOnlyDictionary<string, Rect> FaceUVs
        {
            get { return _faceUVs; }
        }

        /// <summary>Recomputes the faces' UV rectangles from the scale, offset and flip fields.</summary>
        public void CreateMeshAndUVs()
        {
            _faceUVs["top"] = FaceRect(topScale, topOffset, false);
            _faceUVs["bottom"] = FaceRect(bottomScale, bottomOffset, false);
            _faceUVs["left"] = FaceRect(leftScale, leftOffset, false);
            _faceUVs["right"] = FaceRect(rightScale, rightOffset, rightFlipX);
            _faceUVs["front"] = FaceRect(frontScale, frontOffset, frontFlipX);
            _faceUVs["back"] = FaceRect(backScale, backOffset, false);
        }

        private static Rect FaceRect(Vector2 scale, Vector2 offset, bool flipX)
        {
            return flipX
                ? new Rect(offset.x + scale.x, offset.y, -scale.x, scale.y)
                : new Rect(offset.x, offset.y, scale.x, scale.y);
        }
    }
}
