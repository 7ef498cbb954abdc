// Stand-in for UnityEngine.Rigidbody: a body that the stand-in physics (PhysicsWorld) moves under
// gravity each fixed step unless it is kinematic.
namespace UnityEngine
{
    /// <summary>
    /// A body moved by the physics step: a non-kinematic body falls under gravity, moves by
    /// its velocity and comes to rest on the boxes below it; a kinematic one is moved only by code
    /// and tweens.
    /// </summary>
    [DisallowMultipleComponent]
    public class Rigidbody : Component
    {
        [SerializeField]
        private bool _isKinematic;

        [SerializeField]
        private bool _useGravity = true;

        private Vector3 _velocity;

        public Rigidbody()
        {
            PhysicsWorld.Add(this);
        }

        /// <summary>World units per second.</summary>
        public Vector3 velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        public bool isKinematic
        {
            get { return _isKinematic; }
            set { _isKinematic = value; }
        }

        public bool useGravity
        {
            get { return _useGravity; }
            set { _useGravity = value; }
        }
    }
}
