// Stand-in for UnityEngine.Camera: screen, viewport and world conversion around the camera's
// transform (orthographic); draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A view of the world. Orthographic (the game is 2D and isometric): the view is
    /// 2 * orthographicSize world units high and aspect times that wide, centred on the camera and
    /// looking along its forward axis. Screen (0, 0) is the bottom-left corner; the viewport runs
    /// from (0, 0) to (1, 1); z is the distance in front of the camera.
    /// </summary>
    [DisallowMultipleComponent]
    public class Camera : Behaviour
    {
        private static readonly List<Camera> _cameras = new List<Camera>();

        [SerializeField]
        private float _orthographicSize = 5f;

        static Camera()
        {
            EngineLoop.Resetting += () => _cameras.Clear();
        }

        public Camera()
        {
            _cameras.Add(this);
        }

        /// <summary>
        /// The first enabled camera on an active object tagged "MainCamera", else the first enabled
        /// camera on an active object; null when there is none.
        /// </summary>
        public static Camera main
        {
            get
            {
                _cameras.RemoveAll(c => c.Destroyed);
                Camera first = null;
                foreach (var c in _cameras)
                {
                    if (!c.enabled || c.gameObject == null || c.gameObject.IsAsset || !c.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    if (c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }

                    if (first == null)
                    {
                        first = c;
                    }
                }

                return first;
            }
        }

        /// <summary>Half the view's height in world units.</summary>
        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        /// <summary>Screen.width / Screen.height.</summary>
        public float aspect
        {
            get { return Screen.height > 0 ? (float) Screen.width / Screen.height : 1f; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float height = 2f * _orthographicSize;
            float width = height * aspect;
            return new Vector3(Ratio(local.x, width) + 0.5f, Ratio(local.y, height) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float height = 2f * _orthographicSize;
            float width = height * aspect;
            var local = new Vector3((position.x - 0.5f) * width, (position.y - 0.5f) * height, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(Ratio(position.x, Screen.width), Ratio(position.y, Screen.height), position.z);
        }

        private static float Ratio(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
