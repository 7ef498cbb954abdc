using System;
using System.Linq;
using DG.Tweening;
using Enums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Класс бесконечного скроллинга
    ///
    /// Description ru:
    /// Предназначен для менюшек, где выпадают вкладки бесконечно в одну и в другую сторону(влево и вправо).
    /// Выбранная вкладка может прилипать к точке(на данный момент фиксированный центр экрана), указанной пользователем
    /// 
    /// Result Hierarchy
    /// ContentContainer
    /// |-1_tw_holder
    /// |----Element0
    /// |----Element1
    /// |----Element2
    /// |----Element3
    /// |----Element4
    /// |-2_tw_holder
    /// |----Element3
    /// |-3_tw_holder
    /// |----Element2
    /// |-4_tw_holder
    /// |----Element1
    /// |-5_tw_holder
    /// |----Element0
    ///  
    /// tw_holder - это логический аналог View для ScrollRect компонента, при скроллинге перемещаются именно ОНИ,
    /// а элементы внутри них - это своего рода ПЕРЕПРИКРЕПЛЯЕМЫЕ карочки описание которых хранится в элементах
    /// </summary>
    public class InfinityScroller : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Receives the new selected node index after the centre card changes.
        /// </summary>
        public delegate void ScrollChanged(int nextIndex);

        /// <summary>
        /// ElementIndex относительно сортированного массива ElementArray
        /// </summary>
        /// <param name="index"></param>
        public delegate void ElementRevealed(int index);

        /// <summary>
        /// Элемент шаблон, по которому будут создаваться остальные карточки
        /// </summary>
        public GameObject ElementPrefab;

        /// <summary>
        /// Область обрезки (маска)
        /// </summary>
        public RectTransform Viewport;

        /// <summary>
        /// Контент, который обрезается (маской)
        /// </summary>
        public RectTransform Content;

        public Scrollbar Scrollbar;

        [Space]
        [Header("Layout")]
        [Tooltip("Количество элементов на экране")]
        public int ElementsOnScreenCount = 5;

        [Tooltip("Ширина элемента")]
        public float ElementWidth = 250;

        [Tooltip("Расстояние между элементами")]
        public float Spacing = 50;

        [Header("Sensivity")]
        public float Sensivity = 1f;

        [Header("Snap")]
        [Tooltip("Центрировать текущий выбранный элемент")]
        public bool SnapToCenter = true;

        [Tooltip("Длительность анимации перемещения к центру")]
        public float TransitionTime = 0.3f;

        [Tooltip("Тип анимации перемещения")]
        public Ease TransitionCurve = Ease.OutQuint;

        [Header("Inertia")]
        [Tooltip("Перемещать скролл по инерции после того как пользователь отпустит палец")]
        public bool Inertia = true;

        [Tooltip("Коэффициент уменьшения скорости. При 0.5 скорость уменьшается в 2 раза каждую секунду")]
        [Range(0, 1)]
        public float DecelerationRate = 0.135f;

        /// <summary>
        /// Элементы контента
        /// </summary>
        protected RectTransform _canvas;
        protected RectTransform _transform;
        protected RectTransform[] _elements;

        /// <summary>
        /// Обертки для перемещаемых элементов - для бесшовной анимации
        /// Массивы ниже, это перетасованные массивы _elements и _nodes
        /// </summary>
        protected RectTransform[] _nodes;
        protected int[] _sortElements;
        protected int[] _sortNodes;
        protected float _speed;

        protected Direction _dragDirection;
        protected bool _drag;
        private float _leftBorder;
        private float _rightBorder;

        private Tween _snapTween;
        protected bool _inertia;
        private int _sideNodesCount;

        /// <summary>
        /// Изменился текущий отображаемых на экране - перезаполнить значениями данные
        /// </summary>
        public event ScrollChanged OnScrollChanged;

        /// <summary>
        /// Элемент вошел в зону
        /// Можно записать имя элемента и указать в вызванном методе для какого элемента будет выполняться OnRevealed с соответствующей логикой
        /// </summary>
        public event ElementRevealed OnElementRevealed;

        protected override void Awake() {
            base.Awake();
            _elements = new RectTransform[0];
            _nodes = new RectTransform[0];
            _transform = GetComponent<RectTransform>();
            _canvas = _transform.root.gameObject.GetComponent<RectTransform>();
        }

        protected override void Start() {
            base.Start();
        }

        /// <summary>
        /// The node in the middle slot of _sortNodes is the selected one; _sideNodesCount is
        /// also the middle index of the 2n+1 nodes.
        /// </summary>
        public int SelectedIndex => _sortNodes[_sideNodesCount];

        /// <summary>
        /// Runs only while dragging or coasting. During a drag each frame applies just the latest
        /// drag delta and then clears it, so a frame without a drag event does not move the scroll.
        /// </summary>
        protected virtual void LateUpdate() {
            if (!_drag && !_inertia) {
                return;
            }

            var prevSelectedNode = SelectedIndex;
            MoveScroll(_speed);

            if (_drag) {
                _speed = 0;
            }
            else if (_inertia) {
                // The factor is raised to the power of the frame time so the slowdown is per
                // second, not per frame. With a rate of 0.135, speed falls to 13.5% after one
                // second.
                _speed *= Mathf.Pow(DecelerationRate, Time.unscaledDeltaTime);

                // Below one UI unit per frame the coasting stops and the optional snap takes over.
                if (Mathf.Abs(_speed) < 1) {
                    _speed = 0;
                    _inertia = false;

                    if (SnapToCenter) {
                        MoveToCenter();
                    }
                }
            }

            if (prevSelectedNode != SelectedIndex && OnScrollChanged != null) {
                OnScrollChanged(SelectedIndex);
            }
        }


        /// <summary>
        /// Перемещение ВСЕХ элементов на deltaX
        /// С проверкой границ зоны viewport
        /// Сложные вычисления при входе элемента в зону невидимости
        /// Срабатывает событие OnElementRevealed
        /// </summary>
        /// <param name="deltaX"></param>
        private void MoveScroll(float deltaX) {
            // A node that passes one border is moved to the other end, keeping its overshoot. Its
            // card is swapped at the same time, so the strip looks endless with only a few node
            // objects.
            for (var i = 0; i < _sortNodes.Length; i++) {
                var node = _nodes[i];
                var x = node.anchoredPosition.x + deltaX;

                if (_dragDirection == Direction.Left) {
                    if (x < _leftBorder) {
                        var distBetween = _leftBorder - x;
                        x = _rightBorder - ElementWidth - distBetween;
                        // The card leaving on the left is detached. Both index rings are then
                        // rotated, and the next card in order is attached to the node that is now
                        // last.
                        DetachElement(_sortElements[0]);
                        ShiftLeft(_sortNodes);
                        ShiftLeft(_sortElements);
                        AttachElement(_sortNodes[_sortNodes.Length - 1], _sortElements[_sortNodes.Length - 1]);

                        if (OnElementRevealed != null) {
                            OnElementRevealed(_sortElements[_sortNodes.Length - 1]);
                        }
                    }
                }
                else if (_dragDirection == Direction.Right) {
                    // The right check compares against _rightBorder - ElementWidth, but the
                    // overshoot is measured from _rightBorder itself.
                    if (x > _rightBorder - ElementWidth) {
                        var distBetween = x - _rightBorder;
                        x = _leftBorder + ElementWidth + distBetween;
                        DetachElement(_sortElements[_sortNodes.Length - 1]);
                        ShiftRight(_sortNodes);
                        ShiftRight(_sortElements);
                        AttachElement(_sortNodes[0], _sortElements[0]);

                        if (OnElementRevealed != null) {
                            OnElementRevealed(_sortElements[0]);
                        }
                    }
                }

                node.anchoredPosition = new Vector2(x, node.anchoredPosition.y);
            }

            UpdateScrollbar();
            UpdateAfterMove();
        }

        /// <summary>
        /// Converts the selected element's index plus its offset from the centre into a 0..1
        /// position across all elements. A single element makes the divisor zero.
        /// </summary>
        private void UpdateScrollbar() {
            if (Scrollbar != null) {
                var targetIndex = _sortElements[_sideNodesCount];
                var distBetween = Content.rect.center.x - _nodes[SelectedIndex].anchoredPosition.x;
                var totalX = (ElementWidth + Spacing) * targetIndex + distBetween;
                totalX /= (ElementWidth + Spacing) * (_elements.Length - 1);
                Scrollbar.value = Mathf.Clamp(totalX, 0, 1);
            }
        }

        /// <summary>
        /// Hook for subclasses, called after every scroll move and after SetSelected.
        /// </summary>
        protected virtual void UpdateAfterMove() {
        }

        /// <summary>
        /// Прилипаем к центральному (то есть текущему) элементу
        /// Возвращает Tween, чтобы можно было его слушать
        /// </summary>
        /// <returns></returns>
        public Tween MoveToCenter() {
            return MoveToCenter(SelectedIndex);
        }

        public Tween MoveToCenter(Predicate<RectTransform> match) {
            var index = Array.FindIndex(_nodes, match);

            if (index >= 0) {
                return MoveToCenter(index);
            }

            Debug.LogError("Scroll element not founded");
            return null;
        }

        /// <summary>
        /// Прилипаем к конкретному Transform-Node (rectTransform).
        /// Обычно он находится в указанном месте и значения ниже меняются только из-за бесшовного прикрепления
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <returns></returns>
        public Tween MoveToCenter(int nodeIndex) {
            // Each tween step is fed through MoveScroll as a delta, so wrap-around and reveal
            // events work during the snap just as they do in a drag.
            _inertia = false;
            var toX = Content.rect.center.x;
            var currentX = _nodes[nodeIndex].anchoredPosition.x;

            _snapTween = DOTween.To(() => currentX, (value) => {
                    var deltaX = value - currentX;
                    // The direction must be set before MoveScroll, because the border checks only
                    // test the side being moved toward.
                    _dragDirection = deltaX <= 0 ? Direction.Left : Direction.Right;
                    var prevSelectedNode = SelectedIndex;
                    MoveScroll(deltaX);
                    currentX = value;
                    // A snap that wraps a node changes the selection too, as a drag does.
                    if (prevSelectedNode != SelectedIndex && OnScrollChanged != null) {
                        OnScrollChanged(SelectedIndex);
                    }
                }, toX, TransitionTime)
                .SetEase(TransitionCurve);

            return _snapTween;
        }

        public void OnBeginDrag(PointerEventData eventData) {
            // A drag cancels a running snap without completing it, so the card stays where the
            // finger grabbed it.
            if (_snapTween != null && _snapTween.IsPlaying()) {
                _snapTween.Kill(false);
            }

            _drag = true;
        }

        public void OnDrag(PointerEventData eventData) {
            // Pointer deltas are in screen pixels and are scaled to canvas units, so the card
            // follows the finger at any resolution.
            var delta = ScreenToUiPos(eventData.delta.x);
            _speed = delta * Sensivity;
            //DEFINE DRAG DIRECTION
            _dragDirection = _speed <= 0 ? Direction.Left : Direction.Right;
        }

        public void OnEndDrag(PointerEventData eventData) {
            _drag = false;

            if (Inertia) {
                // The last drag delta becomes the starting coasting speed.
                var delta = ScreenToUiPos(eventData.delta.x);
                _speed = delta * Sensivity;
                _inertia = true;
            }
            else if (SnapToCenter) {
                MoveToCenter();
            }
        }

        /// <summary>
        /// Генерация карточек ContentLayout'а
        /// </summary>
        public virtual void InitFromChildrens() {
            // Builds n = ceil(ElementsOnScreenCount / 2) per side and 2n+1 nodes. Example: 5 on
            // screen gives n = 3 and 7 nodes. The content needs at least that many children, since
            // AttachElement indexes cards by node index.
            _sideNodesCount = Mathf.CeilToInt(ElementsOnScreenCount / 2f);
            var nodesCount = (_sideNodesCount * 2) + 1;

            _elements = new RectTransform[Content.childCount];
            _sortElements = new int[Content.childCount];

            _nodes = new RectTransform[nodesCount];
            _sortNodes = new int[nodesCount];

            //Инициализация элементов описания карточки (которые приакрепляем) - отдельно скорее всего это шаблоны
            for (var i = 0; i < Content.childCount; i++) {
                var element = Content.GetChild(i).GetComponent<RectTransform>();
                // Cards are anchored bottom-centre and hidden until attached, so each one sits at
                // the node's origin.
                element.anchorMin = new Vector2(0.5f, 0.0f);
                element.anchorMax = new Vector2(0.5f, 0.0f);

                element.gameObject.SetActive(false);
                _elements[i] = element;
                _sortElements[i] = i;
            }

            //Инициализация карточек (реальных отображаемых на экране в виде prefab-черных плашек для карточек)
            for (var nodeIndex = 0; nodeIndex < nodesCount; nodeIndex++) {
                var nodeBg = Instantiate(ElementPrefab);
                _nodes[nodeIndex] = nodeBg.GetComponent<RectTransform>();
                _nodes[nodeIndex].SetParent(Content);
                _nodes[nodeIndex].pivot = new Vector2(0.5f, 0.0f);
                _nodes[nodeIndex].sizeDelta = new Vector2(ElementWidth, Content.rect.height);
                // Node i is placed at slot i - n from the content centre, so the middle node
                // starts centred.
                _nodes[nodeIndex].anchoredPosition = new Vector2(GetPosOfNode(nodeIndex), 0);
                _nodes[nodeIndex].transform.localScale = Vector3.one;

                AttachElement(nodeIndex, nodeIndex);
                _sortNodes[nodeIndex] = nodeIndex;

                if (OnElementRevealed != null) {
                    OnElementRevealed(nodeIndex);
                }
            }

            // Nodes wrap one slot beyond the first and last slot positions. The half-width offsets
            // measure from card edges, since the node pivot is centred on x.
            _leftBorder = (-(ElementWidth + Spacing)) - ElementWidth / 2;
            _rightBorder = ElementWidth * _nodes.Length + Spacing * (_nodes.Length - 1) - ElementWidth / 2;

            if (OnScrollChanged != null) {
                OnScrollChanged(_sideNodesCount);
            }

            if (Scrollbar != null) {
                var scrollerSize = (ElementWidth + Spacing) / Scrollbar.GetComponent<RectTransform>().rect.width;
                // Caps the handle size at 0.05.
                Scrollbar.size = Mathf.Min(scrollerSize, 0.05f);
            }
        }

        public void SetSelected(Predicate<RectTransform> match) {
            var index = Array.FindIndex(_elements, match);

            if (index >= 0) {
                SetSelected(index);
            }
            else {
                Debug.LogError("Scroll element not founded");
            }
        }

        /// <summary>
        /// Rebuilds the strip around elementIndex without animation. It stops any snap, drag or
        /// coasting, lays out the nodes fresh, and puts the element in the middle node.
        /// </summary>
        public void SetSelected(int elementIndex) {
            if (_snapTween != null && _snapTween.IsPlaying()) {
                _snapTween.Kill(false);
            }

            _speed = 0;
            _drag = false;
            _inertia = false;

            Debug.Log("Selected index: " + elementIndex);
            // Starts n cards earlier and wraps around. Example: 10 cards, n = 3, select 1 gives a
            // first card of 8, so the nodes show 8, 9, 0, 1, 2, 3, 4. This wraps only once, so it
            // assumes at least n cards.
            var fixedElementIndex = elementIndex - _sideNodesCount;

            if (fixedElementIndex < 0) {
                fixedElementIndex += _elements.Length;
            }

            for (var i = 0; i < _nodes.Length; i++) {
                // Only the first _nodes.Length entries of the ring are attached, so only those
                // need detaching.
                DetachElement(_sortElements[i]);
            }

            for (var nodeIndex = 0; nodeIndex < _nodes.Length; nodeIndex++) {
                var index = fixedElementIndex + nodeIndex;

                if (index >= _elements.Length) {
                    index -= _elements.Length;
                }

                AttachElement(nodeIndex, index);
                _nodes[nodeIndex].anchoredPosition = new Vector2(GetPosOfNode(nodeIndex), 0f);
                _sortNodes[nodeIndex] = nodeIndex;

                if (OnElementRevealed != null) {
                    OnElementRevealed(index);
                }
            }

            // Rewrites the element ring to start at the new first card, keeping it in step with
            // the node order.
            var counter = fixedElementIndex;

            for (var i = 0; i < _sortElements.Length; i++) {
                _sortElements[i] = counter;
                counter++;

                if (counter == _sortElements.Length) {
                    counter = 0;
                }
            }

            if (OnScrollChanged != null) {
                OnScrollChanged(_sideNodesCount);
            }

            UpdateScrollbar();
            UpdateAfterMove();
        }

        /// <summary>
        /// Прикрепление элемента (карточку) элементом наполнения
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <param name="elementIndex"></param>
        private void AttachElement(int nodeIndex, int elementIndex) {
            _elements[elementIndex].gameObject.SetActive(true);
            _elements[elementIndex].SetParent(_nodes[nodeIndex]);
            _elements[elementIndex].anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Открепление элемента = выключение отображения контента и делаем дочерним корневого элемента
        /// </summary>
        /// <param name="elementIndex"></param>
        private void DetachElement(int elementIndex) {
            // Detached cards are parked under the scroller itself, so they stay out of the node
            // hierarchy while inactive.
            _elements[elementIndex].SetParent(_transform);
            _elements[elementIndex].gameObject.SetActive(false);
        }

        private float ScreenToUiPos(float x) {
            return (x / Screen.width) * _canvas.rect.width;
        }

        /// <summary>
        /// Вычельной позиции Элемента из конечной позиции центра контента
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private float GetPosOfNode(int i) {
            var fixedNodeIndex = i - _sideNodesCount;
            return (ElementWidth + Spacing) * fixedNodeIndex + (Content.rect.width / 2);
        }

        /// <summary>
        /// Both shifts rotate each stored index by one with wrap-around, changing values rather
        /// than positions in the array.
        /// </summary>
        private void ShiftLeft(int[] array) {
            for (var i = 0; i < array.Length; i++) {
                array[i]++;

                if (array[i] == array.Length) {
                    array[i] = 0;
                }
            }
        }

        private void ShiftRight(int[] array) {
            for (var i = 0; i < array.Length; i++) {
                array[i]--;

                if (array[i] == -1) {
                    array[i] = array.Length - 1;
                }
            }
        }

        public T GetSelected<T>() where T : MonoBehaviour {
            return _elements[_sortElements[_sideNodesCount]].gameObject.GetComponent<T>();
        }

        public GameObject GetSelected() {
            return _elements[_sortElements[_sideNodesCount]].gameObject;
        }

        public T GetElementByIndex<T>(int index) where T : MonoBehaviour {
            return _elements[index].gameObject.GetComponent<T>();
        }

        public GameObject GetGoByIndex(int index) {
            return _elements[index].gameObject;
        }
    }
}
