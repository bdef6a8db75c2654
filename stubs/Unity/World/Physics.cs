// Stand-in for the Unity engine: Physics queries (rays and sphere casts against the enabled colliders of
// active objects, with layer masks and triggers), RaycastHit, QueryTriggerInteraction, and the shape maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;

        public Collider collider => m_Collider;
        /// <summary>
        /// Unlike Unity, which gives the attached rigidbody's transform when the hit collider has
        /// one, this stub always gives the collider's own transform.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>Bumped by SyncTransforms: colliders re-read their transforms on the next query.</summary>
        internal static int s_SyncVersion;

        public static bool queriesHitTriggers { get; set; } = true;

        public static void SyncTransforms() => s_SyncVersion++;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Unlike Unity, where the order of RaycastAll and RaycastNonAlloc results is undefined,
        /// hits here come back sorted nearest first, because Cast sorts them by distance.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CopyOut(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);

        /// <summary>Like Unity, a collider the sphere already overlaps at the start is not reported.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>Like Unity, colliders overlapped at the start come back with distance 0, point zero and normal -direction.</summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            CopyOut(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true), results);

        static int CopyOut(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static readonly List<RaycastHit> s_Hits = new List<RaycastHit>();

        /// <summary>All hits of one query, nearest first.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            QueryTriggerInteraction query, bool reportOverlaps)
        {
            s_Hits.Clear();
            float length = direction.magnitude;
            if (!(length > 1e-12f) || !(maxDistance >= 0f)) return s_Hits;
            Vector3 dir = direction / length;
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Collider.s_All)
            {
                if (!c.IsLive || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
                c.Refresh();
                if (!Geometry.RayTouchesBox(origin, dir, maxDistance, c.m_Bounds, radius)) continue;
                bool got = c.Sweep(origin, dir, radius, maxDistance, out var hit, out bool overlapping);
                if (overlapping)
                {
                    if (reportOverlaps) s_Hits.Add(new RaycastHit { m_Collider = c, m_Point = Vector3.zero, m_Normal = -dir, m_Distance = 0f });
                }
                else if (got) s_Hits.Add(hit);
            }
            s_Hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return s_Hits;
        }

        /// <summary>
        /// Nearest sweep hit among an already filtered set (the character controller's neighbours). Shapes the
        /// sphere already touches are passed through (for a mesh, only the touched triangles), and so are first
        /// contacts lower than <paramref name="ignoreBelow"/>.
        /// </summary>
        internal static bool Closest(List<Collider> set, Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit best,
            float ignoreBelow = float.NegativeInfinity)
        {
            best = default;
            bool found = false;
            foreach (var c in set)
            {
                if (!Geometry.RayTouchesBox(origin, dir, maxDistance, c.m_Bounds, radius)) continue;
                if (c.Sweep(origin, dir, radius, found ? best.m_Distance : maxDistance, out var hit, out _)
                    && hit.m_Point.y >= ignoreBelow && (!found || hit.m_Distance < best.m_Distance))
                {
                    best = hit;
                    found = true;
                }
            }
            return found;
        }
    }

    /// <summary>Ray and swept-sphere tests. Directions are unit length; distances are world units.</summary>
    internal static class Geometry
    {
        /// <summary>Whether the segment origin..origin+dir*maxDistance comes within radius of the box.</summary>
        internal static bool RayTouchesBox(Vector3 origin, Vector3 dir, float maxDistance, Bounds box, float radius)
        {
            Vector3 c = box.center, e = box.extents;
            float tmin = 0f, tmax = maxDistance;
            return Slab(origin.x, dir.x, c.x - e.x - radius, c.x + e.x + radius, ref tmin, ref tmax)
                && Slab(origin.y, dir.y, c.y - e.y - radius, c.y + e.y + radius, ref tmin, ref tmax)
                && Slab(origin.z, dir.z, c.z - e.z - radius, c.z + e.z + radius, ref tmin, ref tmax);
        }

        static bool Slab(float o, float d, float lo, float hi, ref float tmin, ref float tmax)
        {
            if (d > -1e-12f && d < 1e-12f) return o >= lo && o <= hi;
            float inv = 1f / d;
            float t1 = (lo - o) * inv, t2 = (hi - o) * inv;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tmin) tmin = t1;
            if (t2 < tmax) tmax = t2;
            return tmin <= tmax;
        }

        internal static bool BoxesOverlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        /// <summary>Entry distance of a ray into a sphere; false when it misses or starts inside.</summary>
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 center, float radius, out float t)
        {
            t = 0f;
            double mx = o.x - center.x, my = o.y - center.y, mz = o.z - center.z;
            double b = mx * d.x + my * d.y + mz * d.z;
            double c = mx * mx + my * my + mz * mz - (double)radius * radius;
            if (c <= 0 || b > 0) return false;
            double disc = b * b - c;
            if (disc < 0) return false;
            t = (float)Math.Max(0, -b - Math.Sqrt(disc));
            return true;
        }

        /// <summary>Entry distance of a ray into the capsule around segment a..b (origin assumed outside).</summary>
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float radius, out float t)
        {
            t = float.PositiveInfinity;
            bool found = false;
            double bax = b.x - a.x, bay = b.y - a.y, baz = b.z - a.z;
            double baba = bax * bax + bay * bay + baz * baz;
            if (baba > 1e-12)
            {
                double oax = o.x - a.x, oay = o.y - a.y, oaz = o.z - a.z;
                double bard = bax * d.x + bay * d.y + baz * d.z;
                double baoa = bax * oax + bay * oay + baz * oaz;
                double rdoa = d.x * oax + d.y * oay + d.z * oaz;
                double oaoa = oax * oax + oay * oay + oaz * oaz;
                double qa = baba - bard * bard;
                double qb = baba * rdoa - baoa * bard;
                double qc = baba * oaoa - baoa * baoa - (double)radius * radius * baba;
                if (qa > 1e-9 * baba)
                {
                    double h = qb * qb - qa * qc;
                    if (h >= 0)
                    {
                        double tt = (-qb - Math.Sqrt(h)) / qa;
                        double y = baoa + tt * bard;
                        if (tt >= 0 && y > 0 && y < baba) { t = (float)tt; found = true; }
                    }
                }
            }
            if (RaySphere(o, d, a, radius, out float ta) && ta < t) { t = ta; found = true; }
            if (RaySphere(o, d, b, radius, out float tb) && tb < t) { t = tb; found = true; }
            return found;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            if (len < 1e-12f) return a;
            float s = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return a + ab * s;
        }

        /// <summary>Closest point of triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5).</summary>
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>
        /// Sweeps a sphere (radius 0 = ray) against one triangle whose front side faces along
        /// <paramref name="front"/> (unit). Back faces are not hit, as in Unity.
        /// </summary>
        internal static bool SweepTriangle(Vector3 o, Vector3 d, float radius, float maxDistance, Vector3 a, Vector3 b, Vector3 c,
            Vector3 front, ref bool overlapping, out float t, out Vector3 normal, out Vector3 point)
        {
            t = 0f; normal = front; point = default;
            float facing = Vector3.Dot(d, front);
            float dist0 = Vector3.Dot(o - a, front);
            if (radius <= 0f)
            {
                if (facing >= -1e-9f || dist0 < 0f) return false;
                t = -dist0 / facing;
                if (t > maxDistance) return false;
                point = o + d * t;
                return Inside(point, a, b, c);
            }
            if (dist0 < radius && dist0 > -radius)
            {
                if ((ClosestOnTriangle(o, a, b, c) - o).sqrMagnitude < radius * radius) { overlapping = true; return false; }
            }
            if (dist0 < 0f || facing >= -1e-9f) return false;
            if (dist0 >= radius)
            {
                float tt = (dist0 - radius) / -facing;
                if (tt > maxDistance) return false;
                Vector3 contact = o + d * tt - front * radius;
                if (Inside(contact, a, b, c)) { t = tt; point = contact; return true; }
            }
            float best = float.PositiveInfinity;
            Vector3 e0 = default, e1 = default;
            if (RayCapsule(o, d, a, b, radius, out float t0) && t0 < best) { best = t0; e0 = a; e1 = b; }
            if (RayCapsule(o, d, b, c, radius, out float t1) && t1 < best) { best = t1; e0 = b; e1 = c; }
            if (RayCapsule(o, d, c, a, radius, out float t2) && t2 < best) { best = t2; e0 = c; e1 = a; }
            if (best > maxDistance) return false;
            t = best;
            Vector3 centre = o + d * t;
            point = ClosestOnSegment(centre, e0, e1);
            Vector3 n = centre - point;
            normal = n.sqrMagnitude > 1e-12f ? n.normalized : front;
            return true;
        }

        static bool Inside(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            return Vector3.Dot(Vector3.Cross(b - a, p - a), n) >= 0f
                && Vector3.Dot(Vector3.Cross(c - b, p - b), n) >= 0f
                && Vector3.Dot(Vector3.Cross(a - c, p - c), n) >= 0f;
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            Vector3 ext = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }

        internal static float AxisScale(Matrix4x4 m, int column) =>
            (float)Math.Sqrt(m[0, column] * m[0, column] + m[1, column] * m[1, column] + m[2, column] * m[2, column]);
    }
}
