// Stand-in for UnityEngine.UI.ScrollRect: holds its content, viewport and scrolling settings,
// reports the content's position, and drags the content within its bounds; it does not coast.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scroll view. normalizedPosition follows wherever the content is placed, and
    /// onValueChanged is raised after a frame in which the content moved or resized, as in Unity.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IDragHandler
    {
        /// <summary>How the content may move past its bounds (Unity's default is Elastic).</summary>
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1
        }

        [SerializeField]
        private RectTransform _content;

        [SerializeField]
        private RectTransform _viewport;

        [SerializeField]
        private bool _horizontal = true;

        [SerializeField]
        private MovementType _movementType = MovementType.Elastic;

        [SerializeField]
        private bool _inertia = true;

        private readonly UnityEvent<Vector2> _onValueChanged = new UnityEvent<Vector2>();
        private Rect _prevContent;
        private Rect _prevView;

        public RectTransform content
        {
            get { return _content; }
        }

        public RectTransform viewport
        {
            get { return _viewport; }
        }

        public bool horizontal
        {
            get { return _horizontal; }
            set { _horizontal = value; }
        }

        public MovementType movementType
        {
            get { return _movementType; }
            set { _movementType = value; }
        }

        public bool inertia
        {
            get { return _inertia; }
            set { _inertia = value; }
        }

        public UnityEvent<Vector2> onValueChanged
        {
            get { return _onValueChanged; }
        }

        /// <summary>
        /// Where the view is over the content on each axis, 0 (left/bottom) to 1 (right/top), from
        /// the content's rect in the viewport's space; a content no larger than the view gives 0
        /// or 1, as Unity does.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get
            {
                if (_content == null)
                {
                    return Vector2.zero;
                }

                Rect view = ViewRect.rect;
                Rect contentRect = ContentInView();
                return new Vector2(Normalized(view.xMin, view.width, contentRect.xMin, contentRect.width),
                    Normalized(view.yMin, view.height, contentRect.yMin, contentRect.height));
            }
        }

        private RectTransform ViewRect
        {
            get { return _viewport != null ? _viewport : (RectTransform) transform; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Blanks made by the fill-in (children named after these fields) are laid out as
            // Unity's Scroll View lays them out: the viewport covers the scroll rect and the
            // content sits inside the viewport.
            if (IsBlank(_viewport, nameof(_viewport)))
            {
                _viewport.anchorMin = Vector2.zero;
                _viewport.anchorMax = Vector2.one;
                _viewport.sizeDelta = Vector2.zero;
                _viewport.anchoredPosition = Vector2.zero;
            }

            if (IsBlank(_content, nameof(_content)) && _viewport != null && _viewport != transform)
            {
                _content.SetParent(_viewport, false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_content != null)
            {
                _prevContent = ContentInView();
                _prevView = ViewRect.rect;
            }
        }

        private void LateUpdate()
        {
            if (_content == null)
            {
                return;
            }

            Rect contentRect = ContentInView();
            Rect view = ViewRect.rect;
            if (contentRect != _prevContent || view != _prevView)
            {
                _prevContent = contentRect;
                _prevView = view;
                _onValueChanged.Invoke(normalizedPosition);
            }
        }

        /// <summary>
        /// The content follows the finger, across where the rect scrolls horizontally and up and
        /// down, kept within its bounds: a larger content covers the view, a smaller one keeps to
        /// its top left.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (_content == null)
            {
                return;
            }

            _content.anchoredPosition += new Vector2(_horizontal ? eventData.delta.x : 0f, eventData.delta.y);
            Rect contentRect = ContentInView();
            Rect view = ViewRect.rect;
            _content.anchoredPosition += new Vector2(Mathf.Min(view.xMin - contentRect.xMin, Mathf.Max(0f, view.xMax - contentRect.xMax)),
                Mathf.Max(view.yMax - contentRect.yMax, Mathf.Min(0f, view.yMin - contentRect.yMin)));
        }

        private bool IsBlank(RectTransform rect, string fieldName)
        {
            return rect != null && rect.parent == transform && rect.name == fieldName;
        }

        /// <summary>The bounds of the content's rect in the viewport's local space.</summary>
        private Rect ContentInView()
        {
            var corners = new Vector3[4];
            _content.GetWorldCorners(corners);
            var view = ViewRect;
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (var corner in corners)
            {
                Vector3 p = view.InverseTransformPoint(corner);
                xMin = Mathf.Min(xMin, p.x);
                yMin = Mathf.Min(yMin, p.y);
                xMax = Mathf.Max(xMax, p.x);
                yMax = Mathf.Max(yMax, p.y);
            }

            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        private static float Normalized(float viewMin, float viewSize, float contentMin, float contentSize)
        {
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1f : 0f;
            }

            return (viewMin - contentMin) / (contentSize - viewSize);
        }
    }
}
