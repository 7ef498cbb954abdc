// Stand-in for UnityEngine.Collision: what OnCollisionEnter hears about the other side of a contact.
namespace UnityEngine
{
    /// <summary>
    /// The other side of a new contact, passed to OnCollisionEnter.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider collider, Rigidbody rigidbody, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.rigidbody = rigidbody;
            this.relativeVelocity = relativeVelocity;
        }

        /// <summary>The other collider.</summary>
        public Collider collider { get; private set; }

        /// <summary>The other body, or null for a static collider.</summary>
        public Rigidbody rigidbody { get; private set; }

        /// <summary>This side's velocity minus the other's, before the contact.</summary>
        public Vector3 relativeVelocity { get; private set; }

        /// <summary>The other body's object, else the other collider's.</summary>
        public GameObject gameObject
        {
            get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }
}
