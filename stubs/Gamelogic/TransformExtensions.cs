// Stand-in for Gamelogic Extensions' Transform extension methods that the game calls.
using UnityEngine;

namespace Gamelogic.Extensions
{
    /// <summary>
    /// Moves a transform along one world axis.
    /// </summary>
    public static class TransformExtensions
    {
        public static void TranslateX(this Transform transform, float x)
        {
            transform.position += new Vector3(x, 0f, 0f);
        }

        public static void TranslateY(this Transform transform, float y)
        {
            transform.position += new Vector3(0f, y, 0f);
        }

        public static void TranslateZ(this Transform transform, float z)
        {
            transform.position += new Vector3(0f, 0f, z);
        }
    }
}
