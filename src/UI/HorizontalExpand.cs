/*
 * Spreads a HorizontalLayoutGroup's children across this RectTransform's width by setting the
 * group's spacing. Update recomputes it every frame in the editor. In play mode it recomputes only
 * after OnEnable or when the screen width changes. Layouts with fewer than two children are
 * skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(HorizontalLayoutGroup), typeof(RectTransform))]
    [ExecuteInEditMode]
    public class HorizontalExpand : MonoBehaviour
    {
        /// <summary>
        /// MinSpacing is always the lower bound, but MaxSpacing caps the spacing only when it is
        /// greater than zero.
        /// </summary>
        public float MinSpacing;

        public float MaxSpacing;

        // Screen resolution
        private Resolution _resolution;
        private HorizontalLayoutGroup _layoutGroup;
        private RectTransform _rectTransform;
        private bool _needUpdate;

        private void Awake() {
            Init();
        }

        private void OnEnable() {
            _needUpdate = true;
        }

        private void Init() {
            _layoutGroup = GetComponent<HorizontalLayoutGroup>();
            _rectTransform = GetComponent<RectTransform>();
            _resolution = Screen.currentResolution;
        }

        private void Update() {
            // With fewer than two children the divisor childCount - 1 would be zero or negative.
            if (transform.childCount < 2) {
                return;
            }

            if (_layoutGroup == null || _rectTransform == null) {
                Init();
            }

            //Layout recalculation at editing
            if (!Application.isPlaying) {
                UpdateView();
            }
            //Layout recalculation in the resolution change
            else if (_resolution.width != Screen.currentResolution.width) {
                _resolution = Screen.currentResolution;
                UpdateView();
            }
            else if (_needUpdate) {
                _needUpdate = false;
                UpdateView();
            }
        }

        private void UpdateView() {
            var elementWidth = transform.GetChild(0).GetComponent<LayoutElement>().preferredWidth;
            // All children are assumed to share the first child's LayoutElement preferred width.
            // Example: a width of 1000 with three children of 200 gives (1000 - 600) / 2 = 200
            // spacing.
            var spacing = (_rectTransform.rect.width - elementWidth * transform.childCount) / (transform.childCount - 1);
            _layoutGroup.spacing = MaxSpacing > 0
                ? Mathf.Clamp(spacing, MinSpacing, MaxSpacing)
                : Mathf.Max(spacing, MinSpacing);
        }
    }
}
