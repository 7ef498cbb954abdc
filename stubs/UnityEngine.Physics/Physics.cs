// Stand-in for the physics engine: each fixed step, non-kinematic bodies fall
// under gravity, come to rest on the axis-aligned boxes below them, and both sides of a new contact
// hear OnCollisionEnter. No more than the tower's physics mode needs (no rotation; a body whose
// centre is past the edge of the box below tips off it and falls).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The stepped world. After each FixedUpdate pass (dt = Time.fixedDeltaTime), every live
    /// non-kinematic Rigidbody, lowest first, gains gravity (if useGravity) and moves by its
    /// velocity; its box (the union of its colliders' world boxes) is tested against every other
    /// live collider. A box it came down onto (it was above the top before the move, or its centre
    /// is above the other's) holds it up: its bottom is set at the highest such top, its vertical
    /// velocity is zeroed and its horizontal velocity halved. A contact that did not exist in the
    /// previous step sends OnCollisionEnter to the scripts of both sides.
    /// </summary>
    internal static class PhysicsWorld
    {
        /// <summary>World units per second squared.</summary>
        private static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>Overlaps and gaps smaller than this share of the boxes' size do not count.</summary>
        private const float Tolerance = 1e-4f;

        /// <summary>The share of horizontal velocity a resting body keeps each step.</summary>
        private const float Friction = 0.5f;

        private static readonly List<Rigidbody> _bodies = new List<Rigidbody>();
        private static readonly List<Collider> _colliders = new List<Collider>();
        private static HashSet<long> _contacts = new HashSet<long>();

        static PhysicsWorld()
        {
            EngineLoop.PhysicsStep += Step;
            EngineLoop.Resetting += Clear;
        }

        internal static void Add(Rigidbody body)
        {
            _bodies.Add(body);
        }

        internal static void Add(Collider collider)
        {
            _colliders.Add(collider);
        }

        private static void Clear()
        {
            _bodies.Clear();
            _colliders.Clear();
            _contacts.Clear();
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            _bodies.RemoveAll(b => b.Destroyed);
            _colliders.RemoveAll(c => c.Destroyed);

            var shapes = new List<Shape>();
            var owned = new Dictionary<Rigidbody, List<Shape>>();
            foreach (var c in _colliders)
            {
                if (!ColliderMaths.IsLive(c))
                {
                    continue;
                }

                var shape = new Shape(c, c.GetComponentInParent<Rigidbody>());
                shapes.Add(shape);
                if (shape.Body != null)
                {
                    List<Shape> list;
                    if (!owned.TryGetValue(shape.Body, out list))
                    {
                        list = new List<Shape>();
                        owned[shape.Body] = list;
                    }

                    list.Add(shape);
                }
            }

            var moving = _bodies.Where(b => ColliderMaths.IsLive(b) && !b.isKinematic)
                .OrderBy(b => owned.ContainsKey(b) ? Box(owned[b]).min.y : b.transform.position.y)
                .ToList();
            var now = new HashSet<long>();
            var messages = new List<Contact>();
            foreach (var body in moving)
            {
                Vector3 v = body.velocity;
                if (body.useGravity)
                {
                    v += Gravity * dt;
                }

                List<Shape> mine;
                owned.TryGetValue(body, out mine);
                body.transform.position += v * dt;
                if (mine == null)
                {
                    body.velocity = v;
                    continue;
                }

                // The boxes were measured before the move.
                Bounds before = Box(mine);
                Refresh(mine);
                Bounds after = Box(mine);
                if (v.y > 0f)
                {
                    body.velocity = v;
                    continue;
                }

                float best = float.NegativeInfinity;
                var supports = new List<Shape>();
                foreach (var shape in shapes)
                {
                    if (shape.Body == body || !Supports(before, after, shape.Box))
                    {
                        continue;
                    }

                    supports.Add(shape);
                    best = Mathf.Max(best, shape.Box.max.y);
                }

                if (supports.Count > 0)
                {
                    body.transform.position += new Vector3(0f, best - after.min.y, 0f);
                    Refresh(mine);
                    Shape own = mine.OrderBy(m => m.Box.min.y).First();
                    foreach (var shape in supports)
                    {
                        if (shape.Box.max.y < best - Tolerance * Mathf.Max(after.size.y, shape.Box.size.y))
                        {
                            continue;
                        }

                        long key = ((long) body.GetInstanceID() << 32) | (uint) shape.Collider.GetInstanceID();
                        now.Add(key);
                        if (!_contacts.Contains(key))
                        {
                            Vector3 otherVelocity = shape.Body != null ? shape.Body.velocity : Vector3.zero;
                            messages.Add(new Contact(body, own.Collider, shape.Collider, shape.Body, v - otherVelocity));
                        }
                    }

                    v = new Vector3(v.x * Friction, 0f, v.z * Friction);
                }

                body.velocity = v;
            }

            _contacts = now;
            foreach (var m in messages)
            {
                Deliver(m);
            }
        }

        /// <summary>
        /// True when the other box holds up a body that moved from the box before to the box
        /// after: they overlap across (x and z), the body's centre is over the other (else it
        /// tips off the edge) and the body's bottom is at or below the other's top, having come
        /// from above it or standing mostly above it.
        /// </summary>
        private static bool Supports(Bounds before, Bounds after, Bounds other)
        {
            if (Overlap(after.min.x, after.max.x, other.min.x, other.max.x) <= Tolerance * Mathf.Max(after.size.x, other.size.x)
                || Overlap(after.min.z, after.max.z, other.min.z, other.max.z) <= Tolerance * Mathf.Max(after.size.z, other.size.z))
            {
                return false;
            }

            if (after.center.x < other.min.x || after.center.x > other.max.x || after.center.z < other.min.z || after.center.z > other.max.z)
            {
                return false;
            }

            float tolerance = Tolerance * Mathf.Max(after.size.y, other.size.y);
            float top = other.max.y;
            if (after.min.y >= top + tolerance)
            {
                return false;
            }

            bool cameFromAbove = before.min.y >= top - tolerance;
            bool mostlyAbove = after.max.y > other.min.y && after.center.y > other.center.y + tolerance;
            return cameFromAbove || mostlyAbove;
        }

        private static float Overlap(float minA, float maxA, float minB, float maxB)
        {
            return Mathf.Min(maxA, maxB) - Mathf.Max(minA, minB);
        }

        /// <summary>
        /// The box around a body's shapes, as last measured.
        /// </summary>
        private static Bounds Box(List<Shape> shapes)
        {
            Bounds box = shapes[0].Box;
            for (int i = 1; i < shapes.Count; i++)
            {
                box.Encapsulate(shapes[i].Box);
            }

            return box;
        }

        private static void Refresh(List<Shape> shapes)
        {
            foreach (var shape in shapes)
            {
                shape.Box = shape.Collider.bounds;
            }
        }

        /// <summary>
        /// OnCollisionEnter to the scripts of both sides (the body's object and its collider's, the
        /// other collider's object and its body's), each told about the other side. Disabled
        /// scripts hear it too, as in Unity.
        /// </summary>
        private static void Deliver(Contact m)
        {
            var forBody = new Collision(m.Other, m.OtherBody, m.RelativeVelocity);
            var forOther = new Collision(m.Own, m.Body, -m.RelativeVelocity);
            foreach (var go in Distinct(m.Body.gameObject, m.Own.gameObject))
            {
                SendTo(go, forBody);
            }

            foreach (var go in Distinct(m.Other.gameObject, m.OtherBody != null ? m.OtherBody.gameObject : null))
            {
                SendTo(go, forOther);
            }
        }

        private static IEnumerable<GameObject> Distinct(GameObject a, GameObject b)
        {
            if (a != null)
            {
                yield return a;
            }

            if (b != null && !ReferenceEquals(a, b))
            {
                yield return b;
            }
        }

        private static void SendTo(GameObject go, Collision collision)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }

            foreach (var c in go.ComponentList.ToList())
            {
                if (c is MonoBehaviour mb && !mb.Destroyed && mb.Awoken && go.activeInHierarchy)
                {
                    EngineLoop.Send(mb, "OnCollisionEnter", collision);
                }
            }
        }

        /// <summary>
        /// A live collider, the body it belongs to (or null) and its world box, measured once a
        /// step and again when its body moves.
        /// </summary>
        private sealed class Shape
        {
            internal readonly Collider Collider;
            internal readonly Rigidbody Body;
            internal Bounds Box;

            internal Shape(Collider collider, Rigidbody body)
            {
                Collider = collider;
                Body = body;
                Box = collider.bounds;
            }
        }

        private sealed class Contact
        {
            internal readonly Rigidbody Body;
            internal readonly Collider Own;
            internal readonly Collider Other;
            internal readonly Rigidbody OtherBody;
            internal readonly Vector3 RelativeVelocity;

            internal Contact(Rigidbody body, Collider own, Collider other, Rigidbody otherBody, Vector3 relativeVelocity)
            {
                Body = body;
                Own = own;
                Other = other;
                OtherBody = otherBody;
                RelativeVelocity = relativeVelocity;
            }
        }
    }
}
