// Stand-in for UnityEngine.Random: real maths, only the members the game uses.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's random numbers, drawn from one shared System.Random. The int Range excludes its
    /// maximum; the float Range and value include both ends.
    /// </summary>
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();
        private static readonly object Gate = new object();

        /// <summary>A random float in [0, 1], both ends included.</summary>
        public static float value
        {
            get
            {
                int draw;
                lock (Gate)
                {
                    // Next() gives 0 .. int.MaxValue - 1, so this reaches both 0 and 1.
                    draw = Generator.Next();
                }

                return (float)(draw / (double)(int.MaxValue - 1));
            }
        }

        /// <summary>
        /// A random int from minInclusive up to but not including maxExclusive; min when the two
        /// are equal. With min above max it gives a value in (max, min].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }

            long span = Math.Abs((long)maxExclusive - minInclusive);
            long offset;
            lock (Gate)
            {
                offset = Generator.NextInt64(span);
            }

            return minInclusive < maxExclusive
                ? (int)(minInclusive + offset)
                : (int)(minInclusive - offset);
        }

        /// <summary>A random float between min and max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>A random point inside the circle of radius 1, uniform over its area.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle;
                double radius;
                lock (Gate)
                {
                    angle = Generator.NextDouble() * 2.0 * Math.PI;
                    // The square root spreads the points evenly over the area, not the radius.
                    radius = Math.Sqrt(Generator.NextDouble());
                }

                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }
}
