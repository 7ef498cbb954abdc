// Stand-in for UnityEngine.UI's layout components (LayoutElement, the layout groups) and
// LayoutRebuilder: they hold their settings for the code to read; children are not arranged.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Size hints for a layout group; -1 means unset, as in Unity.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private float _minWidth = -1f;

        [SerializeField]
        private float _minHeight = -1f;

        [SerializeField]
        private float _preferredWidth = -1f;

        [SerializeField]
        private float _preferredHeight = -1f;

        public virtual float minWidth
        {
            get { return _minWidth; }
            set { _minWidth = value; }
        }

        public virtual float minHeight
        {
            get { return _minHeight; }
            set { _minHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return _preferredWidth; }
            set { _preferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return _preferredHeight; }
            set { _preferredHeight = value; }
        }
    }

    /// <summary>
    /// Base of the layout groups: the padding inside the rect.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        private RectOffset _padding = new RectOffset();

        public RectOffset padding
        {
            get { return _padding; }
        }
    }

    /// <summary>
    /// A row or column: the gap between children.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private float _spacing;

        public float spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }
    }

    /// <summary>A row of children.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>A column of children.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// A grid: the size of each cell and the gaps between cells.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField]
        private Vector2 _cellSize = new Vector2(100f, 100f);

        [SerializeField]
        private Vector2 _spacing = Vector2.zero;

        public Vector2 cellSize
        {
            get { return _cellSize; }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }
    }

    /// <summary>
    /// Unity's layout pass. Nothing is arranged here, so a rebuild has nothing to do.
    /// </summary>
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
