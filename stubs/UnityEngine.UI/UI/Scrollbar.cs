// Stand-in for UnityEngine.UI.Scrollbar: holds the handle's position and size (each 0..1).
namespace UnityEngine.UI
{
    /// <summary>
    /// A scrollbar: where the handle is along the bar and how much of the bar it covers.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [SerializeField]
        private float _value;

        [SerializeField]
        private float _size = 0.2f;

        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float value
        {
            get { return _value; }
            set { _value = Mathf.Clamp01(value); }
        }

        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float size
        {
            get { return _size; }
            set { _size = Mathf.Clamp01(value); }
        }
    }
}
