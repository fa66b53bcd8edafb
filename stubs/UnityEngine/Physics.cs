// Part of the stand-in for the Unity engine: colliders, rigidbodies as state, raycasts against boxes and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        /// <summary>
        /// Only None and FreezeRotation are defined in this stub; Unity also has per-axis freeze
        /// flags and FreezePosition and FreezeAll.
        /// </summary>
        FreezeRotation = 112
    }

    // Nothing is simulated: gravity is a value, raycasts test boxes, and triggers report when boxes start to overlap.
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Pairs of colliders (by instance id) overlapping at the last check.
        internal static readonly HashSet<(int, int)> s_contacts = new HashSet<(int, int)>();


        // The nearest hit on an active, enabled box collider; a box that contains the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool any = false;
            foreach (Collider collider in ActiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.Intersect(origin, dir, out float distance, out Vector3 normal) && distance <= maxDistance && (!any || distance < hitInfo.distance))
                {
                    any = true;
                    hitInfo = new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, collider = collider };
                }
            }
            return any;
        }

        static List<Collider> ActiveColliders() =>
            Engine.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_components.OfType<Collider>()).Where(c => c.enabled && !c.m_destroyed).ToList();

        // Once a frame: OnTriggerEnter to both objects when a trigger box starts to overlap another collider.
        internal static void CheckTriggers()
        {
            List<Collider> colliders = ActiveColliders();
            var now = new HashSet<(int, int)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Unlike Unity, this stub needs no Rigidbody on either object for a trigger to
                    // fire. It also sends only OnTriggerEnter, never OnTriggerStay or
                    // OnTriggerExit.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject || !Collider.Overlap(a, b)) continue;
                    var key = a.m_instanceId < b.m_instanceId ? (a.m_instanceId, b.m_instanceId) : (b.m_instanceId, a.m_instanceId);
                    now.Add(key);
                    if (!s_contacts.Contains(key)) entered.Add((a, b));
                }
            }
            s_contacts.Clear();
            s_contacts.UnionWith(now);
            foreach (var (a, b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        // To the scripts on the collider's object and, if different, on its rigidbody's object; like Unity, disabled
        // scripts get it too.
        static void SendTrigger(Collider receiver, Collider other)
        {
            if (Object.IsNull(receiver) || Object.IsNull(other)) return;
            var targets = new List<GameObject> { receiver.gameObject };
            Rigidbody body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != receiver.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                if (Engine.IsLive(go))
                    foreach (Component c in go.m_components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Engine.SendMessage(mb, "OnTriggerEnter", other);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => (Rigidbody)gameObject.GetComponentInParent(typeof(Rigidbody), true);

        // The collider as a box in world space: its centre and its three half-edge vectors.
        internal abstract void WorldBox(out Vector3 center, out Vector3[] halfAxes);

        // Ray against the box in its own space (slabs); distances stay world distances.
        internal bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            WorldBox(out Vector3 center, out Vector3[] axes);
            var toLocal = new Matrix4x4(axes[0], axes[1], axes[2], new Vector4(center.x, center.y, center.z, 1f)).inverse;
            if (toLocal == Matrix4x4.zero) return false;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(direction);
            if (Math.Abs(o.x) <= 1f && Math.Abs(o.y) <= 1f && Math.Abs(o.z) <= 1f) return false;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (Math.Abs(o[i]) > 1f) return false;
                    continue;
                }
                float t1 = (-1f - o[i]) / d[i], t2 = (1f - o[i]) / d[i];
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                if (t1 > tNear) { tNear = t1; axis = i; }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0f) return false;
            distance = tNear;
            Vector3 faceAxis = Vector3.Cross(axes[(axis + 1) % 3], axes[(axis + 2) % 3]).normalized;
            normal = Vector3.Dot(faceAxis, direction) > 0f ? -faceAxis : faceAxis;
            return true;
        }

        // Separating-axis test of two (possibly sheared) boxes; touching counts as overlap.
        internal static bool Overlap(Collider a, Collider b)
        {
            a.WorldBox(out Vector3 ca, out Vector3[] A);
            b.WorldBox(out Vector3 cb, out Vector3[] B);
            Vector3 between = cb - ca;
            var tests = new List<Vector3>
            {
                Vector3.Cross(A[1], A[2]), Vector3.Cross(A[2], A[0]), Vector3.Cross(A[0], A[1]),
                Vector3.Cross(B[1], B[2]), Vector3.Cross(B[2], B[0]), Vector3.Cross(B[0], B[1]),
            };
            foreach (Vector3 u in A)
                foreach (Vector3 v in B)
                    tests.Add(Vector3.Cross(u, v));
            foreach (Vector3 axis in tests)
            {
                if (axis.sqrMagnitude < 1e-12f) continue;
                Vector3 n = axis.normalized;
                float ra = A.Sum(h => Math.Abs(Vector3.Dot(h, n))), rb = B.Sum(h => Math.Abs(Vector3.Dot(h, n)));
                if (Math.Abs(Vector3.Dot(between, n)) > ra + rb + 1e-6f) return false;
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void WorldBox(out Vector3 worldCenter, out Vector3[] halfAxes)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            worldCenter = m.MultiplyPoint3x4(center);
            halfAxes = new[]
            {
                m.MultiplyVector(new Vector3(size.x * 0.5f, 0f, 0f)),
                m.MultiplyVector(new Vector3(0f, size.y * 0.5f, 0f)),
                m.MultiplyVector(new Vector3(0f, 0f, size.z * 0.5f)),
            };
            // A flat box (one size zero) keeps a hair of thickness so it can still be hit.
            for (int i = 0; i < 3; i++)
                if (halfAxes[i].sqrMagnitude < 1e-12f)
                    halfAxes[i] = Vector3.Cross(halfAxes[(i + 1) % 3], halfAxes[(i + 2) % 3]).normalized * 1e-4f;
        }
    }

    // State only: forces change the velocities, nothing moves.
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The velocity changes at once in this stub. In Unity a force is stored and only
            // reaches the velocity at the next physics step.
            if (!isKinematic) velocity += Change(force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // The torque is divided by mass here, and constraints are ignored. Unity applies
            // torque through the body's inertia tensor.
            if (!isKinematic) angularVelocity += Change(torque, mode);
        }

        Vector3 Change(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return amount / mass;
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Acceleration: return amount * Time.fixedDeltaTime;
                default: return amount / mass * Time.fixedDeltaTime;
            }
        }
    }
}
