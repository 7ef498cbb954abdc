using DG.Tweening;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Fades of UI groups, callable as TweenHelper.FadeIn(group) or group.FadeIn(), and the
    /// screenshot used behind the UI while the tower scene loads and for the share buttons.
    /// </summary>
    public static class TweenHelper
    {
        public const float DefaultFadeTime = 0.3f;
        public const Ease DefaultFadeEase = Ease.InSine;

        /// <summary>
        /// Activates the group and fades its alpha to 1. A group that was inactive starts from
        /// alpha 0; an active one fades from its current alpha.
        /// </summary>
        public static Tween FadeIn(this CanvasGroup canvasGroup, float time = DefaultFadeTime, Ease ease = DefaultFadeEase)
        {
            if (!canvasGroup.gameObject.activeSelf)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.gameObject.SetActive(true);
            }

            return canvasGroup.DOFade(1f, time).SetEase(ease);
        }

        /// <summary>
        /// Fades the group's alpha to 0 and, when deactivateAtEnd is set, deactivates it at the
        /// end. The deactivation is the tween's OnComplete, so a caller that sets its own
        /// OnComplete replaces it.
        /// </summary>
        public static Tween FadeOut(this CanvasGroup canvasGroup, bool deactivateAtEnd = true, float time = DefaultFadeTime, Ease ease = DefaultFadeEase)
        {
            var tween = canvasGroup.DOFade(0f, time).SetEase(ease);
            if (deactivateAtEnd)
            {
                tween.OnComplete(() =>
                {
                    // The group may have been destroyed with its scene while it faded.
                    if (canvasGroup != null)
                    {
                        canvasGroup.gameObject.SetActive(false);
                    }
                });
            }

            return tween;
        }

        /// <summary>
        /// The screen read into a texture of its size. Called after WaitForEndOfFrame, so the
        /// frame it reads is complete.
        /// </summary>
        public static Texture2D TakeScreenshoot()
        {
            var texture = new Texture2D(Screen.width, Screen.height);
            texture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
            texture.Apply();
            return texture;
        }
    }
}
