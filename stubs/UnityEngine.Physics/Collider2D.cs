// Stand-in for UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D and PolygonCollider2D: shapes
// whose world boxes Physics2D's ray casts test (the field's taps).
namespace UnityEngine
{
    /// <summary>
    /// A 2D shape that taps and ray casts find by its world box.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        protected Collider2D()
        {
            Physics2D.Add(this);
        }

        /// <summary>
        /// The axis-aligned world box around the shape (flat in z, at the object's depth).
        /// </summary>
        public abstract Bounds bounds { get; }
    }

    /// <summary>
    /// A rectangle of the given size around the offset, in the object's own space.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2 _offset = Vector2.zero;

        [SerializeField]
        private Vector2 _size = Vector2.one;

        public Vector2 offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public Vector2 size
        {
            get { return _size; }
            set { _size = value; }
        }

        public override Bounds bounds
        {
            get { return ColliderMaths.WorldBox(transform, _offset, new Vector3(_size.x, _size.y, 0f)); }
        }
    }

    /// <summary>
    /// A circle of the given radius around the offset; the radius grows with the larger of the
    /// object's x and y scale.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2 _offset = Vector2.zero;

        [SerializeField]
        private float _radius = 0.5f;

        public Vector2 offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public float radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float r = _radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
                return new Bounds(transform.TransformPoint(_offset), new Vector3(2f * r, 2f * r, 0f));
            }
        }
    }

    /// <summary>
    /// A polygon through the given points (a unit square by default) moved by the offset.
    /// </summary>
    public class PolygonCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2 _offset = Vector2.zero;

        [SerializeField]
        private Vector2[] _points =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        public Vector2 offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public Vector2[] points
        {
            get { return (Vector2[]) (_points ?? new Vector2[0]).Clone(); }
            set { _points = value != null ? (Vector2[]) value.Clone() : new Vector2[0]; }
        }

        public override Bounds bounds
        {
            get
            {
                if (_points == null || _points.Length == 0)
                {
                    return new Bounds(transform.TransformPoint(_offset), Vector3.zero);
                }

                var box = new Bounds(transform.TransformPoint(_offset + _points[0]), Vector3.zero);
                for (int i = 1; i < _points.Length; i++)
                {
                    box.Encapsulate(transform.TransformPoint(_offset + _points[i]));
                }

                return box;
            }
        }
    }
}
