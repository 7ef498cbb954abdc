/*
 * Spins the object each frame by Speed degrees per second, scaled by Time.deltaTime.
 */
using UnityEngine;

namespace Utils
{
    [RequireComponent(typeof(RectTransform))]
    public class AlwaysRotate : MonoBehaviour
    {
        public Vector3 Speed = new Vector3(0, 0, 20);
        public bool Clockwise = true;

        void Update()
        {
            // Clockwise subtracts the step, so the default Speed turns Z by -20 degrees per
            // second.
            Vector3 eulerAngles = Clockwise ? transform.rotation.eulerAngles - Speed * Time.deltaTime : transform.rotation.eulerAngles + Speed * Time.deltaTime;

            transform.rotation = Quaternion.Euler(eulerAngles);
        }
    }
}
