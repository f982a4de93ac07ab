// Stand-in for the Unity engine's physics, in its plainest form: colliders are boxes, bodies
// integrate forces, gravity and drag on the fixed step, a body rests on a collider below it, and
// entering an overlap calls OnCollisionEnter or OnTriggerEnter on both sides. Raycast and
// SphereCastAll test the same boxes. Written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Approximates Unity physics with axis-aligned world boxes: each fixed step Simulate
    /// integrates every active body, lifts non-kinematic bodies out of boxes below them, then finds
    /// newly overlapping pairs and sends only the Enter messages once all pairs are recorded;
    /// Raycast and SphereCastAll test the same boxes.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, drag = 0f, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool isKinematic, useGravity = true;
        public RigidbodyConstraints constraints;
        [NonSerialized] internal Vector3 force, torque;
        [NonSerialized] internal Vector3? movePosition;
        [NonSerialized] internal Vector3 motion;

        public void AddForce(Vector3 f) { force += f; }
        public void AddTorque(Vector3 t) { torque += t; }
        public void AddForceAtPosition(Vector3 f, Vector3 position)
        {
            force += f;
            torque += Vector3.Cross(position - transform.position, f);
        }
        public void MovePosition(Vector3 position) { movePosition = position; }
        /// <summary>
        /// Only the pending force and torque are cleared and the velocity is kept, so the body
        /// moves again on the next step, unlike Unity, which puts the body to sleep.
        /// </summary>
        public void Sleep() { force = torque = Vector3.zero; }
    }

    public class Collider : Component
    {
        bool _enabled = true;
        public bool isTrigger;
        [NonSerialized] internal int boxVersion = -1;
        [NonSerialized] internal Bounds box, boxLocal;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        /// <summary>The box in the object's own space; zero size means no box.</summary>
        internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }
        /// <summary>
        /// Wheel colliders are never live here, so they neither hold up nor push a body, unlike
        /// Unity, where a wheel collider supports and drives its body.
        /// </summary>
        internal bool Live { get { return _enabled && !destroyed && gameObject.activeInHierarchy && !(this is WheelCollider); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override Bounds LocalBox() { return new Bounds(center, size); }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds LocalBox()
        {
            // A mesh collider with no mesh gets a unit box here and so collides, where in Unity it
            // collides with nothing.
            if (sharedMesh == null) return new Bounds(Vector3.zero, Vector3.one);
            return sharedMesh.bounds;
        }
    }

    public class WheelCollider : Collider
    {
        /// <summary>
        /// Motor and brake torque are never read here, so they neither drive nor stop the body as
        /// they do in Unity.
        /// </summary>
        public float motorTorque, brakeTorque, steerAngle;
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            // The pose is the transform's own, turned by the steer angle, with no suspension
            // travel or wheel spin, unlike Unity.
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() { touching.Clear(); gravity = new Vector3(0, -9.81f, 0); boxedFrame = -1; }

        // What a query looks at: the colliders that had a box at the frame's first query, and any
        // added since, so the thousands of boxless tile colliders are passed over once a frame.
        static readonly List<Collider> boxed = new List<Collider>();
        static int boxedFrame = -1, boxedUpTo;
        static IEnumerable<Collider> Candidates()
        {
            if (boxedFrame != Time.frameCount)
            {
                boxedFrame = Time.frameCount;
                boxed.Clear();
                foreach (Collider c in Engine.colliders) if (HasBox(c)) boxed.Add(c);
                boxedUpTo = Engine.colliders.Count;
            }
            for (int i = 0; i < boxed.Count; i++) yield return boxed[i];
            for (int i = boxedUpTo; i < Engine.colliders.Count; i++) yield return Engine.colliders[i];
        }

        internal static Bounds WorldBox(Collider c)
        {
            Transform t = c.transform;
            Bounds local = c.LocalBox();
            int version = t.WorldVersion;
            if (c.boxVersion == version && c.boxLocal.center == local.center && c.boxLocal.size == local.size) return c.box;
            c.boxVersion = version;
            c.boxLocal = local;
            c.box = Box(local, t);
            return c.box;
        }

        static Bounds Box(Bounds local, Transform t)
        {
            Vector3 s = t.lossyScale;
            Vector3 ext = Vector3.Scale(local.extents, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(ext.x, 0, 0), ay = r * new Vector3(0, ext.y, 0), az = r * new Vector3(0, 0, ext.z);
            Vector3 half = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(local.center), half * 2f);
        }

        static bool HasBox(Collider c)
        {
            Vector3 size = c.LocalBox().size;
            return size.x != 0 || size.y != 0 || size.z != 0;
        }

        static bool Overlap(Bounds a, Bounds b, float margin = 0f)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x + margin && amax.x + margin >= bmin.x && amin.y <= bmax.y + margin && amax.y + margin >= bmin.y
                && amin.z <= bmax.z + margin && amax.z + margin >= bmin.z;
        }

        static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (Collider c in Candidates())
                if (HasBox(c) && c.Live) list.Add(c);
            return list;
        }

        internal static void Simulate(float dt)
        {
            List<Collider> live = LiveColliders();
            var owner = new Dictionary<Collider, Rigidbody>();
            var own = new Dictionary<Rigidbody, List<Collider>>();
            foreach (Collider c in live)
            {
                Rigidbody rb = c.attachedRigidbody;
                owner[c] = rb;
                if (rb == null) continue;
                if (!own.TryGetValue(rb, out var list)) own[rb] = list = new List<Collider>();
                list.Add(c);
            }

            var moved = new HashSet<Rigidbody>();
            foreach (Rigidbody rb in Engine.bodies.ToArray())
            {
                if (rb.destroyed || !rb.gameObject.activeInHierarchy) continue;
                Integrate(rb, dt);
                moved.Add(rb);
                if (!rb.isKinematic && own.TryGetValue(rb, out var mine)) RestOnGround(rb, mine, live, owner);
            }

            var now = new HashSet<(Collider, Collider)>();
            var pending = new List<Action>();
            foreach (var entry in own)
            {
                Rigidbody rb = entry.Key;
                if (!moved.Contains(rb)) continue;
                foreach (Collider a in entry.Value)
                {
                    Bounds ab = WorldBox(a);
                    foreach (Collider b in live)
                    {
                        Rigidbody other = owner[b];
                        if (other == rb || b == a) continue;
                        if (other != null && moved.Contains(other) && other.id < rb.id) continue;
                        if (!Overlap(ab, WorldBox(b), 0.001f)) continue;
                        bool trigger = a.isTrigger || b.isTrigger;
                        if (!trigger && rb.isKinematic && (other == null || other.isKinematic)) continue;
                        var pair = (a, b);
                        now.Add(pair);
                        // Pairs that were already touching on the last step get nothing, because
                        // this stub sends no Stay or Exit messages, which Unity does send.
                        if (touching.Contains(pair)) continue;
                        pending.Add(() => Contact(a, rb, b, other, trigger));
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
            foreach (Action contact in pending) contact();
        }

        static void Integrate(Rigidbody rb, float dt)
        {
            Transform t = rb.transform;
            Vector3 start = t.position;
            if (rb.isKinematic)
            {
                if (rb.movePosition.HasValue) t.position = rb.movePosition.Value;
            }
            else
            {
                Vector3 v = rb.velocity + rb.force / Math.Max(rb.mass, 1e-4f) * dt;
                if (rb.useGravity) v += gravity * dt;
                v *= 1f / (1f + rb.drag * dt);
                RigidbodyConstraints k = rb.constraints;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
                rb.velocity = v;

                // Torque is divided by mass here, not by an inertia tensor as in Unity.
                Vector3 w = rb.angularVelocity + rb.torque / Math.Max(rb.mass, 1e-4f) * dt;
                w *= 1f / (1f + rb.angularDrag * dt);
                if (w.magnitude > rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;
                if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
                if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
                if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
                rb.angularVelocity = w;

                Vector3 p = rb.movePosition ?? start;
                t.position = p + v * dt;
                if (w.sqrMagnitude > 0)
                    t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
            }
            rb.force = rb.torque = Vector3.zero;
            rb.movePosition = null;
            rb.motion = (t.position - start) / dt;
        }

        /// <summary>A body that sinks into the top of a solid box below it is set on that box.</summary>
        static void RestOnGround(Rigidbody rb, List<Collider> own, List<Collider> live, Dictionary<Collider, Rigidbody> owner)
        {
            float lift = 0f;
            foreach (Collider a in own)
            {
                if (a.isTrigger) continue;
                Bounds ab = WorldBox(a);
                foreach (Collider b in live)
                {
                    if (b.isTrigger || owner[b] == rb || (owner[b] != null && owner[b].transform.IsChildOf(rb.transform))) continue;
                    Bounds bb = WorldBox(b);
                    if (!Overlap(ab, bb)) continue;
                    float top = bb.max.y;
                    float depth = top - ab.min.y;
                    // Only boxes whose top is below the body's middle hold it up.
                    if (depth >= 0 && top <= ab.center.y) lift = Math.Max(lift, depth);
                }
            }
            if (lift <= 0) return;
            Transform t = rb.transform;
            // Overlaps are pushed out only upward, and only from boxes whose top is below the
            // body's middle; side or overhead overlaps between solid boxes stay, unlike Unity,
            // which separates them.
            t.position += new Vector3(0, lift, 0);
            Vector3 v = rb.velocity;
            if (v.y < 0) v.y = 0;
            // Resting contact: the ground's friction slows sliding and stops spinning.
            float keep = Math.Max(0f, 1f - 5f * Time.fixedDeltaTime);
            rb.velocity = new Vector3(v.x * keep, v.y, v.z * keep);
            rb.angularVelocity = Vector3.zero;
        }

        static void Contact(Collider a, Rigidbody ra, Collider b, Rigidbody rb, bool trigger)
        {
            Vector3 va = ra != null ? ra.motion : Vector3.zero;
            Vector3 vb = rb != null ? rb.motion : Vector3.zero;
            GameObject targetA = ra != null ? ra.gameObject : a.gameObject;
            GameObject targetB = rb != null ? rb.gameObject : b.gameObject;
            if (trigger)
            {
                Send(targetA, "OnTriggerEnter", b);
                if (targetB != targetA) Send(targetB, "OnTriggerEnter", a);
                if (a.gameObject != targetA) Send(a.gameObject, "OnTriggerEnter", b);
                if (b.gameObject != targetB && b.gameObject != targetA) Send(b.gameObject, "OnTriggerEnter", a);
            }
            else
            {
                Send(targetA, "OnCollisionEnter", new Collision { collider = b, relativeVelocity = va - vb });
                Send(targetB, "OnCollisionEnter", new Collision { collider = a, relativeVelocity = vb - va });
            }
        }

        static void Send(GameObject go, string method, object arg)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Call(mb, method, arg);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (Collider c in Candidates())
            {
                if (!HasBox(c) || !c.Live) continue;
                if (RayBox(ray, WorldBox(c), out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Every box that a sphere of the radius touches on its way along the direction.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            var ray = new Ray(origin, direction);
            foreach (Collider c in Candidates())
            {
                if (!HasBox(c) || !c.Live) continue;
                Bounds b = WorldBox(c);
                // The sphere becomes a box grown by the radius on each side, so box corners count
                // as hits where a real sphere would miss them.
                b = new Bounds(b.center, b.size + Vector3.one * (radius * 2f));
                bool inside = Contains(b, origin);
                float d = 0;
                if (inside || (RayBox(ray, b, out d) && d <= maxDistance))
                    hits.Add(new RaycastHit { collider = c, distance = inside ? 0 : d });
            }
            return hits.ToArray();
        }

        static bool Contains(Bounds b, Vector3 p)
        {
            Vector3 min = b.min, max = b.max;
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        }

        /// <summary>Slab test; a ray that starts inside a box does not hit it, as in Unity.</summary>
        static bool RayBox(Ray ray, Bounds box, out float distance)
        {
            distance = 0;
            if (Contains(box, ray.origin)) return false;
            float tmin = 0f, tmax = float.MaxValue;
            Vector3 o = ray.origin, d = ray.direction, min = box.min, max = box.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            distance = tmin;
            return true;
        }
    }
}
