// Stand-in for UnityEngine.Renderer and MeshRenderer: the materials (a per-renderer copy made on
// first access, as Unity does), the sorting layer and order, and the world bounds; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Something that would be drawn. It keeps the state the code reads back and draws nothing.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        private Material[] _materials = new Material[0];

        [SerializeField]
        private string _sortingLayerName = "Default";

        [SerializeField]
        private int _sortingOrder;

        private Material[] _instances;

        /// <summary>
        /// The first material, copied for this renderer on first access; a renderer without
        /// materials gets a default one.
        /// </summary>
        public Material material
        {
            get { return Instances()[0]; }
        }

        /// <summary>
        /// A new array holding this renderer's own copies of its materials.
        /// </summary>
        public Material[] materials
        {
            get { return (Material[]) Instances().Clone(); }
        }

        public string sortingLayerName
        {
            get { return _sortingLayerName; }
            set { _sortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return _sortingOrder; }
            set { _sortingOrder = value; }
        }

        /// <summary>
        /// The axis-aligned world box around what would be drawn: a SpriteRenderer measures its
        /// sprite; other renderers measure as a point at their transform.
        /// </summary>
        public Bounds bounds
        {
            get { return WorldBox(transform, LocalSize()); }
        }

        /// <summary>
        /// The size of what is drawn in the object's own space, centred on it.
        /// </summary>
        internal virtual Vector3 LocalSize()
        {
            return Vector3.zero;
        }

        private Material[] Instances()
        {
            if (_instances != null)
            {
                return _instances;
            }

            var shared = _materials ?? new Material[0];
            if (shared.Length == 0)
            {
                _instances = new[] {new Material {name = "Default-Material (Instance)"}};
                return _instances;
            }

            _instances = new Material[shared.Length];
            for (int i = 0; i < shared.Length; i++)
            {
                var copy = shared[i] != null ? new Material(shared[i]) : new Material();
                copy.name = (shared[i] != null ? shared[i].name : "Default-Material") + " (Instance)";
                _instances[i] = copy;
            }

            return _instances;
        }

        /// <summary>
        /// The world box around a local box of this size centred on the transform: its eight
        /// corners taken through position, rotation and lossy scale.
        /// </summary>
        private static Bounds WorldBox(Transform t, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Vector3 first = t.TransformPoint(-half);
            var box = new Bounds(first, Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                box.Encapsulate(t.TransformPoint(corner));
            }

            return box;
        }
    }

    /// <summary>
    /// Draws a mesh (a tower block); nothing more than a Renderer here.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }
}
