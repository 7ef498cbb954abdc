// Stand-in for UnityEngine.UI.Image: holds its sprite and fill amount; draws nothing.
namespace UnityEngine.UI
{
    /// <summary>
    /// A UI image: the sprite shown and how much of it is filled (0..1).
    /// </summary>
    public class Image : Graphic
    {
        [SerializeField]
        private Sprite _sprite;

        [SerializeField]
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}
