// Stand-in for DOTween's easing (DG.Tweening.Core.Easing): the standard formula of each ease the
// game uses. The game imports this namespace but calls nothing in it; the tween engine uses it.
using System;
using DG.Tweening;

namespace DG.Tweening.Core.Easing
{
    /// <summary>
    /// Maps the elapsed fraction of a tween (0..1) to the eased fraction of its change.
    /// </summary>
    internal static class EaseManager
    {
        private const float HalfPi = (float) (Math.PI / 2);

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }

            if (t >= 1f)
            {
                return 1f;
            }

            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float) Math.Cos(t * HalfPi);
                case Ease.OutSine:
                    return (float) Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float) Math.Cos(Math.PI * t) - 1f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.OutQuint:
                {
                    float u = 1f - t;
                    return 1f - u * u * u * u * u;
                }
                case Ease.InOutBounce:
                    return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * (1f + OutBounce(2f * t - 1f));
                default:
                {
                    // OutQuad, DOTween's default ease, also stands for an unset value.
                    float u = 1f - t;
                    return 1f - u * u;
                }
            }
        }

        /// <summary>
        /// Penner's bounce: a fall with three bounces of decreasing height.
        /// </summary>
        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }

            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }

            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }

            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
