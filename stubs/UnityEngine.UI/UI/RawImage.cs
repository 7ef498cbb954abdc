// Stand-in for UnityEngine.UI.RawImage: holds the texture it would show; draws nothing.
namespace UnityEngine.UI
{
    /// <summary>
    /// A UI image showing a whole texture (e.g. a screenshot).
    /// </summary>
    public class RawImage : Graphic
    {
        [SerializeField]
        private Texture _texture;

        public Texture texture
        {
            get { return _texture; }
            set { _texture = value; }
        }
    }
}
