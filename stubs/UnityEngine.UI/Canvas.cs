// Stand-in for UnityEngine.Canvas: a root canvas covers the screen (screen-space overlay, one UI
// unit per pixel); nothing is drawn, so forcing an update has nothing to rebuild.
namespace UnityEngine
{
    /// <summary>
    /// The root of a UI. A root canvas (one without a canvas above it) sizes its RectTransform to
    /// the screen when it wakes, as Unity places an overlay canvas: rect of the screen's size,
    /// world position at the screen's centre in pixels.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : MonoBehaviour
    {
        /// <summary>
        /// Unity rebuilds the layouts and meshes of every canvas; here nothing is drawn and the
        /// rects are always current, so there is nothing to do.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }

        private void Awake()
        {
            var parent = transform.parent;
            if (parent != null && parent.GetComponentsInParent<Canvas>(true).Length > 0)
            {
                return;
            }

            var rect = (RectTransform) transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
            rect.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }
}
