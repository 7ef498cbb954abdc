// Stand-in for UnityEngine.Collider2D and BoxCollider2D: shapes whose world boxes Physics2D's ray
// casts test (the field's taps).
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
}
