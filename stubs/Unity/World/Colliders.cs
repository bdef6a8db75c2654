// Stand-in for the Unity engine: Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider.
// Each collider keeps its world shape (re-read from its transform once a frame and on Physics.SyncTransforms)
// and answers exact ray and sphere sweeps; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        /// <summary>Every attached collider, in attach order.</summary>
        internal static readonly List<Collider> s_All = new List<Collider>();

        bool m_Enabled = true;
        bool m_Fitted;
        int m_Frame = int.MinValue;
        int m_Sync;
        internal Bounds m_Bounds;
        internal Matrix4x4 m_LocalToWorld;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public bool isTrigger { get; set; }

        /// <summary>World-space AABB; empty when the collider is disabled or its object inactive.</summary>
        public Bounds bounds
        {
            get
            {
                if (!IsLive) return new Bounds();
                Refresh();
                return m_Bounds;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsLive || !(maxDistance >= 0f)) return false;
            Refresh();
            return Sweep(ray.origin, ray.direction, 0f, maxDistance, out hitInfo, out _);
        }

        internal override void OnEngineAttach()
        {
            base.OnEngineAttach();
            s_All.Add(this);
            Invalidate();
            // Only a newly added collider fits itself; a copy made by Instantiate keeps its shape.
            if (!m_Fitted) FitToMesh();
            m_Fitted = true;
        }

        internal override void OnEngineDetach()
        {
            s_All.Remove(this);
            base.OnEngineDetach();
        }

        internal bool IsLive => m_Enabled && !m_Destroyed && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>Forgets the cached world shape (after a shape property or the transform changed).</summary>
        internal void Invalidate() => m_Frame = int.MinValue;

        internal void Refresh()
        {
            int frame = Time.frameCount;
            if (frame == m_Frame && m_Sync == Physics.s_SyncVersion) return;
            m_Frame = frame;
            m_Sync = Physics.s_SyncVersion;
            m_LocalToWorld = transform.localToWorldMatrix;
            m_Bounds = ComputeShape();
        }

        /// <summary>Recomputes the world shape from m_LocalToWorld and returns its world AABB.</summary>
        internal virtual Bounds ComputeShape() => new Bounds(m_LocalToWorld.MultiplyPoint3x4(Vector3.zero), Vector3.zero);

        /// <summary>
        /// Sweeps a sphere of <paramref name="radius"/> (0 = ray) from origin along unit dir. On a hit,
        /// distance is how far the sphere's centre travelled. overlapping = the start already touches the shape.
        /// </summary>
        internal virtual bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit, out bool overlapping)
        {
            hit = default;
            overlapping = false;
            return false;
        }

        /// <summary>Like Unity, a collider added next to a mesh takes the mesh's shape.</summary>
        internal virtual void FitToMesh() { }

        internal Bounds LocalMeshBounds(out bool found)
        {
            var filter = GetComponent<MeshFilter>();
            var mesh = filter != null ? filter.sharedMesh : null;
            found = mesh != null;
            return found ? mesh.bounds : new Bounds();
        }

        internal RaycastHit MakeHit(Vector3 point, Vector3 normal, float distance) =>
            new RaycastHit { m_Collider = this, m_Point = point, m_Normal = normal, m_Distance = distance };

        /// <summary>Sweep against the capsule around segment p0..p1 (a sphere when they coincide).</summary>
        internal bool SweepCapsule(Vector3 p0, Vector3 p1, float shapeRadius, Vector3 origin, Vector3 dir, float radius, float maxDistance,
            out RaycastHit hit, out bool overlapping)
        {
            hit = default;
            float reach = shapeRadius + radius;
            overlapping = (origin - Geometry.ClosestOnSegment(origin, p0, p1)).sqrMagnitude < reach * reach;
            if (overlapping || !Geometry.RayCapsule(origin, dir, p0, p1, reach, out float t) || t > maxDistance) return false;
            Vector3 centre = origin + dir * t;
            Vector3 axis = Geometry.ClosestOnSegment(centre, p0, p1);
            Vector3 n = centre - axis;
            n = n.sqrMagnitude > 1e-12f ? n.normalized : -dir;
            hit = MakeHit(axis + n * shapeRadius, n, t);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center;
        Vector3 m_Size = Vector3.one;
        // World oriented box: centre, unit axes and half extents along them.
        Vector3 m_BoxCenter, m_Axis0, m_Axis1, m_Axis2, m_Half;

        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Invalidate(); } }

        internal override void FitToMesh()
        {
            var b = LocalMeshBounds(out bool found);
            if (!found) return;
            m_Center = b.center;
            m_Size = b.size;
        }

        internal override Bounds ComputeShape()
        {
            var m = m_LocalToWorld;
            m_BoxCenter = m.MultiplyPoint3x4(m_Center);
            float s0 = Geometry.AxisScale(m, 0), s1 = Geometry.AxisScale(m, 1), s2 = Geometry.AxisScale(m, 2);
            m_Axis0 = s0 > 1e-12f ? new Vector3(m.m00, m.m10, m.m20) / s0 : Vector3.right;
            m_Axis1 = s1 > 1e-12f ? new Vector3(m.m01, m.m11, m.m21) / s1 : Vector3.up;
            m_Axis2 = s2 > 1e-12f ? new Vector3(m.m02, m.m12, m.m22) / s2 : Vector3.forward;
            m_Half = new Vector3(Math.Abs(m_Size.x) * s0, Math.Abs(m_Size.y) * s1, Math.Abs(m_Size.z) * s2) * 0.5f;
            Vector3 ext = new Vector3(
                Math.Abs(m_Axis0.x) * m_Half.x + Math.Abs(m_Axis1.x) * m_Half.y + Math.Abs(m_Axis2.x) * m_Half.z,
                Math.Abs(m_Axis0.y) * m_Half.x + Math.Abs(m_Axis1.y) * m_Half.y + Math.Abs(m_Axis2.y) * m_Half.z,
                Math.Abs(m_Axis0.z) * m_Half.x + Math.Abs(m_Axis1.z) * m_Half.y + Math.Abs(m_Axis2.z) * m_Half.z);
            return new Bounds(m_BoxCenter, ext * 2f);
        }

        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit, out bool overlapping)
        {
            hit = default;
            overlapping = false;
            Vector3 rel = origin - m_BoxCenter;
            // Box-local orthonormal coordinates (world units).
            Vector3 o = new Vector3(Vector3.Dot(rel, m_Axis0), Vector3.Dot(rel, m_Axis1), Vector3.Dot(rel, m_Axis2));
            Vector3 d = new Vector3(Vector3.Dot(dir, m_Axis0), Vector3.Dot(dir, m_Axis1), Vector3.Dot(dir, m_Axis2));
            Vector3 h = m_Half;
            if (radius > 0f && (o - Clamp(o, h)).sqrMagnitude < radius * radius) { overlapping = true; return false; }

            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float e = h[i] + radius;
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -e || o[i] > e) return false;
                    continue;
                }
                float t1 = (-e - o[i]) / d[i], t2 = (e - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
            }
            if (tmin > tmax || tmax < 0f) return false;

            float t;
            if (radius <= 0f)
            {
                if (tmin < 0f) { overlapping = true; return false; }
                if (tmin > maxDistance) return false;
                Vector3 local = Vector3.zero;
                local[axis] = d[axis] > 0f ? -1f : 1f;
                hit = MakeHit(origin + dir * tmin, ToWorld(local), tmin);
                return true;
            }

            // Moving sphere against a box (Ericson 5.5.7): face, edge or vertex region of the entry point.
            Vector3 p = o + d * Math.Max(tmin, 0f);
            int below = 0, above = 0;
            for (int i = 0; i < 3; i++)
            {
                if (p[i] < -h[i]) below |= 1 << i;
                else if (p[i] > h[i]) above |= 1 << i;
            }
            int region = below | above;
            if ((region & (region - 1)) == 0)
            {
                if (tmin < 0f) { overlapping = true; return false; }
                t = tmin;
            }
            else
            {
                Vector3 corner = new Vector3((above & 1) != 0 ? h.x : -h.x, (above & 2) != 0 ? h.y : -h.y, (above & 4) != 0 ? h.z : -h.z);
                t = float.PositiveInfinity;
                float te;
                if (region == 7)
                {
                    // Vertex region: the three edges meeting at that corner.
                    for (int i = 0; i < 3; i++)
                    {
                        Vector3 end = corner;
                        end[i] = -corner[i];
                        if (Geometry.RayCapsule(o, d, corner, end, radius, out te) && te < t) t = te;
                    }
                }
                else
                {
                    // Edge region: the edge runs along the one axis the entry point lies within.
                    int free = (region & 1) == 0 ? 0 : (region & 2) == 0 ? 1 : 2;
                    Vector3 a = corner, b = corner;
                    a[free] = -h[free];
                    b[free] = h[free];
                    if (Geometry.RayCapsule(o, d, a, b, radius, out te)) t = te;
                }
                if (float.IsPositiveInfinity(t)) return false;
            }
            if (t > maxDistance) return false;
            Vector3 centre = o + d * t;
            Vector3 surface = Clamp(centre, h);
            Vector3 n = centre - surface;
            Vector3 worldNormal = n.sqrMagnitude > 1e-12f ? ToWorld(n.normalized) : -dir;
            hit = MakeHit(m_BoxCenter + ToWorld(surface), worldNormal, t);
            return true;
        }

        Vector3 ToWorld(Vector3 local) => m_Axis0 * local.x + m_Axis1 * local.y + m_Axis2 * local.z;

        static Vector3 Clamp(Vector3 p, Vector3 h) =>
            new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
    }

    /// <summary>
    /// Unlike Unity's SphereCollider, which has public center and radius properties, this one has
    /// neither, so its shape comes only from the defaults or from FitToMesh.
    /// </summary>
    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        Vector3 m_WorldCenter;
        float m_WorldRadius;

        internal override void FitToMesh()
        {
            var b = LocalMeshBounds(out bool found);
            if (!found) return;
            m_Center = b.center;
            m_Radius = Math.Max(b.extents.x, Math.Max(b.extents.y, b.extents.z));
        }

        internal override Bounds ComputeShape()
        {
            var m = m_LocalToWorld;
            m_WorldCenter = m.MultiplyPoint3x4(m_Center);
            m_WorldRadius = Math.Abs(m_Radius) * Math.Max(Geometry.AxisScale(m, 0), Math.Max(Geometry.AxisScale(m, 1), Geometry.AxisScale(m, 2)));
            return new Bounds(m_WorldCenter, Vector3.one * (2f * m_WorldRadius));
        }

        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit, out bool overlapping) =>
            SweepCapsule(m_WorldCenter, m_WorldCenter, m_WorldRadius, origin, dir, radius, maxDistance, out hit, out overlapping);
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;
        Vector3 m_P0, m_P1;
        float m_WorldRadius;

        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Invalidate(); } }
        public float height { get => m_Height; set { m_Height = value; Invalidate(); } }
        /// <summary>0 = X, 1 = Y, 2 = Z axis.</summary>
        public int direction { get => m_Direction; set { m_Direction = value; Invalidate(); } }

        internal override void FitToMesh()
        {
            var b = LocalMeshBounds(out bool found);
            if (!found) return;
            m_Center = b.center;
            m_Height = b.size.y;
            m_Radius = Math.Max(b.extents.x, b.extents.z);
        }

        internal override Bounds ComputeShape()
        {
            var m = m_LocalToWorld;
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            float along = Geometry.AxisScale(m, axis);
            float across = Math.Max(Geometry.AxisScale(m, (axis + 1) % 3), Geometry.AxisScale(m, (axis + 2) % 3));
            Vector3 c = m.MultiplyPoint3x4(m_Center);
            Vector3 axisDir = along > 1e-12f ? new Vector3(m[0, axis], m[1, axis], m[2, axis]) / along : Vector3.up;
            m_WorldRadius = Math.Abs(m_Radius) * across;
            float half = Math.Max(Math.Abs(m_Height) * along * 0.5f - m_WorldRadius, 0f);
            m_P0 = c - axisDir * half;
            m_P1 = c + axisDir * half;
            var b = new Bounds(m_P0, Vector3.one * (2f * m_WorldRadius));
            b.Encapsulate(new Bounds(m_P1, Vector3.one * (2f * m_WorldRadius)));
            return b;
        }

        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit, out bool overlapping) =>
            SweepCapsule(m_P0, m_P1, m_WorldRadius, origin, dir, radius, maxDistance, out hit, out overlapping);
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        // World-space copy of the mesh, rebuilt only when the mesh or the transform changed.
        Mesh m_BuiltMesh;
        int m_BuiltVersion = -1;
        Matrix4x4 m_BuiltMatrix;
        Vector3[] m_World = Array.Empty<Vector3>();
        int[] m_Triangles = Array.Empty<int>();
        bool m_Mirrored;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; Invalidate(); } }

        /// <summary>Kept as data; queries always use the triangles themselves.</summary>
        public bool convex { get; set; }

        internal override void FitToMesh()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter != null) m_Mesh = filter.sharedMesh;
        }

        internal override Bounds ComputeShape()
        {
            var m = m_LocalToWorld;
            if (m_Mesh == null)
            {
                m_World = Array.Empty<Vector3>();
                m_Triangles = Array.Empty<int>();
                m_BuiltMesh = null;
                return new Bounds(m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
            }
            if (!ReferenceEquals(m_BuiltMesh, m_Mesh) || m_BuiltVersion != m_Mesh.m_Version || m_BuiltMatrix != m)
            {
                var local = m_Mesh.m_Vertices;
                m_World = new Vector3[local.Length];
                for (int i = 0; i < local.Length; i++) m_World[i] = m.MultiplyPoint3x4(local[i]);
                m_Triangles = m_Mesh.AllTriangles();
                m_Mirrored = m.determinant < 0f;
                m_BuiltMesh = m_Mesh;
                m_BuiltVersion = m_Mesh.m_Version;
                m_BuiltMatrix = m;
            }
            if (m_World.Length == 0) return new Bounds(m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
            Vector3 min = m_World[0], max = m_World[0];
            foreach (var v in m_World)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal override bool Sweep(Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit, out bool overlapping)
        {
            hit = default;
            overlapping = false;
            bool found = false;
            float best = maxDistance;
            var w = m_World;
            var tris = m_Triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int ia = tris[i], ib = tris[i + 1], ic = tris[i + 2];
                if ((uint)ia >= (uint)w.Length || (uint)ib >= (uint)w.Length || (uint)ic >= (uint)w.Length) continue;
                Vector3 a = w[ia], b = w[ib], c = w[ic];
                Vector3 n = Vector3.Cross(b - a, c - a);
                float len = n.magnitude;
                if (len < 1e-12f) continue;
                n /= m_Mirrored ? -len : len;
                bool touching = false;
                if (Geometry.SweepTriangle(origin, dir, radius, best, a, b, c, n, ref touching, out float t, out Vector3 normal, out Vector3 point))
                {
                    best = t;
                    hit = MakeHit(point, normal, t);
                    found = true;
                }
                // A touched triangle is skipped; the caller decides whether the touch hides the hits.
                if (touching) overlapping = true;
            }
            return found;
        }
    }
}
