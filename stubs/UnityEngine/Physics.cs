// Stand-in for Unity's physics (UnityEngine): collider bounds, ray and sphere queries on them, and
// rigidbodies moved by their velocity. No collision solving: the host delivers contacts with
// SendMessage. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public bool Contains(Vector3 point)
        {
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            return new Vector3(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider == null ? null : collider.transform; } }

    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];

        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        bool isEnabled = true;
        public bool isTrigger;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>The axis-aligned box around a box of the given centre and size in this transform.</summary>
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 e = Vector3.Scale(size * 0.5f, Abs(transform.lossyScale));
            Quaternion q = transform.rotation;
            Vector3 ax = q * new Vector3(e.x, 0, 0);
            Vector3 ay = q * new Vector3(0, e.y, 0);
            Vector3 az = q * new Vector3(0, 0, e.z);
            Vector3 extents = Abs(ax) + Abs(ay) + Abs(az);
            return new Bounds(transform.TransformPoint(center), extents * 2f);
        }

        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return WorldBox(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        public override Bounds bounds { get { return WorldBox(center, Vector3.one * radius * 2f); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>
        /// The capsule always stands along local Y; a Unity capsule can lie along any local axis
        /// through its direction setting.
        /// </summary>
        public override Bounds bounds { get { return WorldBox(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f)); } }
    }

    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// isGrounded and velocity are plain writable fields here, set by whoever assigns them; in
        /// Unity both are read-only and come from Move.
        /// </summary>
        public bool isGrounded;
        public Vector3 velocity;

        public override Bounds bounds { get { return WorldBox(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f)); } }
    }

    public class Rigidbody : Component
    {
        Vector3 velocityValue;
        bool kinematic;

        // As in Unity, a kinematic body has no velocity: turning kinematic drops it, and a
        // velocity set meanwhile is not applied.
        public Vector3 velocity { get { return velocityValue; } set { if (!kinematic) { velocityValue = value; } } }

        public bool isKinematic { get { return kinematic; } set { kinematic = value; if (value) { velocityValue = Vector3.zero; } } }
        public float drag;
        public float mass = 1f;
        public bool freezeRotation;

        public void AddForce(Vector3 force)
        {
            velocity += force / mass * Time.fixedDeltaTime;
        }

        /// <summary>
        /// The rotation is set at once; Unity applies it during the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion q) { transform.rotation = q; }

        /// <summary>
        /// Gravity is never added, Physics.gravity included, so a body only keeps its velocity less
        /// drag; in Unity a body with useGravity set is pulled by gravity every step.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) { return; }
            velocity *= Mathf.Clamp01(1f - drag * dt);
            transform.position += velocity * dt;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static void Step(float dt)
        {
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (Rigidbody rb in go.components.OfType<Rigidbody>()) { rb.Step(dt); }
            }
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Engine.LiveObjects().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled);
        }

        /// <summary>
        /// The nearest hit on the enabled colliders' bounds within the distance and layer mask. A ray
        /// that starts inside a collider does not hit it.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                if (b.Contains(origin)) { continue; }
                if (Intersect(b, origin, dir, out float distance, out Vector3 normal) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = origin + dir * distance, normal = normal };
                }
            }
            return found;
        }

        static bool Intersect(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.MaxValue;
            normal = Vector3.zero;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis], lo = b.min[axis], hi = b.max[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) { return false; }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) { return false; }
            }
            distance = tMin;
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }
    }
}
