// Stand-in for DOTween's sprite module (DG.Tweening, DOTweenModuleSprite): shortcut tweens on
// SpriteRenderer. Each tween's target is the renderer it was called on.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Shortcut tweens on SpriteRenderer.
    /// </summary>
    public static class DOTweenModuleSprite
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return new ValueTweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, Lerp.Color);
        }

        /// <summary>Fades the colour's alpha only.</summary>
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, Lerp.Float);
        }
    }
}
