// Stand-in for the engine's physics queries: colliders of primitives, boxes and character
// controllers, answered against their geometry (rays, line and sphere casts, sphere and box
// overlaps), and a character controller that moves, stops at what it meets and slides along it.
// No rigid bodies and no simulation: only what the game's rules ask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>
    /// A collider's world geometry is a box of half extents <c>half</c> in the frame <c>rot</c> at
    /// <c>centre</c>, grown by <c>round</c>: spheres and capsules are rounded boxes with zero extents
    /// across. It is cached until the transform (its hierarchy version) or the shape changes.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal Vector3 centre, half, min, max;
        internal Quaternion rot, inv;
        internal float round;
        int seen;
        bool stale = true;
        protected void Reshape() => stale = true;
        internal override void OnAdded() { stale = true; if (!gameObject.asset) Physics.all.Add(this); }
        internal override void OnDestroyObject() => Physics.all.Remove(this);
        /// <summary>Sets half, round and rot from the absolute lossy scale; returns the local centre.</summary>
        internal virtual Vector3 Shape(Vector3 scale) => Vector3.zero;
        internal void Refresh()
        {
            var t = transform;
            if (!stale && seen == t.hierarchyVersion) return;
            stale = false; seen = t.hierarchyVersion;
            Vector3 s = t.lossyScale; s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            rot = t.rotation; half = Vector3.zero; round = 0;
            centre = t.TransformPoint(Shape(s));
            inv = Quaternion.Inverse(rot);
            Vector3 e = Vector3.one * round;
            for (int i = 0; i < 3; i++) { Vector3 axis = default; axis[i] = 1; axis = rot * axis; e += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z)) * half[i]; }
            min = centre - e; max = centre + e;
        }
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set { field = value; Reshape(); } }
        public Vector3 size { get; set { field = value; Reshape(); } } = Vector3.one;
        internal override Vector3 Shape(Vector3 s) { var h = Vector3.Scale(size, s) * .5f; half = new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z)); return center; }
    }
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set { field = value; Reshape(); } }
        public float radius { get; set { field = value; Reshape(); } } = .5f;
        internal override Vector3 Shape(Vector3 s) { round = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); rot = Quaternion.identity; return center; }
    }
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set { field = value; Reshape(); } }
        public float radius { get; set { field = value; Reshape(); } } = .5f;
        public float height { get; set { field = value; Reshape(); } } = 2;
        public int direction { get; set { field = value; Reshape(); } } = 1;
        internal override Vector3 Shape(Vector3 s)
        {
            int d = direction;
            round = radius * Mathf.Max(s[(d + 1) % 3], s[(d + 2) % 3]);
            Vector3 h = default; h[d] = Mathf.Max(0, height * s[d] * .5f - round); half = h;
            return center;
        }
    }
    public sealed class MeshCollider : Collider { internal override void OnAdded() { } }
    /// <summary>An upright capsule that moves by Move: it stops at what it meets, skin width short, and slides along it.</summary>
    public sealed class CharacterController : Collider
    {
        public float height { get; set { field = value; Reshape(); } } = 2;
        public float radius { get; set { field = value; Reshape(); } } = .5f;
        public Vector3 center { get; set { field = value; Reshape(); } }
        public float stepOffset { get; set; } = .3f;
        public float skinWidth { get; set; } = .08f;
        public float minMoveDistance { get; set; } = .001f;
        public bool isGrounded { get; private set; }
        internal override Vector3 Shape(Vector3 s)
        {
            round = radius * Mathf.Max(s.x, s.z); half = new Vector3(0, Mathf.Max(0, height * s.y * .5f - round), 0);
            rot = Quaternion.identity; return center;
        }
        public void Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy || motion.sqrMagnitude < minMoveDistance * minMoveDistance) return;
            Refresh();
            Vector3 mid = centre, offset = transform.position - centre, rest = motion;
            float length = half.y, r = round;
            isGrounded = false;
            for (int i = 0; i < 5 && rest.sqrMagnitude > 1e-12f; i++)
            {
                float len = rest.magnitude; Vector3 dir = rest / len;
                RaycastHit hit = default; hit.distance = float.MaxValue;
                foreach (var h in Physics.Sweep(mid, length, r, dir, len + skinWidth, -1, QueryTriggerInteraction.Ignore, this, Physics.Start.Block))
                    if (h.distance < hit.distance) hit = h;
                if (ReferenceEquals(hit.collider, null)) { mid += rest; break; }
                float step = Mathf.Clamp(hit.distance - skinWidth, 0, len);
                mid += dir * step;
                // Ground within the 45° slope limit holds the character; anything steeper is a wall
                // it slides along level.
                Vector3 n = hit.normal, flat = new Vector3(n.x, 0, n.z);
                if (n.y >= .7f) isGrounded = true; else if (flat.sqrMagnitude > 1e-6f) n = flat.normalized;
                rest = dir * (len - step);
                rest -= n * Mathf.Min(0, Vector3.Dot(rest, n));
            }
            transform.position = Physics.Depenetrate(this, mid, length, r) + offset;
        }
    }

    public static class Physics
    {
        internal static readonly List<Collider> all = new List<Collider>();
        static readonly List<Collider> near = new List<Collider>();
        static readonly List<RaycastHit> found = new List<RaycastHit>();
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        internal static void Reset() { gravity = new Vector3(0, -9.81f, 0); all.Clear(); }
        /// <summary>Queries read transforms live, so there is nothing to push.</summary>
        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0, direction, out _, maxDistance, layerMask, query);
        /// <summary>Colliders the ray starts inside are not reported.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0, direction, out hit, maxDistance, layerMask, query);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, query);
        /// <summary>The nearest collider the sphere meets; ones it starts overlapping are not reported.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            hit = default; hit.distance = float.MaxValue;
            foreach (var h in Sweep(origin, 0, radius, direction, maxDistance, layerMask, query, null, Start.Skip)) if (h.distance < hit.distance) hit = h;
            if (!ReferenceEquals(hit.collider, null)) return true;
            hit = default; return false;
        }
        /// <summary>Every collider the sphere meets, unsorted; ones it starts overlapping at distance 0, point zero, normal against the sweep.</summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (var h in Sweep(origin, 0, radius, direction, maxDistance, layerMask, query, null, Start.Report)) if (count < results.Length) results[count++] = h;
            return count;
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var c in Near(position - Vector3.one * radius, position + Vector3.one * radius, layerMask, query, null))
                if (Touch(c, position, 0, radius, out _, out _)) return true;
            return false;
        }
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            Vector3 e = default;
            for (int i = 0; i < 3; i++) { Vector3 axis = default; axis[i] = 1; axis = orientation * axis; e += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z)) * Mathf.Abs(halfExtents[i]); }
            foreach (var c in Near(center - e, center + e, layerMask, query, null))
                if (count < results.Length && BoxTouches(c, center, halfExtents, orientation)) results[count++] = c;
            return count;
        }

        /// <summary>The colliders a query may meet: enabled, on an active object, in the mask, triggers as asked, bounds within lo..hi.</summary>
        static List<Collider> Near(Vector3 lo, Vector3 hi, int mask, QueryTriggerInteraction query, Collider skip)
        {
            near.Clear();
            // UseGlobal follows the project setting, which by default hits triggers.
            bool triggers = query != QueryTriggerInteraction.Ignore;
            foreach (var c in all)
            {
                if (!c.enabled || ReferenceEquals(c, skip) || c.isTrigger && !triggers || (mask & 1 << c.gameObject.layer) == 0) continue;
                c.Refresh();
                if (c.min.x > hi.x || c.max.x < lo.x || c.min.y > hi.y || c.max.y < lo.y || c.min.z > hi.z || c.max.z < lo.z) continue;
                if (c.gameObject.activeInHierarchy) near.Add(c);
            }
            return near;
        }

        internal enum Start { Skip, Report, Block }
        /// <summary>
        /// What a query shape meets moving along dir up to max: an upright capsule (segment mid ±
        /// length up, radius r), a sphere (length 0) or a point (r 0 too). Colliders it starts in are
        /// skipped, reported at distance 0, or (Block, for Move) met at distance 0 when moving into them.
        /// </summary>
        internal static List<RaycastHit> Sweep(Vector3 mid, float length, float r, Vector3 dir, float max, int mask, QueryTriggerInteraction query, Collider skip, Start start)
        {
            found.Clear();
            float len = dir.magnitude;
            if (len < 1e-9f || !(max >= 0)) return found;
            dir /= len; max = Mathf.Min(max, 1e6f);
            Vector3 e = new Vector3(r, r + length, r), end = mid + dir * max;
            foreach (var c in Near(Vector3.Min(mid, end) - e, Vector3.Max(mid, end) + e, mask, query, skip))
            {
                if (Touch(c, mid, length, r, out var n, out _))
                {
                    if (start == Start.Report) found.Add(new RaycastHit { collider = c, normal = -dir });
                    else if (start == Start.Block && Vector3.Dot(dir, n) < 0) found.Add(new RaycastHit { collider = c, point = mid - n * r, normal = n });
                    continue;
                }
                if (Cast(c, mid, length, r, dir, max, out float t, out n))
                    found.Add(new RaycastHit { collider = c, point = mid + dir * t - n * r, normal = n, distance = t });
            }
            return found;
        }

        /// <summary>Pushes an upright capsule out of whatever it overlaps.</summary>
        internal static Vector3 Depenetrate(Collider self, Vector3 mid, float length, float r)
        {
            var e = new Vector3(r, r + length, r);
            for (int pass = 0; pass < 3; pass++)
            {
                bool moved = false;
                foreach (var c in Near(mid - e, mid + e, -1, QueryTriggerInteraction.Ignore, self))
                    if (Touch(c, mid, length, r, out var n, out float depth) && depth > 1e-4f) { mid += n * depth; moved = true; }
                if (!moved) break;
            }
            return mid;
        }

        /// <summary>
        /// The query's centre in the collider's frame, and the collider's half extents grown by the
        /// query segment (upright, half length `length`) when it runs along one of the collider's
        /// axes; false when it runs across them.
        /// </summary>
        static bool Frame(Collider c, Vector3 mid, float length, out Vector3 o, out Vector3 h)
        {
            o = c.inv * (mid - c.centre); h = c.half;
            if (length <= 0) return true;
            Vector3 a = c.inv * Vector3.up;
            for (int i = 0; i < 3; i++) if (Mathf.Abs(a[i]) > .9999f) { h[i] += length; return true; }
            return false;
        }

        /// <summary>Whether the query shape touches the collider, with the way out of it (world) and the depth.</summary>
        static bool Touch(Collider c, Vector3 mid, float length, float r, out Vector3 n, out float depth)
        {
            if (!Frame(c, mid, length, out var o, out var h))
            {
                // A segment across a tilted collider: five spheres along it.
                bool any = false; n = default; depth = float.MinValue;
                for (int k = -2; k <= 2; k++)
                    if (Touch(c, mid + Vector3.up * (length * k * .5f), 0, r, out var kn, out float kd) && kd > depth) { any = true; n = kn; depth = kd; }
                return any;
            }
            Vector3 q = Vector3.Max(-h, Vector3.Min(h, o)), d = o - q;
            float reach = c.round + r, dist = d.magnitude;
            if (dist > 1e-6f) { n = c.rot * (d / dist); depth = reach - dist; return depth >= 0; }
            // Inside the box: out through the nearest face.
            int best = 0;
            for (int i = 1; i < 3; i++) if (h[i] - Mathf.Abs(o[i]) < h[best] - Mathf.Abs(o[best])) best = i;
            Vector3 face = default; face[best] = o[best] < 0 ? -1 : 1;
            n = c.rot * face; depth = h[best] - Mathf.Abs(o[best]) + reach;
            return true;
        }

        /// <summary>Where the query shape, outside the collider, first meets it moving along dir (unit).</summary>
        static bool Cast(Collider c, Vector3 mid, float length, float r, Vector3 dir, float max, out float t, out Vector3 n)
        {
            if (!Frame(c, mid, length, out var o, out var h))
            {
                bool any = false; t = float.MaxValue; n = default;
                for (int k = -2; k <= 2; k++)
                {
                    Vector3 p = mid + Vector3.up * (length * k * .5f);
                    if (!Touch(c, p, 0, r, out _, out _) && Cast(c, p, 0, r, dir, max, out float kt, out var kn) && kt < t) { any = true; t = kt; n = kn; }
                }
                return any;
            }
            bool hit = RayRounded(o, c.inv * dir, h, c.round + r, max, out t, out n);
            n = c.rot * n;
            return hit;
        }

        /// <summary>A ray (unit d) from outside against a box of half extents h rounded by radius R, in the box's frame.</summary>
        static bool RayRounded(Vector3 o, Vector3 d, Vector3 h, float R, float max, out float t, out Vector3 n)
        {
            t = 0; n = default;
            float far = max; int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float e = h[i] + R;
                if (Mathf.Abs(d[i]) < 1e-9f) { if (Mathf.Abs(o[i]) > e) return false; continue; }
                float a = (-e - o[i]) / d[i], b = (e - o[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                if (a > t) { t = a; axis = i; }
                far = Mathf.Min(far, b);
                if (t > far) return false;
            }
            // Where the ray enters the box grown by R: on a face region that is the hit; in an edge
            // or corner region the hit is on the edges' capsules there.
            Vector3 p = o + d * t;
            int outside = 0, along = 0;
            for (int i = 0; i < 3; i++) if (Mathf.Abs(p[i]) > h[i] + 1e-5f) outside++; else along = i;
            if (outside <= 1 || R <= 0)
            {
                if (axis < 0) return false;
                n[axis] = d[axis] < 0 ? 1 : -1; return true;
            }
            float best = float.MaxValue;
            for (int j = 0; j < 3; j++)
            {
                if (outside == 2 && j != along) continue;
                Vector3 a = default;
                for (int i = 0; i < 3; i++) a[i] = p[i] < 0 ? -h[i] : h[i];
                Vector3 b = a; a[j] = -h[j]; b[j] = h[j];
                if (RayCapsule(o, d, a, b, R, max, out float s) && s < best) best = s;
            }
            if (best > max) return false;
            t = best; p = o + d * t;
            n = (p - Vector3.Max(-h, Vector3.Min(h, p))).normalized;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float R, float max, out float t)
        {
            Vector3 m = o - c; float b = Vector3.Dot(m, d), k = Vector3.Dot(m, m) - R * R, disc = b * b - k;
            t = 0;
            if (k > 0 && b > 0 || disc < 0) return false;
            t = Mathf.Max(0, -b - Mathf.Sqrt(disc));
            return t <= max;
        }

        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float R, float max, out float t)
        {
            t = float.MaxValue;
            if (RaySphere(o, d, a, R, max, out float s)) t = s;
            if (RaySphere(o, d, b, R, max, out s) && s < t) t = s;
            Vector3 ab = b - a, ao = o - a; float ll = Vector3.Dot(ab, ab);
            if (ll > 1e-12f)
            {
                Vector3 dp = d - ab * (Vector3.Dot(ab, d) / ll), op = ao - ab * (Vector3.Dot(ab, ao) / ll);
                float A = dp.sqrMagnitude, B = Vector3.Dot(dp, op), disc = B * B - A * (op.sqrMagnitude - R * R);
                if (A > 1e-12f && disc >= 0)
                {
                    s = (-B - Mathf.Sqrt(disc)) / A;
                    float along = Vector3.Dot(ao + d * s, ab) / ll;
                    if (s >= 0 && s < t && along >= 0 && along <= 1) t = s;
                }
            }
            return t <= max;
        }

        /// <summary>Whether an oriented box touches a collider: axes separation against boxes, distance against spheres and capsules.</summary>
        static bool BoxTouches(Collider c, Vector3 centre, Vector3 he, Quaternion rot)
        {
            he = new Vector3(Mathf.Abs(he.x), Mathf.Abs(he.y), Mathf.Abs(he.z));
            if (c.round <= 0)
            {
                Vector3[] A = { rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward }, B = { c.rot * Vector3.right, c.rot * Vector3.up, c.rot * Vector3.forward };
                Vector3 d = c.centre - centre;
                bool Apart(Vector3 l)
                {
                    if (l.sqrMagnitude < 1e-10f) return false;
                    float s = 0;
                    for (int i = 0; i < 3; i++) s += he[i] * Mathf.Abs(Vector3.Dot(A[i], l)) + c.half[i] * Mathf.Abs(Vector3.Dot(B[i], l));
                    return Mathf.Abs(Vector3.Dot(d, l)) > s;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (Apart(A[i]) || Apart(B[i])) return false;
                    for (int j = 0; j < 3; j++) if (Apart(Vector3.Cross(A[i], B[j]))) return false;
                }
                return true;
            }
            // The capsule's segment (a point for a sphere) in the box's frame; its distance to the
            // box is convex along it, so a ternary search finds the nearest.
            var inv = Quaternion.Inverse(rot);
            Vector3 p0 = inv * (c.centre - c.rot * c.half - centre), p1 = inv * (c.centre + c.rot * c.half - centre);
            float Gap(float s) { Vector3 p = Vector3.Lerp(p0, p1, s); return (p - Vector3.Max(-he, Vector3.Min(he, p))).magnitude; }
            float lo = 0, hi = 1;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3, g1 = Gap(m1), g2 = Gap(m2);
                if (Mathf.Min(g1, g2) <= c.round) return true;
                if (g1 < g2) hi = m2; else lo = m1;
            }
            return Gap(0) <= c.round || Gap(1) <= c.round;
        }
    }
}
