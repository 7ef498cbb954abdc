// Stand-in for UnityEngine.SpriteRenderer: the sprite and its tint, bounds from the sprite's rect at
// 100 pixels per unit; draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Shows a sprite. Its bounds are the sprite's rect at 100 pixels per unit, centred on the
    /// transform and taken through its rotation and lossy scale.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        private const float PixelsPerUnit = 100f;

        [SerializeField]
        private Sprite _sprite;

        [SerializeField]
        private Color _color = Color.white;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        internal override Vector3 LocalSize()
        {
            if (_sprite == null)
            {
                return Vector3.zero;
            }

            Rect r = _sprite.rect;
            return new Vector3(r.width / PixelsPerUnit, r.height / PixelsPerUnit, 0f);
        }
    }
}
