// Stand-in for UnityEngine.CanvasGroup: holds the group's alpha and input flags; nothing is drawn
// or hit-tested through it.
namespace UnityEngine
{
    /// <summary>
    /// Alpha and input switches for a UI subtree. The values are kept for the code to read back.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float _alpha = 1f;

        [SerializeField]
        private bool _interactable = true;

        [SerializeField]
        private bool _blocksRaycasts = true;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return _blocksRaycasts; }
            set { _blocksRaycasts = value; }
        }
    }
}
