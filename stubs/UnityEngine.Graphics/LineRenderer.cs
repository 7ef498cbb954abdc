// Stand-in for UnityEngine.LineRenderer: keeps its points and colours; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// A polyline through a list of points, kept and not drawn.
    /// </summary>
    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] _positions = new Vector3[0];

        [SerializeField]
        private Color _startColor = Color.white;

        [SerializeField]
        private Color _endColor = Color.white;

        public Color startColor
        {
            get { return _startColor; }
            set { _startColor = value; }
        }

        public Color endColor
        {
            get { return _endColor; }
            set { _endColor = value; }
        }

        /// <summary>
        /// The number of points; growing keeps the existing ones and adds points at the origin.
        /// </summary>
        public int positionCount
        {
            get { return _positions != null ? _positions.Length : 0; }
            set
            {
                var resized = _positions ?? new Vector3[0];
                System.Array.Resize(ref resized, Mathf.Max(0, value));
                _positions = resized;
            }
        }

        /// <summary>
        /// Sets the first positionCount points from the array (as many as both hold).
        /// </summary>
        public void SetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, positionCount);
            for (int i = 0; i < n; i++)
            {
                _positions[i] = positions[i];
            }
        }
    }
}
