// Stand-in for IsoTools' internal maths helpers that the game calls.
using UnityEngine;

namespace IsoTools.Internal
{
    /// <summary>
    /// Vector helpers.
    /// </summary>
    public static class IsoUtils
    {
        /// <summary>Each component rounded to the nearest whole number (halves to even).</summary>
        public static Vector3 Vec3Round(Vector3 v)
        {
            return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
        }
    }
}
