// Plain stand-in for Unity physics (UnityEngine): sphere, box and capsule colliders, queries, triggers, rigidbodies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        public Bounds bounds
        {
            get
            {
                Shape(out Vector3 lo, out Vector3 hi, out float r);
                return new Bounds((lo + hi) / 2, hi - lo + Vector3.one * (2 * r));
            }
        }

        // Every shape is an axis-aligned core box (maybe a point or a vertical segment) grown by a radius.
        internal virtual void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            lo = hi = transform.position;
            r = 0;
        }

        internal Vector3 Scale()
        {
            Vector3 s = transform.LossyScale();
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            Vector3 s = Scale();
            lo = hi = transform.TransformPoint(center);
            r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            // The box stays axis-aligned and ignores rotation, unlike Unity's BoxCollider, which
            // turns with its transform.
            Vector3 s = Scale(), c = transform.TransformPoint(center);
            Vector3 half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) / 2;
            lo = c - half;
            hi = c + half;
            r = 0;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override void Shape(out Vector3 lo, out Vector3 hi, out float r)
        {
            Vector3 s = Scale(), c = transform.TransformPoint(center);
            r = radius * Math.Max(s.x, s.z);
            Vector3 half = Vector3.up * Math.Max(0, height * s.y / 2 - r);
            lo = c - half;
            hi = c + half;
        }

        /// <summary>
        /// Moves the transform with no collision and returns nothing, unlike Unity, which slides
        /// along colliders and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier, ForceMode mode)
        {
            Vector3 p = transform.position;
            float dist = Vector3.Distance(p, explosionPosition);
            if (explosionRadius > 0 && dist > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0 ? 1 - dist / explosionRadius : 1;
            Vector3 dir = (p - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            Vector3 dv = dir * (explosionForce * falloff);
            velocity += mode == ForceMode.Impulse ? dv / mass : dv;
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Live(int mask)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.InstanceID))
            {
                if (c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        static Vector3 Clamp(Vector3 p, Vector3 lo, Vector3 hi) =>
            new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));

        static float Gap(Collider c, Vector3 p)
        {
            c.Shape(out Vector3 lo, out Vector3 hi, out float r);
            return (p - Clamp(p, lo, hi)).magnitude - r;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Live(layerMask).FindAll(c => Gap(c, position) <= radius).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, 0, ray.direction, out hitInfo, maxDistance, layerMask, null);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, null);

        // Sphere tracing against each shape; a shape the cast starts inside is not hit, as in Unity.
        internal static bool Cast(Vector3 o, float radius, Vector3 dir, out RaycastHit hit, float maxDistance, int mask,
            Func<Collider, bool> skip)
        {
            hit = default;
            dir = dir.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Live(mask))
            {
                if (skip != null && skip(c))
                {
                    continue;
                }
                c.Shape(out Vector3 lo, out Vector3 hi, out float r);
                float t = 0;
                for (int i = 0; i < 4000 && t <= best && t < 1e6f; i++)
                {
                    Vector3 p = o + dir * t, core = Clamp(p, lo, hi);
                    float g = (p - core).magnitude - r - radius;
                    if (g < 1e-4f)
                    {
                        if (i > 0)
                        {
                            Vector3 back = p - dir * 0.01f, n = p - core;
                            n = (n.sqrMagnitude > 1e-8f ? n : back - Clamp(back, lo, hi)).normalized;
                            hit = new RaycastHit { point = core + n * r, normal = n, distance = t, collider = c };
                            best = t;
                            found = true;
                        }
                        break;
                    }
                    t += g;
                }
            }
            return found;
        }

        static bool Overlap(Collider a, Collider b)
        {
            a.Shape(out Vector3 alo, out Vector3 ahi, out float ar);
            b.Shape(out Vector3 blo, out Vector3 bhi, out float br);
            Vector3 gap = new Vector3(
                Math.Max(0, Math.Max(blo.x - ahi.x, alo.x - bhi.x)),
                Math.Max(0, Math.Max(blo.y - ahi.y, alo.y - bhi.y)),
                Math.Max(0, Math.Max(blo.z - ahi.z, alo.z - bhi.z)));
            return gap.magnitude <= ar + br;
        }

        internal static void Step()
        {
            foreach (Rigidbody rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.InstanceID))
            {
                if (rb.velocity != Vector3.zero)
                {
                    // Bodies only drift by their velocity here, with no gravity, drag or collision
                    // response, unlike a default Unity Rigidbody.
                    rb.transform.position += rb.velocity * Time.deltaTime;
                }
            }
            List<Collider> live = Live(~0);
            var now = new HashSet<(Collider, Collider)>();
            var events = new List<(string, Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // A trigger message goes out for any overlapping pair where one side is a
                    // trigger, with no Rigidbody needed, and OnTriggerStay is never sent. Unity
                    // also requires a Rigidbody or CharacterController on one side and sends stay
                    // messages.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
                    {
                        now.Add((a, b));
                        if (!touching.Contains((a, b)))
                        {
                            events.Add(("OnTriggerEnter", a, b));
                        }
                    }
                }
            }
            foreach ((Collider a, Collider b) in touching)
            {
                if (!now.Contains((a, b)) && live.Contains(a) && live.Contains(b))
                {
                    events.Add(("OnTriggerExit", a, b));
                }
            }
            touching = now;
            foreach ((string message, Collider a, Collider b) in events)
            {
                a.gameObject.SendMessage(message, b);
                b.gameObject.SendMessage(message, a);
            }
        }

        internal static void Reset() => touching.Clear();
    }
}
