/*
 * Implements horizontal paging over a ScrollRect whose content uses a GridLayoutGroup. The content
 * is re-anchored so the current cell's centre sits at the viewport centre, and drags move it
 * directly instead of through ScrollRect's own physics. During a drag, OnScrollMove updates the
 * index as the content moves. After release, LateUpdate coasts with decaying speed along the same
 * path, then OnInteriaComplete picks the final index and tweens to it with DOTween. Index changes
 * raise OnScrollChanged, and the CanvasGroup blocks raycasts while a tween plays.
 */
namespace UI
{
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Also expects a GridLayoutGroup on the ScrollRect content, which every position and index
    /// calculation reads.
    /// </summary>
    [RequireComponent(typeof(ScrollRect), typeof(CanvasGroup))]
    public class SnapScroller : 
        UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        #region Inspector

        [Tooltip("На какой элемент переместить экран после загрузки")]
        public int StartIndex;
        /// <summary>
        /// Lower and upper bounds for the drag multiplier computed in GetScrollDelta; the default
        /// (1, 1) leaves drags unscaled.
        /// </summary>
        [Tooltip("Минимальная и максимальная чувствительность")]
        public Vector2 ScrollSensitivity = Vector2.one;
        [Tooltip("Коэффициент ускорения скорости скроллинга")]
        public float ScrollAcceleration = 1f;
        /// <summary>
        /// Speed is multiplied by this every frame. With 0.9 and a release speed of 20, it falls to
        /// or below an InertiaMinValue of 1 after 29 frames, having coasted roughly 170 UI units.
        /// </summary>
        [Tooltip("Коэффициент инерции, чем больше тем плавнее останавливается")]
        [Range(0f, 1f)]
        public float InertiaDeceleration = 0.9f;
        [Tooltip("Критерий остановки скроллинга по инерции, чем больше, тем более резкой будет остановка")]
        public float InertiaMinValue = 1f;

        /// <summary>
        /// Percent of a cell width a drag must exceed before the live index moves.
        /// DragEndDeadzonePercent is the threshold used when settling after release, so by default
        /// a release past a quarter cell still snaps on.
        /// </summary>
        [Space]
        [Range(0f, 100f)]
        public float DragDeadzonePercent = 60f;
        [Range(0f, 100f)]
        public float DragEndDeadzonePercent = 25f;

        [Space]
        [Tooltip("Длительность анимации перемещения на следующий элемент в момент остановки скроллинга")]
        public float TransitionTime = 0.3f;
        [Tooltip("Тип анимации перемещения")]
        public Ease TransitionCurve = Ease.OutSine;

        [Space, Tooltip("Скроллить на кликнутый элемент")]
        public bool ScrollToElementOnClick;

        #endregion

        public delegate void ScrollChanged(int prevIndex, int nextIndex);

        public event ScrollChanged OnScrollChanged;

        /// <summary>
        /// Counts only objects added through AddElement, while the scroll range uses
        /// _elementsCount, which ResetGrid takes from every child of the content.
        /// </summary>
        public int ElementsCount { get { return _elements.Count; } }
        public int CurrentIndex { get { return _currentIndex; } }
        public RectTransform ScrollArea { get { return _content; } }

        private ScrollRect _scrollRect;
        private RectTransform _content;
        private GridLayoutGroup _layout;
        private CanvasGroup _group;

        private int _elementsCount;
        private bool _drag;
        private int _currentIndex;
        /// <summary>
        /// Every index calculation counts steps from here; it stays -1 until the first drag.
        /// </summary>
        private int _dragStartIndex;
        private float _startScrollPosition;

        private bool _inertia;
        /// <summary>
        /// Last pointer movement per event in UI units, decayed each frame after release.
        /// </summary>
        private float _inertiaSpeed;
        /// <summary>
        /// Carries on the accumulated drag offset while coasting, so coasting and dragging share
        /// OnScrollMove.
        /// </summary>
        private float _inertiaDelta;

        private float _contentWidth;
        /// <summary>
        /// Content width divided by element count, so spacing and padding are spread across cells;
        /// this is the step size for index changes.
        /// </summary>
        private float _elementWidth;

        private List<GameObject> _elements;

        protected override void Awake()
        {
            Init();
            ResetGrid();
        }

        private void Init()
        {
            _dragStartIndex = -1;
            _scrollRect = GetComponent<ScrollRect>();
            _content = _scrollRect.content;
            _layout = _content.GetComponent<GridLayoutGroup>();
            _group = GetComponent<CanvasGroup>();
            _elements = new List<GameObject>();

            if (_layout == null)
            {
                Debug.LogError("Need Grid Layout on ScrollRect content");
                return;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_group != null)
            {
                _group.blocksRaycasts = true;
            }
        }

        protected override void Start()
        {
            // Places the content instantly; the tween that follows has no distance to cover.
            var posX = GetPositionX(_currentIndex);
            _content.anchoredPosition = new Vector2(posX, 0);
            ScrollToPositionX(posX);
        }

        private void LateUpdate()
        {
            if (!_drag)
            {
                if (_inertia)
                {
                    _inertiaSpeed *= InertiaDeceleration;

                    if (Mathf.Abs(_inertiaSpeed) <= InertiaMinValue)
                    {
                        OnInteriaComplete(_inertiaDelta);
                    }
                    else
                    {
                        // Pointer delta is positive when moving right while the scroll delta grows
                        // when moving left, so subtracting the speed keeps the content moving the
                        // same way.
                        _inertiaDelta -= _inertiaSpeed;
                        OnScrollMove(_inertiaDelta);

                        // Stops coasting once the unclamped index passes either end instead of
                        // running on past the first or last cell.
                        if (MoveTooFar(_inertiaDelta))
                        {
                            OnInteriaComplete(_inertiaDelta);
                        }
                    }
                }
            }
        }

        #region handlers

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!ScrollToElementOnClick || _drag)
            {
                return;
            }

            // hovered lists every object under the pointer; only objects registered through
            // AddElement trigger a scroll.
            foreach (var go in eventData.hovered)
            {
                if (_elements.Contains(go))
                {
                    ScrollToElement(go);
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragStartIndex = _currentIndex;
            _startScrollPosition = _content.anchoredPosition.x;
            _drag = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Measured from the press position each time, not accumulated per event.
            var delta = GetScrollDelta(eventData);
            OnScrollMove(delta);

            // Dragging beyond an end cancels the drag: clearing pointerDrag stops further drag
            // events, and OnEndDrag is called directly so coasting then settles on a valid index.
            if (MoveTooFar(delta))
            {
                eventData.pointerDrag = null;
                OnEndDrag(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            var delta = GetScrollDelta(eventData);

            _inertia = true;
            _drag = false;
            // The pointer's last movement becomes the starting speed, so a quick flick coasts
            // further than a slow release.
            _inertiaSpeed = ScreenToUiPos(eventData.delta.x);
            _inertiaDelta = delta;
        }

        #endregion

        private void OnScrollMove(float deltaX)
        {
            var index = GetIndexByDelta(deltaX, DragDeadzonePercent);

            if (index != _currentIndex)
            {
                var prevIndex = _currentIndex;
                _currentIndex = index;
                if (OnScrollChanged != null)
                {
                    OnScrollChanged(prevIndex, _currentIndex);
                }
            }

            // A positive delta means the pointer moved left, so the content moves left to reveal
            // higher indices.
            var posX = _startScrollPosition - deltaX;
            _content.anchoredPosition = new Vector2(posX, 0);
        }

        private int GetIndexByDelta(float deltaX, float deadzone, bool withClamp = true)
        {
            var index = _dragStartIndex;
            var deadzonePx = _layout.cellSize.x * deadzone / 100;

            if (Mathf.Abs(deltaX) > deadzonePx)
            {
                // With cell width 200, a 60 percent deadzone (120 px), element width 220 and a
                // delta of 350, steps = floor(230 / 220) + 1 = 2, so the index moves two cells
                // from the drag start.
                var steps = Mathf.FloorToInt((Mathf.Abs(deltaX) - deadzonePx) / _elementWidth) + 1;

                if (deltaX >= 0)
                {
                    index += steps;
                }
                else
                {
                    index -= steps;
                }
            }

            if (withClamp)
            {
                index = Mathf.Clamp(index, 0, _elementsCount - 1);
            }

            return index;
        }

        private float GetScrollDelta(PointerEventData eventData)
        {
            // Positive when the pointer is left of where it was pressed.
            var deltaX = eventData.pressPosition.x - eventData.position.x;
            var deltaUIX = ScreenToUiPos(deltaX);
            // The multiplier grows with drag length in element widths. With ScrollSensitivity (1,
            // 3) and ScrollAcceleration 1, a 440-unit drag over 220-unit elements gives 2 and
            // becomes 880; short drags stay at the lower bound.
            var scrollAccel = Mathf.Abs(deltaUIX) / (_elementWidth * ScrollAcceleration);

            scrollAccel = Mathf.Clamp(scrollAccel, ScrollSensitivity.x, ScrollSensitivity.y);
            deltaUIX = deltaUIX * scrollAccel;
            return deltaUIX;
        }

        private float ScreenToUiPos(float x)
        {
            // For example, 108 px on a 1080-px-wide screen with a 720-unit viewport becomes 72
            // units.
            return x / Screen.width * _scrollRect.viewport.rect.width;
        }

        private void OnInteriaComplete(float deltaX)
        {
            _inertia = false;

            // Settles with the end deadzone, so by default the final snap can land one cell
            // further than the live index did.
            var index = GetIndexByDelta(deltaX, DragEndDeadzonePercent);

            if (index != _currentIndex)
            {
                var prevIndex = _currentIndex;
                _currentIndex = index;
                if (OnScrollChanged != null)
                {
                    OnScrollChanged(prevIndex, _currentIndex);
                }
            }

            var posX = GetPositionX(_currentIndex);
            ScrollToPositionX(posX);
        }

        private bool MoveTooFar(float deltaX)
        {
            var index = GetIndexByDelta(deltaX, DragDeadzonePercent, false);
            // Unclamped, so an index outside 0 to _elementsCount - 1 means the offset passed an
            // end.
            return index < 0 || index >= _elementsCount;
        }

        private float CalcContentWidth()
        {
            // For example, 5 cells of 200 with spacing 20 and horizontal padding 20 give 1000 + 80
            // + 20 = 1100.
            return (_layout.cellSize.x * _elementsCount) + (_layout.spacing.x * (_elementsCount - 1)) +
                   _layout.padding.horizontal;
        }

        private float GetPositionX(int index)
        {
            // With the pivot at the content's left edge and its anchor at the viewport's
            // horizontal centre, this x centres the cell there. Cell 200, spacing 20, left padding
            // 10 and index 2 give -(440 + 100 + 10) = -550.
            return -((_layout.cellSize.x + _layout.spacing.x) * index + _layout.cellSize.x / 2 + _layout.padding.left);
        }

        private void ScrollToPositionX(float posX)
        {
            var from = _content.anchoredPosition.x;

            // Raycasts are blocked while the tween runs, so clicks and drags cannot start
            // mid-animation. OnKill restores them if the tween ends early.
            DOTween.To(() => { return from; },
                value => { _content.anchoredPosition = new Vector2(value, 0); },
                posX, TransitionTime)
                .SetEase(TransitionCurve)
                .OnStart(() => { _group.blocksRaycasts = false; })
                .OnComplete(() => { _group.blocksRaycasts = true; })
                .OnKill(() => { _group.blocksRaycasts = true; });
        }

        public void ScrollToElement(int index)
        {
            if (index == _currentIndex)
            {
                return;
            }

            var posX = GetPositionX(index);
            ScrollToPositionX(posX);

            var prevIndex = _currentIndex;
            _currentIndex = index;

            if (OnScrollChanged != null)
            {
                OnScrollChanged(prevIndex, _currentIndex);
            }
        }

        public void ScrollToElement(GameObject element)
        {
            // Objects not added through AddElement give -1 and are ignored.
            var index = _elements.IndexOf(element);

            if (index == -1)
            {
                return;
            }

            ScrollToElement(index);
        }

        public GameObject GetElementByIndex(int index)
        {
            if (index < 0 || index >= _elements.Count)
            {
                return null;
            }

            return _elements[index];
        }

        private void ResetGrid()
        {
            // Taken from the content's children, including any present before AddElement was used;
            // every rebuild also returns to StartIndex.
            _elementsCount = _content.childCount;
            _currentIndex = StartIndex;
            // ScrollRect's own inertia and clamping are switched off so only this component
            // positions the content.
            _scrollRect.inertia = false;
            _scrollRect.movementType = ScrollRect.MovementType.Unrestricted;

            // Anchors x at the viewport centre and stretches y; GetPositionX relies on the
            // left-edge pivot.
            _content.anchorMin = new Vector2(0.5f, 0);
            _content.anchorMax = new Vector2(0.5f, 1);
            _content.pivot = new Vector2(0, 0.5f);

            _contentWidth = CalcContentWidth();
            _elementWidth = _contentWidth / _elementsCount;
            _content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _contentWidth);
            ScrollToPositionX(GetPositionX(_currentIndex));
        }

        public void Clear()
        {
            _elementsCount = 0;

            // Lets Clear run before Awake has initialised the component.
            if (_layout == null || _elements == null)
            {
                Init();
            }

            // DestroyImmediate removes children at once, so ResetGrid already reads a childCount
            // of zero. Iterating backwards keeps the remaining child indices valid.
            for (var i = _layout.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(_layout.transform.GetChild(i).gameObject);
            }

            _elements.Clear();
            ResetGrid();
        }

        public void AddElement(GameObject go)
        {
            _elementsCount++;
            go.transform.SetParent(_layout.transform);
            // SetParent keeps world scale by default, so local scale is reset to match the grid.
            go.transform.localScale = Vector3.one;
            _elements.Add(go);
            ResetGrid();
        }
    }
}
