// Stand-in for UnityEngine.Physics2D and RaycastHit2D: ray casts against the world boxes of the live
// 2D colliders (how the field finds what a tap touched).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// 2D queries. Shapes are tested by their axis-aligned world boxes (x and y; z is ignored).
    /// </summary>
    public static class Physics2D
    {
        private static readonly List<Collider2D> _colliders = new List<Collider2D>();

        static Physics2D()
        {
            EngineLoop.Resetting += () => _colliders.Clear();
        }

        internal static void Add(Collider2D collider)
        {
            _colliders.Add(collider);
        }

        /// <summary>
        /// Every enabled collider on an active object that the segment from origin along direction
        /// (for distance units) touches, nearest first; a collider holding the origin is hit at
        /// distance 0. A zero direction or distance tests the origin point only.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity)
        {
            _colliders.RemoveAll(c => c.Destroyed);
            bool pointOnly = direction.sqrMagnitude < 1e-12f || distance <= 0f;
            Vector2 d = pointOnly ? Vector2.zero : direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in _colliders)
            {
                if (!c.enabled || !ColliderMaths.IsLive(c))
                {
                    continue;
                }

                Bounds b = c.bounds;
                float enter;
                if (Enters(origin, d, pointOnly ? 0f : distance, new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.max.y), out enter))
                {
                    hits.Add(new RaycastHit2D(c, origin + d * enter, enter));
                }
            }

            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>
        /// Where along the segment (0..length) it first meets the box, by the slab method.
        /// </summary>
        private static bool Enters(Vector2 origin, Vector2 d, float length, Vector2 min, Vector2 max, out float enter)
        {
            enter = 0f;
            float exit = length;
            float[] o = {origin.x, origin.y};
            float[] dir = {d.x, d.y};
            float[] lo = {min.x, min.y};
            float[] hi = {max.x, max.y};
            for (int i = 0; i < 2; i++)
            {
                if (System.Math.Abs(dir[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (lo[i] - o[i]) / dir[i];
                float t2 = (hi[i] - o[i]) / dir[i];
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                if (enter > exit)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// One collider a ray cast touched.
    /// </summary>
    public struct RaycastHit2D
    {
        private readonly Collider2D _collider;
        private readonly Vector2 _point;
        private readonly float _distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            _collider = collider;
            _point = point;
            _distance = distance;
        }

        public Collider2D collider
        {
            get { return _collider; }
        }

        public Transform transform
        {
            get { return _collider != null ? _collider.transform : null; }
        }

        /// <summary>Where the ray met the shape's box (the origin when it starts inside).</summary>
        public Vector2 point
        {
            get { return _point; }
        }

        public float distance
        {
            get { return _distance; }
        }
    }
}
