// Stand-in for Unity: plain physics. Colliders are boxes (a mesh collider is its triangles for rays and
// its bounds otherwise), bodies move by their velocity each fixed step, rest on what is below them,
// stop at what is in their way, are pushed back out of what they turn or move into, and report collisions
// and triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics.Step moves each active, non-kinematic registered Rigidbody by gravity and velocity.
    /// It sweeps the body's first usable solid collider vertically and then horizontally, and
    /// pushes it out of overlaps. It then sends OnCollisionEnter for contacts that are new since
    /// the last step and OnTriggerEnter for new trigger overlaps. Queries and sweeps read collider
    /// boxes from the current transforms. Colliders and bodies join the shared lists through
    /// Register and leave them through Clear or, in Live and Step, once destroyed.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// <summary>
    /// Unity's combined members FreezePosition, FreezeRotation and FreezeAll are absent from this
    /// stub.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public class PhysicsMaterial : Object
    {
        public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
        public PhysicsMaterial(string name) { this.name = name; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    /// <summary>An oriented box in world space: centre, three unit axes and half extents along them.</summary>
    internal struct Box
    {
        public Vector3 center, x, y, z, half;
        public Vector3 Axis(int i) => i == 0 ? x : i == 1 ? y : z;

        public static Box Aligned(Bounds b) => new Box { center = b.center, x = Vector3.right, y = Vector3.up, z = Vector3.forward, half = b.extents };

        public static Box Of(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Vector3 s = t.lossyScale;
            return new Box
            {
                center = t.TransformPoint(localCenter),
                x = t.right, y = t.up, z = t.forward,
                half = new Vector3(Math.Abs(localSize.x * s.x), Math.Abs(localSize.y * s.y), Math.Abs(localSize.z * s.z)) * 0.5f
            };
        }

        public Bounds Bounds
        {
            get
            {
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = Axis(i) * half[i];
                    e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(center, e * 2f);
            }
        }

        /// <summary>Entry distance of a ray from outside, with the face's normal.</summary>
        public bool Ray(Vector3 o, Vector3 d, float max, out float t, out Vector3 normal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            t = 0;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                Vector3 ax = Axis(i);
                float oi = Vector3.Dot(o - center, ax), di = Vector3.Dot(d, ax), h = half[i];
                if (Math.Abs(di) < 1e-8f)
                {
                    if (Math.Abs(oi) > h) return false;
                    continue;
                }
                float tin = ((di > 0 ? -h : h) - oi) / di, tout = ((di > 0 ? h : -h) - oi) / di;
                if (tin > enter) { enter = tin; normal = di > 0 ? -ax : ax; }
                exit = Math.Min(exit, tout);
                if (enter > exit) return false;
            }
            if (enter < 0 || enter > max) return false;
            t = enter;
            return true;
        }

        /// <summary>Strictly inside: a point on the surface is not.</summary>
        public bool Contains(Vector3 p)
        {
            for (int i = 0; i < 3; i++) if (Math.Abs(Vector3.Dot(p - center, Axis(i))) >= half[i] - 1e-4f) return false;
            return true;
        }

        /// <summary>This box grown by another's extents along this box's axes (for sweeps).</summary>
        public Box Grown(Box other)
        {
            Box g = this;
            for (int i = 0; i < 3; i++)
            {
                float extra = 0;
                for (int j = 0; j < 3; j++) extra += Math.Abs(Vector3.Dot(Axis(i), other.Axis(j))) * other.half[j];
                g.half[i] += extra;
            }
            return g;
        }

        /// <summary>Separating axis test on the faces of both boxes.</summary>
        public bool Overlaps(Box b) => PushOut(b, 0, out _);

        /// <summary>When the boxes overlap: the shortest move of this box, along a face axis, that leaves it <paramref name="gap"/> clear of b.</summary>
        public bool PushOut(Box b, float gap, out Vector3 push)
        {
            push = Vector3.zero;
            float least = float.MaxValue;
            for (int k = 0; k < 6; k++)
            {
                Vector3 l = k < 3 ? Axis(k) : b.Axis(k - 3);
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += Math.Abs(Vector3.Dot(Axis(i), l)) * half[i];
                    rb += Math.Abs(Vector3.Dot(b.Axis(i), l)) * b.half[i];
                }
                float d = Vector3.Dot(b.center - center, l), depth = ra + rb - Math.Abs(d);
                if (depth < 0) return false;
                if (depth < least) { least = depth; push = l * ((d > 0 ? -1 : 1) * (depth + gap)); }
            }
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicsMaterial sharedMaterial;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        public Bounds bounds => WorldBox.Bounds;

        internal virtual Box WorldBox => Box.Of(transform, Vector3.zero, Vector3.zero);
        internal bool Usable => !destroyed && enabled && gameObject.activeInHierarchy;

        internal virtual bool RayHit(Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            if (!WorldBox.Ray(ray.origin, ray.direction, max, out float t, out Vector3 n)) return false;
            hit = new RaycastHit { collider = this, distance = t, normal = n, point = ray.GetPoint(t) };
            return true;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return Usable && RayHit(ray, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Box WorldBox => Box.Of(transform, center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override Box WorldBox
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertices.Length == 0) return base.WorldBox;
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(sharedMesh.vertices[0]), Vector3.zero);
                foreach (var v in sharedMesh.vertices) b.Encapsulate(new Bounds(m.MultiplyPoint3x4(v), Vector3.zero));
                return Box.Aligned(b);
            }
        }

        /// <summary>The nearest triangle hit (either side), the normal facing the ray.</summary>
        internal override bool RayHit(Ray ray, float max, out RaycastHit hit)
        {
            // Triangles are hit from either side here, whereas Unity's raycasts by default miss
            // the back faces of a mesh collider.
            hit = default;
            if (sharedMesh == null) return false;
            var m = transform.localToWorldMatrix;
            var tris = sharedMesh.triangles;
            float best = float.MaxValue;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(sharedMesh.vertices[tris[i]]);
                Vector3 e1 = m.MultiplyPoint3x4(sharedMesh.vertices[tris[i + 1]]) - a;
                Vector3 e2 = m.MultiplyPoint3x4(sharedMesh.vertices[tris[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) / det;
                if (v < 0 || u + v > 1) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t < 0 || t > max || t >= best) continue;
                best = t;
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                if (Vector3.Dot(n, ray.direction) > 0) n = -n;
                hit = new RaycastHit { collider = this, distance = t, normal = n, point = ray.GetPoint(t) };
            }
            return best < float.MaxValue;
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2f, radius = 0.5f;
        public Vector3 center;
        public bool isGrounded { get; private set; }

        /// <summary>An upright box around the capsule.</summary>
        internal override Box WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), h = Math.Max(height * Math.Abs(s.y), 2 * r) * 0.5f;
                return new Box { center = transform.TransformPoint(center), x = Vector3.right, y = Vector3.up, z = Vector3.forward, half = new Vector3(r, h, r) };
            }
        }

        /// <summary>Moves up or down, then sideways one axis at a time: stands on the ground, stops at walls.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // This stub uses no step offset, slope limit or skin width, and it does not slide
            // motion along what blocks it, unlike Unity's CharacterController: each axis simply
            // stops at the first solid collider.
            if (!Usable) return CollisionFlags.None;
            var flags = CollisionFlags.None;
            if (Physics.Sweep(this, new Vector3(0, motion.y, 0), out _, out _))
                flags |= motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
            if (Physics.Sweep(this, new Vector3(motion.x, 0, 0), out _, out _)) flags |= CollisionFlags.Sides;
            if (Physics.Sweep(this, new Vector3(0, 0, motion.z), out _, out _)) flags |= CollisionFlags.Sides;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Physics.Step never reads angularVelocity, so bodies here don't turn by it as they do in
        /// Unity.
        /// </summary>
        public Vector3 linearVelocity, angularVelocity;
        public bool isKinematic, useGravity = true;
        /// <summary>
        /// Step never reads constraints, so frozen axes still move here, unlike in Unity;
        /// interpolation and collisionDetectionMode are likewise only stored.
        /// </summary>
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        [NonSerialized] internal readonly HashSet<Collider> touching = new HashSet<Collider>();
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
    }

    public static class Physics
    {
        const float Skin = 0.001f, SideClearance = 0.05f;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly List<Collider> Colliders = new List<Collider>();
        static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        static readonly HashSet<(Collider, Collider)> Ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> _inTrigger = new HashSet<(Collider, Collider)>();

        internal static void Register(Component c)
        {
            if (c is Collider col) Colliders.Add(col);
            else if (c is Rigidbody body) Bodies.Add(body);
        }

        internal static void Clear()
        {
            Colliders.Clear();
            Bodies.Clear();
            Ignored.Clear();
            _inTrigger.Clear();
        }

        static Collider[] Live()
        {
            Colliders.RemoveAll(c => c.destroyed);
            return Colliders.Where(c => c.Usable).ToArray();
        }

        static bool Passes(Collider c, int layerMask, QueryTriggerInteraction query) =>
            (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query) =>
            RaycastAll(new Ray(origin, direction), maxDistance, layerMask, query);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Live())
                if (Passes(c, layerMask, query) && c.RayHit(ray, maxDistance, out var hit)) hits.Add(hit);
            // Hits are sorted by distance here, while Unity's RaycastAll returns them in no set
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, query);
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }

        /// <summary>A box swept along a direction; colliders it overlaps at the start are hit at distance 0.</summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var cast = new Box { center = center, x = orientation * Vector3.right, y = orientation * Vector3.up, z = orientation * Vector3.forward, half = halfExtents };
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Live())
            {
                if (!Passes(c, layerMask, query)) continue;
                Box grown = c.WorldBox.Grown(cast);
                // For a collider the box already overlaps at the start, this stub reports the
                // cast's centre as the point, where Unity returns the zero vector.
                if (c.WorldBox.Overlaps(cast)) hits.Add(new RaycastHit { collider = c, distance = 0, normal = -dir, point = center });
                else if (grown.Ray(center, dir, maxDistance, out float t, out Vector3 n))
                    hits.Add(new RaycastHit { collider = c, distance = t, normal = n, point = center + dir * t - Vector3.Scale(n, halfExtents) });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { Ignored.Add((a, b)); Ignored.Add((b, a)); }
            else { Ignored.Remove((a, b)); Ignored.Remove((b, a)); }
        }

        /// <summary>
        /// Empty here because every query and sweep reads transforms directly, while Unity copies
        /// transform changes into its physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        /// <summary>
        /// Moves a collider's object by <paramref name="delta"/> until the first solid collider in its way.
        /// A sideways sweep keeps clear of the floor it stands on; colliders it starts inside don't stop it.
        /// </summary>
        internal static bool Sweep(Collider self, Vector3 delta, out Collider other, out Vector3 normal)
        {
            other = null;
            normal = Vector3.zero;
            float length = delta.magnitude;
            if (length < 1e-7f) return false;
            Vector3 dir = delta / length;
            Box cast = self.WorldBox;
            bool vertical = Math.Abs(dir.y) > 0.7f;
            for (int i = 0; i < 3; i++)
            {
                bool upAxis = Math.Abs(cast.Axis(i).y) > 0.7f;
                if (upAxis != vertical) cast.half[i] = Math.Max(0.001f, cast.half[i] - SideClearance);
            }
            float best = length;
            foreach (var c in Solids(self))
            {
                Box grown = c.WorldBox.Grown(cast);
                if (grown.Contains(cast.center)) continue;
                if (grown.Ray(cast.center, dir, best, out float t, out Vector3 n)) { best = t; other = c; normal = n; }
            }
            float move = other != null ? Math.Max(0, best - Skin) : length;
            self.transform.position += dir * move;
            return other != null;
        }

        /// <summary>The solid colliders that stop <paramref name="self"/>: not triggers, not its own, not ignored.</summary>
        static IEnumerable<Collider> Solids(Collider self)
        {
            Transform root = self.attachedRigidbody != null ? self.attachedRigidbody.transform : self.transform;
            return Live().Where(c => !c.isTrigger && c != self && !c.transform.IsChildOf(root) && !Ignored.Contains((self, c)));
        }

        /// <summary>
        /// The friction and bounciness of a sharedMaterial are never applied here, and only
        /// OnCollisionEnter is sent, never Unity's OnCollisionStay or OnCollisionExit.
        /// </summary>
        internal static void Step(float dt)
        {
            Bodies.RemoveAll(b => b.destroyed);
            foreach (var body in Bodies.ToArray())
            {
                if (!body.gameObject.activeInHierarchy || body.isKinematic) continue;
                if (body.useGravity) body.linearVelocity += gravity * dt;
                var self = body.GetComponents<Collider>().FirstOrDefault(c => c.Usable && !c.isTrigger);
                if (self == null) { body.transform.position += body.linearVelocity * dt; continue; }
                Vector3 before = body.linearVelocity;
                var contacts = new Dictionary<Collider, Vector3>();
                void Stop(Collider c, Vector3 n)
                {
                    float into = Vector3.Dot(body.linearVelocity, n);
                    if (into < 0) body.linearVelocity -= n * into;
                    contacts[c] = n;
                }
                if (Sweep(self, new Vector3(0, before.y * dt, 0), out var below, out var n1))
                {
                    body.linearVelocity = new Vector3(body.linearVelocity.x, 0, body.linearVelocity.z);
                    contacts[below] = n1;
                }
                Vector3 flat = new Vector3(before.x, 0, before.z) * dt;
                if (Sweep(self, flat, out var wall, out var n2)) Stop(wall, n2);
                // Turned or moved into a solid collider: pushed back out, as contacts keep bodies out of them.
                foreach (var c in Solids(self))
                {
                    if (!self.WorldBox.PushOut(c.WorldBox, Skin, out Vector3 push)) continue;
                    self.transform.position += push;
                    Stop(c, push.normalized);
                }
                foreach (var c in contacts.Keys)
                    if (!body.touching.Contains(c)) Collide(body, self, c, contacts[c], before);
                body.touching.Clear();
                body.touching.UnionWith(contacts.Keys);
            }
            Triggers();
        }

        static void Collide(Rigidbody body, Collider self, Collider other, Vector3 normal, Vector3 velocity)
        {
            Box box = self.WorldBox;
            float reach = 0;
            for (int i = 0; i < 3; i++) reach += Math.Abs(Vector3.Dot(box.Axis(i), normal)) * box.half[i];
            var contact = new ContactPoint { normal = normal, point = box.center - normal * reach };
            SendAll(body.gameObject, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = velocity, contacts = new[] { contact } });
            SendAll(other.gameObject, "OnCollisionEnter", new Collision { collider = self, relativeVelocity = -velocity, contacts = new[] { contact } });
        }

        /// <summary>OnTriggerEnter to both sides when a body or a character controller starts overlapping a trigger.</summary>
        static void Triggers()
        {
            // Only OnTriggerEnter is sent here; Unity also sends OnTriggerStay and OnTriggerExit.
            var live = Live();
            var movers = live.Where(c => !c.isTrigger && (c is CharacterController || c.attachedRigidbody != null)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in live.Where(c => c.isTrigger))
                foreach (var mover in movers)
                {
                    if (mover.transform.IsChildOf(trigger.transform) || !trigger.WorldBox.Overlaps(mover.WorldBox)) continue;
                    now.Add((mover, trigger));
                    if (_inTrigger.Contains((mover, trigger))) continue;
                    SendAll(trigger.gameObject, "OnTriggerEnter", mover);
                    SendAll(mover.gameObject, "OnTriggerEnter", trigger);
                }
            _inTrigger = now;
        }

        static void SendAll(GameObject go, string message, object arg)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && go.activeInHierarchy) Lifecycle.Send(mb, message, arg);
        }
    }
}
