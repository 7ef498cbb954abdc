// Stand-in for UnityEngine.UI.Graphic: the base of the UI's visible parts. It keeps its colour;
// nothing is drawn and no mesh is rebuilt.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Something the UI would draw (image, text): holds its tint for the code (and tweens) to read.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        public RectTransform rectTransform
        {
            get { return (RectTransform) transform; }
        }
    }
}
