using DG.Tweening;
using UnityEngine;
using Utils;

namespace Tutorials
{
    /// <summary>
    /// A tooltip window of a tutorial. Show fades it in; its close button calls Hide, which fades it
    /// out and removes the tutorial that holds it.
    /// </summary>
    public class TutorialPopup : MonoBehaviour
    {
        public float FadeTime = 0.3f;

        private CanvasGroup _canvasGroup;

        private CanvasGroup Group
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        public void Show()
        {
            Group.alpha = 0f;
            gameObject.SetActive(true);
            TweenHelper.FadeIn(Group, FadeTime, Ease.InSine);
        }

        /// <summary>
        /// Button handler of the popup's close button.
        /// </summary>
        public void Hide()
        {
            var tutorial = GetComponentInParent<AbstractTutorial>();
            var target = tutorial != null ? tutorial.gameObject : gameObject;

            TweenHelper.FadeOut(Group, false, FadeTime, Ease.InSine).OnComplete(() =>
            {
                Destroy(target);
            });
        }
    }
}
