/*
 * Virtualizes a vertical list. The content is sized for every row, but only the rows that overlap
 * the viewport exist, spawned from LeanPool and despawned once they scroll out. Init(prefab,
 * count) must be called to build the list; Awake only resolves references and clears the content.
 * Each scroll change runs UpdateItems, which fires OnElementReveal for every newly spawned row so
 * the subscriber can fill it with the data for that index.
 */
using System;
using Lean;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ScrollOptimizer : MonoBehaviour
    {
        /// <summary>
        /// Subtracted from the content width to give each row's width.
        /// </summary>
        private const float PaddingX = 60f;
        public ScrollRect ScrollRect;
        /// <summary>
        /// The visible height is taken from the ScrollRect's own RectTransform.
        /// </summary>
        private RectTransform _viewport;
        private RectTransform _content;
        private GameObject _elementPrefab;
        private int _rowCount;
        /// <summary>
        /// One slot per row index; null means that row is not spawned now.
        /// </summary>
        private RectTransform[] _elements;

        public float RowHeight = 100f;
        public float Spacing = 20f;

        public event Action<GameObject, int> OnElementReveal;

        private void Awake()
        {
            Init();
            Clear();
        }
        
        private void Init()
        {
            if (ScrollRect == null)
            {
                ScrollRect = GetComponent<ScrollRect>();
            }
            
            _viewport = ScrollRect.GetComponent<RectTransform>();
            _content = ScrollRect.content;
        }
        
        private void Clear()
        {
            // Re-runs Init when any reference is missing, so Clear can proceed either way.
            if (ScrollRect == null || _viewport == null || _content == null)
            {
                Init();
            }

            // Walks backwards because despawning or destroying removes children and shifts the
            // indices of those after them.
            for (var i = _content.transform.childCount - 1; i >= 0; i--)
            {
                // Outside play mode, children are destroyed at once rather than returned to the
                // pool.
                if (Application.isPlaying)
                {
                    LeanPool.Despawn(_content.transform.GetChild(i).gameObject, 0);
                }
                else
                {
                    DestroyImmediate(_content.transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Call this each time the list is rebuilt; the scroll listener is added once.
        /// </summary>
        public void Init(GameObject rowPrefab, int rowCount)
        {
            _elementPrefab = rowPrefab;
            _rowCount = rowCount;
            Clear();
            // The old slots are dropped; their objects were already removed by Clear above.
            _elements = new RectTransform[_rowCount];

            //calculate content height
            var contentHeight = (RowHeight + Spacing) * _rowCount - Spacing;
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, contentHeight);
            _content.anchoredPosition = Vector2.zero;
            
            //add listener
            ScrollRect.onValueChanged.RemoveListener(UpdateItems);
            ScrollRect.onValueChanged.AddListener(UpdateItems);
            // Spawns the rows visible at the start, before any scrolling happens.
            UpdateItems(ScrollRect.normalizedPosition);
        }

        private void UpdateItems(Vector2 scrollPos)
        {
            //calculate visible bounds
            var contentPos = _content.anchoredPosition.y;
            // Scrolling moves the content up by contentPos, so in content coordinates the visible
            // band runs from -contentPos down to -contentPos minus the viewport height.
            var viewMax = -contentPos;
            var viewMin = -contentPos - _viewport.rect.size.y;

            for (var i = 0; i < _rowCount; i++)
            {
                //calculate item pos
                var itemPos = -(RowHeight * i + Spacing * i);

                // A row is hidden if its bottom is above the view top or its top is below the view
                // bottom. With contentPos 0 and a viewport of 400, row 3 (-360 to -460) is visible
                // and row 4 (top -480) is not.
                if (itemPos - RowHeight > viewMax || itemPos < viewMin)
                {
                    //item is invisible. destroy if still exist.
                    if (_elements[i] != null)
                    {
                        LeanPool.Despawn(_elements[i].gameObject, 0);
                        _elements[i] = null;
                    }
                }
                else
                {
                    //item is visible. create if it hasn't been created.
                    if (_elements[i] == null)
                    {
                        var element = AddElement(itemPos, $"element_{i}");
                        _elements[i] = element;
                        
                        // ReSharper disable once UseNullPropagation
                        if (OnElementReveal != null)
                        {
                            OnElementReveal(element.gameObject, i);    
                        }
                    }
                }
            }
        }

        private RectTransform AddElement(float posY, string goName)
        {
            var elementGo = LeanPool.Spawn(_elementPrefab);
            elementGo.name = goName;
            // The scale is reset after reparenting to the content.
            elementGo.transform.SetParent(_content);
            elementGo.transform.localScale = Vector3.one;

            var rect = elementGo.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(0, posY);
            // Rows span the content width minus the padding, at a fixed RowHeight.
            rect.sizeDelta = new Vector2(_content.sizeDelta.x - PaddingX, RowHeight);

            return rect;
        }
    }
}
