// Stand-in for the Unity engine's physics, kept plain: colliders are world axis-aligned boxes.
// CharacterController.Move stops at solid colliders; triggers and Rigidbody contacts send their messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        /// <summary>
        /// attachedRigidbody looks only on this collider's own GameObject in this stub; Unity also
        /// returns a Rigidbody found on a parent.
        /// </summary>
        public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
        internal bool Live { get { return enabled && !_destroyed && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        /// <summary>
        /// The box is scaled by lossyScale.x alone, so y and z scale are ignored; Unity scales the
        /// sphere radius by the largest absolute component of the lossy scale.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2 * transform.lossyScale.x); } }
    }

    public class ControllerColliderHit
    {
        public CharacterController controller;
        public Collider collider;
        public Vector3 point, normal, moveDirection;
        public float moveLength;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float height = 2, radius = 0.5f, stepOffset = 0.3f;
        public CollisionFlags collisionFlags { get; private set; }
        public bool isGrounded { get { return (collisionFlags & CollisionFlags.Below) != 0; } }
        public Vector3 velocity { get; private set; }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2 * s.x, Math.Max(height, radius * 2) * s.y, radius * 2 * s.z));
            }
        }

        /// <summary>
        /// Motion is resolved one axis at a time, y first and then x and z, against boxes. Any
        /// blocker on an axis cancels or shortens that axis, so there is no sliding up slopes as
        /// with Unity's capsule. OnControllerColliderHit messages go out only after the whole move.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var hits = new List<ControllerColliderHit>();
            CollisionFlags flags = CollisionFlags.None;
            Vector3 start = transform.position;
            Collider[] solids = Physics.Live().Where(c => !c.isTrigger && c != this && !c.transform.IsChildOf(transform)).ToArray();
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float delta = motion[axis];
                if (delta == 0) continue;
                Bounds b = bounds;
                Vector3 shift = Vector3.zero; shift[axis] = delta;
                Bounds moved = new Bounds(b.center + shift, b.size);
                Collider blocker = null;
                foreach (Collider c in solids)
                {
                    Bounds o = c.bounds, swept = moved;
                    swept.Encapsulate(b);
                    if (!Physics.Overlap(swept, o) || Physics.Overlap(b, o)) continue;
                    if (axis != 1 && o.max.y - b.min.y <= stepOffset && o.max.y > b.min.y)
                    {
                        transform.position += new Vector3(0, o.max.y - b.min.y + 0.001f, 0);
                        b = bounds; moved = new Bounds(b.center + shift, b.size);
                        continue;
                    }
                    float allowed = delta > 0 ? o.min[axis] - b.max[axis] : o.max[axis] - b.min[axis];
                    if (Math.Abs(allowed) < Math.Abs(delta) || Math.Sign(allowed) != Math.Sign(delta)) { delta = Math.Sign(delta) == Math.Sign(allowed) ? allowed : 0; blocker = c; }
                }
                Vector3 step = Vector3.zero; step[axis] = delta;
                transform.position += step;
                if (blocker != null)
                {
                    flags |= axis == 1 ? (motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above) : CollisionFlags.Sides;
                    Vector3 normal = Vector3.zero; normal[axis] = motion[axis] > 0 ? -1 : 1;
                    Bounds nb = bounds;
                    Vector3 point = nb.center; point[axis] = motion[axis] > 0 ? nb.max[axis] : nb.min[axis];
                    hits.Add(new ControllerColliderHit { controller = this, collider = blocker, normal = normal, point = point, moveDirection = motion.normalized, moveLength = motion.magnitude });
                }
            }
            collisionFlags = flags;
            velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            foreach (ControllerColliderHit h in hits) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
            Physics.CheckTriggers(this);
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true, isKinematic;
                public RigidbodyConstraints constraints;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public Vector3 relativeVelocity;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly List<Collider> Colliders = new List<Collider>();
        static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        const float Skin = 0.001f;

        internal static IEnumerable<Collider> Live() { return Colliders.Where(c => c.Live); }

        internal static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 a0 = a.min, a1 = a.max, b0 = b.min, b1 = b.max;
            for (int i = 0; i < 3; i++) if (a0[i] >= b1[i] - Skin || a1[i] <= b0[i] + Skin) return false;
            return true;
        }

        /// <summary>One physics step: moves rigidbodies by their velocity, then sends contact and trigger messages.</summary>
        internal static void Simulate()
        {
            float dt = Time.deltaTime;
            // Bodies move by their velocity with no collision response, so they pass through other
            // colliders, where Unity pushes them apart. Only OnCollisionEnter is sent, never
            // OnCollisionStay or OnCollisionExit as in Unity.
            foreach (Rigidbody r in Engine.Objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToArray())
            {
                if (r.isKinematic) continue;
                if (r.useGravity) r.velocity += gravity * dt;
                Vector3 v = r.velocity * dt;
                if ((r.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
                if ((r.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
                if ((r.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
                Collider own = r.GetComponent<Collider>();
                Bounds swept = own != null ? own.bounds : new Bounds();
                r.transform.position += v;
                if (own == null || !own.Live) continue;
                swept.Encapsulate(own.bounds);
                foreach (Collider c in Live().ToArray())
                {
                    if (c == own || c.transform.IsChildOf(r.transform) || own.isTrigger || c.isTrigger) continue;
                    bool overlap = Overlap(swept, c.bounds);
                    if (!Contact(own, c, overlap)) continue;
                    Vector3 n = (own.bounds.center - c.bounds.center).normalized;
                    Vector3 p = (own.bounds.center + c.bounds.center) * 0.5f;
                    var toOwn = new Collision { collider = c, contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = own, otherCollider = c } }, relativeVelocity = r.velocity };
                    var toOther = new Collision { collider = own, contacts = new[] { new ContactPoint { point = p, normal = -n, thisCollider = c, otherCollider = own } }, relativeVelocity = -r.velocity };
                    own.gameObject.SendMessage("OnCollisionEnter", toOwn, SendMessageOptions.DontRequireReceiver);
                    if (c.gameObject != null && c.Live) c.gameObject.SendMessage("OnCollisionEnter", toOther, SendMessageOptions.DontRequireReceiver);
                }
                CheckTriggers(own);
            }
            foreach (Collider c in Live().Where(c => c is CharacterController).ToArray()) CheckTriggers(c);
            _touching.RemoveWhere(p => !p.Item1.Live || !p.Item2.Live);
        }

        /// <summary>True the first time the pair overlaps; forgets the pair once it no longer does.</summary>
        static bool Contact(Collider a, Collider b, bool overlap)
        {
            if (!overlap) { _touching.Remove((a, b)); return false; }
            return _touching.Add((a, b));
        }

        /// <summary>OnTriggerEnter, to both sides, when a mover first overlaps a trigger.</summary>
        internal static void CheckTriggers(Collider mover)
        {
            // Only OnTriggerEnter is sent; Unity also sends OnTriggerStay and OnTriggerExit.
            if (!mover.Live) return;
            foreach (Collider c in Live().ToArray())
            {
                if (c == mover || !(c.isTrigger || mover.isTrigger) || c.transform.IsChildOf(mover.transform)) continue;
                if (!Contact(mover, c, Overlap(mover.bounds, c.bounds))) continue;
                mover.gameObject.SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
                if (c.Live && mover.Live) c.gameObject.SendMessage("OnTriggerEnter", mover, SendMessageOptions.DontRequireReceiver);
                if (!mover.Live) return;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { RaycastHit h; return Raycast(origin, direction, out h, distance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
        {
            RaycastHit[] all = RaycastAll(origin, direction, distance, layerMask);
            hit = all.OrderBy(h => h.distance).FirstOrDefault();
            return all.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(direction[i]) < 1e-9f) { miss = origin[i] < b.min[i] || origin[i] > b.max[i]; continue; }
                    float t1 = (b.min[i] - origin[i]) / direction[i], t2 = (b.max[i] - origin[i]) / direction[i];
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    tmax = Math.Min(tmax, t2);
                }
                if (miss || tmin > tmax || tmin < 0 || tmin > distance || axis < 0) continue;
                Vector3 normal = Vector3.zero; normal[axis] = direction[axis] > 0 ? -1 : 1;
                hits.Add(new RaycastHit { collider = c, distance = tmin, point = origin + direction * tmin, normal = normal });
            }
            return hits.ToArray();
        }
    }
}
