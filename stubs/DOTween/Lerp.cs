// Stand-in for DOTween (DG.Tweening): the unclamped interpolations the tweens use (eases such as
// InOutBounce stay in 0..1, but a value is never clamped, as in DOTween).
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Value at an eased fraction between a start and an end.
    /// </summary>
    internal static class Lerp
    {
        internal static float Float(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Vector2 Vector2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        internal static Vector3 Vector3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        internal static Color Color(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>
        /// Euler angles turning the short way round on each axis (DOTween's RotateMode.Fast).
        /// </summary>
        internal static Vector3 Euler(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + DeltaAngle(a.x, b.x) * t, a.y + DeltaAngle(a.y, b.y) * t, a.z + DeltaAngle(a.z, b.z) * t);
        }

        /// <summary>
        /// A punch: the value leaves the start towards start + punch and swings back and forth
        /// around the start with a shrinking swing, ending on the start. The swings past the
        /// start on the far side are scaled by elasticity (0: none, 1: as far as the punch).
        /// </summary>
        internal static Func<Vector3, Vector3, float, Vector3> Punch(float duration, int vibrato, float elasticity)
        {
            int halfSwings = Math.Max(2, (int) (vibrato * duration));
            float back = Mathf.Clamp01(elasticity);
            return (start, punch, t) =>
            {
                float wave = (float) Math.Sin(t * Math.PI * halfSwings);
                if (wave < 0f)
                {
                    wave *= back;
                }

                float s = wave * (1f - t);
                return new Vector3(start.x + punch.x * s, start.y + punch.y * s, start.z + punch.z * s);
            };
        }

        /// <summary>
        /// A straight-line path from the start through each point at an even speed.
        /// </summary>
        internal static Func<Vector3, Vector3, float, Vector3> LinearPath(Vector3[] points)
        {
            var waypoints = (Vector3[]) points.Clone();
            return (start, unused, t) =>
            {
                var all = new Vector3[waypoints.Length + 1];
                all[0] = start;
                Array.Copy(waypoints, 0, all, 1, waypoints.Length);
                float total = 0f;
                for (int i = 1; i < all.Length; i++)
                {
                    total += UnityEngine.Vector3.Distance(all[i - 1], all[i]);
                }

                if (total <= 0f)
                {
                    return all[all.Length - 1];
                }

                float along = total * t;
                for (int i = 1; i < all.Length; i++)
                {
                    float length = UnityEngine.Vector3.Distance(all[i - 1], all[i]);
                    if (along <= length || i == all.Length - 1)
                    {
                        return Vector3(all[i - 1], all[i], length > 0f ? along / length : 1f);
                    }

                    along -= length;
                }

                return all[all.Length - 1];
            };
        }

        private static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f)
            {
                d -= 360f;
            }
            else if (d < -180f)
            {
                d += 360f;
            }

            return d;
        }
    }
}
