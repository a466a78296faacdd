// Stand-in for the Unity engine (UnityEngine.Physics, Collider, BoxCollider, CapsuleCollider, Rigidbody, RigidbodyConstraints,
// Collision, ContactPoint, Ray, RaycastHit): a plain physics over the colliders' world bounds (axis-aligned boxes).
// Rays and sphere queries test those bounds. Once per frame, in the FixedUpdate phase, rigidbodies move by their velocity
// (gravity and added forces included), overlapping pairs get OnTriggerEnter/Exit or OnCollisionEnter/Exit, and a solid contact
// pushes a moving body out and stops its motion into the surface.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2); // every layer but Ignore Raycast
        /// <summary>
        /// Gravity is fixed here, while Unity exposes Physics.gravity as a public property that can
        /// be set.
        /// </summary>
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static readonly Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>(); // value: is a trigger contact
        static int steppedFrame = -1;

        // ---- Queries ----
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers);

        // Every collider hit, nearest first. As in Unity, a collider the ray starts inside is not hit.
        static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (StrictlyInside(c.bounds, ray.origin)) continue;
                // Rays and sphere queries test only each collider's axis-aligned world box. A
                // rotated box, or a capsule where it does not fill its box, is hit where Unity,
                // which tests the real shape, would miss it.
                if (IntersectRay(c.bounds, ray, out float distance, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit(c, ray.GetPoint(distance), normal, distance));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>
        /// As with rays, the sphere is tested against the collider's world box rather than its true
        /// shape, unlike Unity.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
            => Colliders().Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius
                                      && (DefaultRaycastLayers & (1 << c.gameObject.layer)) != 0).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2) => ignoredPairs.Add(Key(collider1, collider2));
        public static void IgnoreLayerCollision(int layer1, int layer2) => ignoredLayers.Add((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        static IEnumerable<Collider> Colliders()
        {
            foreach (Component c in UnityRuntime.LiveComponents())
                if (c is Collider col && col.enabled && col.gameObject.activeInHierarchy) yield return col;
        }

        static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        // Slab test of a ray against a box; the distance along the ray and the face normal it enters through.
        static bool IntersectRay(Bounds b, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tMin = 0f, tMax = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = Axis(o, axis), da = Axis(d, axis);
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < Axis(min, axis) || oa > Axis(max, axis)) return false;
                    continue;
                }
                float t1 = (Axis(min, axis) - oa) / da, t2 = (Axis(max, axis) - oa) / da;
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = Unit(axis, sign);
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }

        static bool StrictlyInside(Bounds b, Vector3 p)
            => p.x > b.min.x && p.x < b.max.x && p.y > b.min.y && p.y < b.max.y && p.z > b.min.z && p.z < b.max.z;

        internal static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        internal static Vector3 Unit(int axis, float sign) => axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);

        // ---- Simulation (once per frame, from the first rigidbody's FixedUpdate) ----
        internal static void StepOnce()
        {
            if (steppedFrame == Time.frameCount) return;
            if (Time.frameCount < steppedFrame) ResetAll(); // the engine was reset: a new world
            steppedFrame = Time.frameCount;
            float dt = Time.deltaTime;

            foreach (Component c in UnityRuntime.LiveComponents())
                if (c is Rigidbody rb && rb.gameObject.activeInHierarchy) rb.Integrate(dt, gravity);

            Collider[] all = Colliders().ToArray();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = all.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rbB = bodies[j];
                    if (ra == null && rbB == null) continue;           // two static colliders never meet
                    if (ra != null && ReferenceEquals(ra, rbB)) continue; // parts of one body
                    Bounds ba = boxes[i], bb = boxes[j];
                    if (!ba.Intersects(bb)) continue;
                    if (ignoredPairs.Contains(Key(a, b))) continue;
                    int la = a.gameObject.layer, lb = b.gameObject.layer;
                    if (ignoredLayers.Contains((Math.Min(la, lb), Math.Max(la, lb)))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    now[Key(a, b)] = trigger;
                    // Solid pairs get OnCollisionEnter and OnCollisionExit even when neither side
                    // has a non-kinematic rigidbody, such as two kinematic bodies or a kinematic
                    // body against a static collider. Unity sends no collision messages for those
                    // pairs.
                    if (!trigger) Separate(a, ra, b, rbB, ba, bb);
                }

            foreach (var pair in now)
                if (!contacts.ContainsKey(pair.Key)) Notify(pair.Key.Item1, pair.Key.Item2, pair.Value, true);
            foreach (var pair in contacts.ToArray())
                if (!now.ContainsKey(pair.Key) && Object.IsAlive(pair.Key.Item1) && Object.IsAlive(pair.Key.Item2))
                    Notify(pair.Key.Item1, pair.Key.Item2, pair.Value, false);
            contacts.Clear();
            foreach (var pair in now) contacts[pair.Key] = pair.Value;
        }

        // The normal of the contact, pointing from b toward a: the axis of least overlap.
        static Vector3 ContactNormal(Bounds a, Bounds b)
        {
            Vector3 overlap = Vector3.Min(a.max, b.max) - Vector3.Max(a.min, b.min);
            Vector3 delta = a.center - b.center;
            int axis = overlap.x <= overlap.y && overlap.x <= overlap.z ? 0 : overlap.y <= overlap.z ? 1 : 2;
            return Unit(axis, Axis(delta, axis) >= 0f ? 1f : -1f);
        }

        static void Separate(Collider a, Rigidbody ra, Collider b, Rigidbody rb, Bounds ba, Bounds bb)
        {
            Vector3 n = ContactNormal(ba, bb);
            Vector3 overlap = Vector3.Min(ba.max, bb.max) - Vector3.Max(ba.min, bb.min);
            float depth = Math.Abs(Vector3.Dot(overlap, n));
            bool aMoves = ra != null && !ra.isKinematic, bMoves = rb != null && !rb.isKinematic;
            if (aMoves && bMoves) { ra.PushOut(n, depth * 0.5f); rb.PushOut(-n, depth * 0.5f); }
            else if (aMoves) ra.PushOut(n, depth);
            else if (bMoves) rb.PushOut(-n, depth);
        }

        static void Notify(Collider a, Collider b, bool trigger, bool enter)
        {
            if (trigger)
            {
                string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
                Messages.SendToObject(a.gameObject, message, b);
                if (a.attachedRigidbody != null && a.attachedRigidbody.gameObject != a.gameObject) Messages.SendToObject(a.attachedRigidbody.gameObject, message, b);
                Messages.SendToObject(b.gameObject, message, a);
                if (b.attachedRigidbody != null && b.attachedRigidbody.gameObject != b.gameObject) Messages.SendToObject(b.attachedRigidbody.gameObject, message, a);
            }
            else
            {
                string message = enter ? "OnCollisionEnter" : "OnCollisionExit";
                Vector3 n = ContactNormal(a.bounds, b.bounds);
                GameObject targetA = (a.attachedRigidbody != null ? a.attachedRigidbody.gameObject : a.gameObject);
                GameObject targetB = (b.attachedRigidbody != null ? b.attachedRigidbody.gameObject : b.gameObject);
                // One contact each; its normal points toward the body that receives it.
                Messages.SendToObject(targetA, message, new Collision(b, new[] { new ContactPoint(n) }));
                Messages.SendToObject(targetB, message, new Collision(a, new[] { new ContactPoint(-n) }));
            }
        }

        static void ResetAll()
        {
            ignoredPairs.Clear();
            ignoredLayers.Clear();
            contacts.Clear();
            steppedFrame = -1;
        }
    }

    public class Collider : Component
    {
        bool enabledValue = true;

        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isTrigger { get; set; }

        // The rigidbody on this object or its nearest parent.
        internal Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Bounds in the collider's own space; the world bounds enclose them as transformed by the object.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Transform t = transform;
                var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    world.Encapsulate(t.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(Vector3.zero, size);
    }

    public class CapsuleCollider : Collider
    {
        // Unity's default capsule: radius 0.5, height 2, upright.
        internal override Bounds LocalBounds => new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        Vector3 pendingForce;

        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }

        // A force acts over the next physics step.
        public void AddForce(Vector3 force) => pendingForce += force;

        /// <summary>
        /// Physics advances once per rendered frame by Time.deltaTime. Unity runs FixedUpdate and
        /// its physics step at the fixed timestep, zero or more times a frame.
        /// </summary>
        void FixedUpdate() => Physics.StepOnce();

        internal void Integrate(float dt, Vector3 gravity)
        {
            Vector3 force = pendingForce;
            pendingForce = Vector3.zero;
            if (isKinematic) return;
            Vector3 v = velocity + force / Math.Max(mass, 1e-6f) * dt;
            if (useGravity) v += gravity * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            velocity = v;
            transform.position += v * dt;
            // Rotation stops only when all three FreezeRotation flags are set, so one or two flags
            // leave every axis turning. Unity freezes each axis on its own.
            if ((constraints & RigidbodyConstraints.FreezeRotation) != RigidbodyConstraints.FreezeRotation && angularVelocity.sqrMagnitude > 0f)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity.normalized) * transform.rotation;
        }

        // Moves the body out of a solid contact along the normal and drops its motion into the surface.
        internal void PushOut(Vector3 normal, float depth)
        {
            // A contact only shifts the body and removes its inward velocity, with no friction,
            // bounce or spin, unlike Unity's solver.
            transform.position += normal * depth;
            float into = Vector3.Dot(velocity, normal);
            if (into < 0f) velocity -= normal * into;
        }
    }

    public class Collision
    {
        readonly ContactPoint[] contactPoints;

        internal Collision(Collider other, ContactPoint[] contacts)
        {
            collider = other;
            contactPoints = contacts;
        }

        // The other collider; its object.
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public ContactPoint[] contacts => contactPoints;
    }

    public struct ContactPoint
    {
        /// <summary>
        /// A contact carries only its normal, while Unity's ContactPoint also gives the point, both
        /// colliders and the separation.
        /// </summary>
        internal ContactPoint(Vector3 normal) { this.normal = normal; }
        public Vector3 normal { get; }
    }

    public struct Ray
    {
        Vector3 originValue, directionValue;

        internal Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }

        internal Vector3 origin => originValue;
        internal Vector3 direction => directionValue;
        internal Vector3 GetPoint(float distance) => originValue + directionValue * distance;
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; }
        public Vector3 point { get; }
        internal Vector3 normal { get; }
        internal float distance { get; }
        // The hit rigidbody's transform, else the collider's.
        public Transform transform => collider == null ? null : (collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform);
    }
}
