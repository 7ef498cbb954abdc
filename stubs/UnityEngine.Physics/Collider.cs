// Stand-in for UnityEngine.Collider and BoxCollider: axis-aligned world boxes that the stand-in
// physics tests bodies against.
namespace UnityEngine
{
    /// <summary>
    /// A shape that bodies rest on. It belongs to the Rigidbody on its object or on the nearest
    /// parent; without one it is static.
    /// </summary>
    public abstract class Collider : Component
    {
        protected Collider()
        {
            PhysicsWorld.Add(this);
        }

        /// <summary>
        /// The axis-aligned world box around the shape.
        /// </summary>
        public Bounds bounds
        {
            get { return ColliderMaths.WorldBox(transform, LocalCenter(), LocalSize()); }
        }

        internal abstract Vector3 LocalCenter();

        internal abstract Vector3 LocalSize();
    }

    /// <summary>
    /// A box of the given size around the given centre, in the object's own space; its world box
    /// follows the transform's position, rotation and lossy scale.
    /// </summary>
    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 _center = Vector3.zero;

        [SerializeField]
        private Vector3 _size = Vector3.one;

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        internal override Vector3 LocalCenter()
        {
            return _center;
        }

        internal override Vector3 LocalSize()
        {
            return _size;
        }
    }

    /// <summary>
    /// Box maths shared by the 3D and 2D colliders.
    /// </summary>
    internal static class ColliderMaths
    {
        /// <summary>
        /// The world box around a local box taken through the transform's position, rotation and
        /// lossy scale (the box around the turned box when it is rotated).
        /// </summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Quaternion rotation = t.rotation;
            Vector3 scale = t.lossyScale;
            Vector3 worldCenter = t.position + rotation * Vector3.Scale(scale, center);
            Vector3 half = Vector3.Scale(scale, size * 0.5f);
            half = new Vector3(System.Math.Abs(half.x), System.Math.Abs(half.y), System.Math.Abs(half.z));
            if (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f)
            {
                return new Bounds(worldCenter, half * 2f);
            }

            Vector3 x = rotation * new Vector3(half.x, 0f, 0f);
            Vector3 y = rotation * new Vector3(0f, half.y, 0f);
            Vector3 z = rotation * new Vector3(0f, 0f, half.z);
            var extents = new Vector3(
                System.Math.Abs(x.x) + System.Math.Abs(y.x) + System.Math.Abs(z.x),
                System.Math.Abs(x.y) + System.Math.Abs(y.y) + System.Math.Abs(z.y),
                System.Math.Abs(x.z) + System.Math.Abs(y.z) + System.Math.Abs(z.z));
            return new Bounds(worldCenter, extents * 2f);
        }

        /// <summary>
        /// True for a component on an active object of the live world (not a prefab asset).
        /// </summary>
        internal static bool IsLive(Component c)
        {
            return !c.Destroyed && c.gameObject != null && !c.gameObject.IsAsset && c.gameObject.activeInHierarchy;
        }
    }
}
