// Stand-in for Unity's physics (PhysX is not rebuilt): plain bodies under gravity, spheres and
// axis-aligned boxes, trigger and collision messages, static solids that stop bodies, and the ray,
// sphere and sphere-sweep queries that the scripts make.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1, drag;
        public bool useGravity = true, isKinematic;
        public Vector3 velocity;
        Vector3 force;

        /// <summary>As ForceMode.Force: the velocity gains F / mass over each fixed step.</summary>
        public void AddForce(Vector3 f) => force = force + f;

        /// <summary>
        /// Only position and velocity change; Unity's bodies also rotate under torque and on
        /// contact, and this stub holds no state for that.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                var accel = (useGravity ? Physics.gravity : Vector3.zero) + force / mass;
                transform.position = transform.position + (velocity + accel * (dt / 2)) * dt;
                velocity = (velocity + accel * dt) * MathF.Max(0, 1 - drag * dt);
            }
            force = Vector3.zero;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Both shapes are centred exactly on the object's position, without the center offset or
        /// scale that Unity's colliders have.
        /// </summary>
        internal Vector3 Center => transform.position;
        /// <summary>The object that a hit reports: its body's, or its own without one.</summary>
        internal Transform Owner => attachedRigidbody ? attachedRigidbody.transform : transform;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    /// <summary>
    /// Always axis-aligned: unlike Unity's BoxCollider, the box does not turn with its transform's
    /// rotation.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
        internal Vector3 Min => Center - size / 2;
        internal Vector3 Max => Center + size / 2;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.Owner : null;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders(int mask = ~0, bool triggers = true) => Engine.objects
            .Where(o => o.InScene && o.activeInHierarchy && (mask & (1 << o.layer)) != 0)
            .SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled && (triggers || !c.isTrigger)).ToList();

        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var body in Engine.objects.Where(o => o.InScene && o.activeInHierarchy).SelectMany(o => o.components.OfType<Rigidbody>()).ToList())
                body.Integrate(dt);
            var all = Colliders();
            var bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if ((!ra && !rb) || ra == rb || !a.enabled || !b.enabled || !a || !b) continue;
                    if (!Overlap(a, b, out var normal, out var depth)) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        // Only OnTriggerStay is sent, once per fixed step while the two overlap;
                        // Unity also sends OnTriggerEnter and OnTriggerExit, which never come from
                        // here.
                        Report(a, "OnTriggerStay", b);
                        Report(b, "OnTriggerStay", a);
                        continue;
                    }
                    // Only a dynamic body against a collider without a body is pushed out. Two
                    // bodies, including a dynamic body against a kinematic one, pass through each
                    // other, where Unity's physics would separate them.
                    if (ra && !ra.isKinematic && !rb) PushOut(ra, normal, depth);
                    if (rb && !rb.isKinematic && !ra) PushOut(rb, -normal, depth);
                    if ((!ra || ra.isKinematic) && (!rb || rb.isKinematic)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    // Only OnCollisionEnter is sent; Unity's OnCollisionStay and OnCollisionExit
                    // are never raised.
                    Report(a, "OnCollisionEnter", new Collision { gameObject = b.Owner.gameObject });
                    Report(b, "OnCollisionEnter", new Collision { gameObject = a.Owner.gameObject });
                }
            touching = now;
        }

        static void Report(Collider c, string message, object arg)
        {
            if (!c.gameObject.InScene) return;
            Engine.SendMessage(c.gameObject, message, arg);
            var owner = c.Owner.gameObject;
            if (owner != c.gameObject) Engine.SendMessage(owner, message, arg);
        }

        static void PushOut(Rigidbody body, Vector3 normal, float depth)
        {
            body.transform.position = body.transform.position + normal * depth;
            float into = Vector3.Dot(body.velocity, normal);
            if (into < 0) body.velocity = body.velocity - normal * into;
        }

        /// <summary>Whether two colliders overlap; normal points from b to a, depth is how far.</summary>
        static bool Overlap(Collider a, Collider b, out Vector3 normal, out float depth)
        {
            if (a is BoxCollider && b is SphereCollider)
            {
                bool hit = Overlap(b, a, out normal, out depth);
                normal = -normal;
                return hit;
            }
            if (a is SphereCollider sa && b is SphereCollider sb) return Spheres(sa.Center, sa.radius, sb.Center, sb.radius, out normal, out depth);
            if (a is SphereCollider s && b is BoxCollider box) return SphereBox(s.Center, s.radius, box, out normal, out depth);
            var x = (BoxCollider)a;
            var y = (BoxCollider)b;
            normal = Vector3.zero;
            depth = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float over1 = Get(y.Max, axis) - Get(x.Min, axis), over2 = Get(x.Max, axis) - Get(y.Min, axis);
                if (over1 <= 0 || over2 <= 0) return false;
                float d = MathF.Min(over1, over2);
                if (d < depth)
                {
                    depth = d;
                    normal = Unit(axis, over1 < over2 ? 1 : -1);
                }
            }
            return true;
        }

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        static Vector3 Unit(int axis, float sign) => new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);

        static bool Spheres(Vector3 ca, float ra, Vector3 cb, float rb, out Vector3 normal, out float depth)
        {
            var diff = ca - cb;
            float d = diff.magnitude;
            normal = d > 1e-6f ? diff / d : Vector3.up;
            depth = ra + rb - d;
            return depth > 0;
        }

        static bool SphereBox(Vector3 c, float r, BoxCollider box, out Vector3 normal, out float depth)
        {
            Vector3 min = box.Min, max = box.Max;
            var closest = new Vector3(Math.Clamp(c.x, min.x, max.x), Math.Clamp(c.y, min.y, max.y), Math.Clamp(c.z, min.z, max.z));
            var diff = c - closest;
            float d = diff.magnitude;
            if (d > 1e-6f)
            {
                normal = diff / d;
                depth = r - d;
                return depth > 0;
            }
            normal = Vector3.up;
            depth = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
                foreach (var sign in new[] { -1, 1 })
                {
                    float face = sign > 0 ? Get(max, axis) - Get(c, axis) : Get(c, axis) - Get(min, axis);
                    if (face + r < depth)
                    {
                        depth = face + r;
                        normal = Unit(axis, sign);
                    }
                }
            return true;
        }

        static bool Contains(Collider c, Vector3 p, float r) => c is SphereCollider s
            ? Spheres(p, r, s.Center, s.radius, out _, out _)
            : SphereBox(p, r, (BoxCollider)c, out _, out _);

        /// <summary>Distance along the ray to the collider's surface; none from inside it, as in Unity.</summary>
        static float? Cast(Collider c, Vector3 origin, Vector3 dir)
        {
            if (c is SphereCollider s)
            {
                var oc = origin - s.Center;
                float b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - s.radius * s.radius;
                if (q <= 0 || b > 0) return null;
                float disc = b * b - q;
                return disc < 0 ? (float?)null : -b - MathF.Sqrt(disc);
            }
            var box = (BoxCollider)c;
            float tmin = float.MinValue, tmax = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Get(origin, axis), d = Get(dir, axis), lo = Get(box.Min, axis), hi = Get(box.Max, axis);
                if (MathF.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return null;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tmin = MathF.Max(tmin, MathF.Min(t1, t2));
                tmax = MathF.Min(tmax, MathF.Max(t1, t2));
            }
            return tmin > 0 && tmin <= tmax ? tmin : (float?)null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            foreach (var c in Colliders(layerMask))
            {
                var t = Cast(c, ray.origin, ray.direction);
                if (t.HasValue && t.Value <= best)
                {
                    best = t.Value;
                    hitInfo = new RaycastHit { collider = c, distance = best, point = ray.GetPoint(best) };
                }
            }
            return hitInfo.collider;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
            => Colliders(layerMask).Where(c => Contains(c, position, radius)).ToArray();

        /// <summary>Colliders touched by a sphere swept along the direction; those already touched at the start
        /// come with distance 0 and point zero, as Unity gives them.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore))
            {
                if (Contains(c, origin, radius))
                {
                    hits.Add(new RaycastHit { collider = c });
                    continue;
                }
                // The sweep samples the path in steps of at least 0.02 or a quarter of the radius.
                // The reported distance can land up to one step past the first contact, and a thin
                // collider can fall between samples, whereas Unity's sweep is continuous.
                for (float t = 0; t <= maxDistance; t += MathF.Max(0.02f, radius / 4))
                {
                    var p = origin + dir * t;
                    if (!Contains(c, p, radius)) continue;
                    // For a box the point is the sphere's centre at that sample, not a point on
                    // the box surface as in Unity.
                    var toward = c is SphereCollider s ? s.Center + (p - s.Center).normalized * s.radius : p;
                    hits.Add(new RaycastHit { collider = c, distance = t, point = toward });
                    break;
                }
            }
            return hits.ToArray();
        }
    }
}
