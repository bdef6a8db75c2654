// Stand-in for the Unity engine: Mesh (real vertex/triangle data, bounds, normals, combining), CombineInstance,
// MeshFilter, PrimitiveType and the built-in primitive meshes used by GameObject.CreatePrimitive.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // Arrays are replaced, never written in place, so a copy made by Instantiate shares nothing that changes.
        internal Vector3[] m_Vertices = Array.Empty<Vector3>();
        Vector3[] m_Normals = Array.Empty<Vector3>();
        Vector2[][] m_UVs = new Vector2[8][];
        int[][] m_SubMeshes = { Array.Empty<int>() };
        Bounds m_Bounds;
        /// <summary>Changes whenever vertices or triangles change (mesh colliders rebuild from it).</summary>
        internal int m_Version;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; }

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); m_Version++; }
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>();
        }

        public Vector2[] uv
        {
            get => m_UVs[0] != null ? (Vector2[])m_UVs[0].Clone() : Array.Empty<Vector2>();
            set => SetChannel(0, value != null ? (Vector2[])value.Clone() : null);
        }

        /// <summary>All sub-meshes' triangles in order; setting makes one sub-mesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get => AllTriangles();
            set
            {
                // Indices are stored unchecked, so ones past the vertex count are kept, whereas
                // Unity logs an error and rejects them.
                m_SubMeshes = new[] { value != null ? (int[])value.Clone() : Array.Empty<int>() };
                m_Version++;
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Length;
            set
            {
                var resized = new int[Math.Max(value, 0)][];
                for (int i = 0; i < resized.Length; i++) resized[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : Array.Empty<int>();
                m_SubMeshes = resized;
                m_Version++;
            }
        }

        /// <summary>
        /// Blend shapes are not kept, so a mesh always reports none and GetBlendShapeName throws
        /// for every index; Unity's meshes can carry named shapes.
        /// </summary>
        public int blendShapeCount => 0;

        public string GetBlendShapeName(int shapeIndex) => throw new ArgumentOutOfRangeException(nameof(shapeIndex), "Index out of bounds.");

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Length)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            // As with the triangles setter, indices (after baseVertex is added) are not checked
            // against the vertex count, which Unity does.
            var t = triangles.ToArray();
            if (baseVertex != 0) for (int i = 0; i < t.Length; i++) t[i] += baseVertex;
            var subs = (int[][])m_SubMeshes.Clone();
            subs[submesh] = t;
            m_SubMeshes = subs;
            m_Version++;
            if (calculateBounds) RecalculateBounds();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_Vertices = inVertices.ToArray();
            m_Version++;
        }

        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel < 0 || channel >= m_UVs.Length) throw new ArgumentOutOfRangeException(nameof(channel));
            SetChannel(channel, uvs.ToArray());
        }

        void SetChannel(int channel, Vector2[] data)
        {
            var channels = (Vector2[][])m_UVs.Clone();
            channels[channel] = data;
            m_UVs = channels;
        }

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = Array.Empty<Vector3>();
            m_Normals = Array.Empty<Vector3>();
            m_UVs = new Vector2[8][];
            m_SubMeshes = new[] { Array.Empty<int>() };
            m_Bounds = new Bounds();
            m_Version++;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed at each shared vertex index.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var sub in m_SubMeshes)
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    if ((uint)a >= (uint)n.Length || (uint)b >= (uint)n.Length || (uint)c >= (uint)n.Length) continue;
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face;
                    n[b] += face;
                    n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var subs = new List<List<int>>();
            bool anyNormals = false, anyUV = false;
            foreach (var ci in combine)
                if (ci.mesh != null)
                {
                    anyNormals |= ci.mesh.m_Normals.Length > 0;
                    anyUV |= ci.mesh.m_UVs[0] != null && ci.mesh.m_UVs[0].Length > 0;
                }
            foreach (var ci in combine)
            {
                var mesh = ci.mesh;
                if (mesh == null) { Debug.LogError("Combine mesh instance is null."); continue; }
                var m = useMatrices ? ci.transform : Matrix4x4.identity;
                var normalMatrix = m.inverse.transpose;
                int first = verts.Count;
                var v = mesh.m_Vertices;
                var n = mesh.m_Normals;
                var uv = mesh.m_UVs[0];
                for (int i = 0; i < v.Length; i++)
                {
                    verts.Add(m.MultiplyPoint3x4(v[i]));
                    if (anyNormals) norms.Add(i < n.Length ? normalMatrix.MultiplyVector(n[i]).normalized : Vector3.zero);
                    if (anyUV) uvs.Add(uv != null && i < uv.Length ? uv[i] : Vector2.zero);
                }
                int sub = Mathf.Clamp(ci.subMeshIndex, 0, mesh.m_SubMeshes.Length - 1);
                var source = mesh.m_SubMeshes[sub];
                bool flip = m.determinant < 0f;
                if (!mergeSubMeshes || subs.Count == 0) subs.Add(new List<int>(source.Length));
                var target = subs[subs.Count - 1];
                for (int i = 0; i + 2 < source.Length; i += 3)
                {
                    target.Add(first + source[i]);
                    target.Add(first + source[flip ? i + 2 : i + 1]);
                    target.Add(first + source[flip ? i + 1 : i + 2]);
                }
            }
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            // Only UV channel 0 of the sources survives and the other seven channels are cleared,
            // while Unity combines those channels too.
            m_UVs = new Vector2[8][];
            if (anyUV) m_UVs[0] = uvs.ToArray();
            m_SubMeshes = subs.Count == 0 ? new[] { Array.Empty<int>() } : subs.ConvertAll(s => s.ToArray()).ToArray();
            m_Version++;
            RecalculateBounds();
        }

        internal int[] AllTriangles()
        {
            if (m_SubMeshes.Length == 1) return (int[])m_SubMeshes[0].Clone();
            var all = new List<int>();
            foreach (var sub in m_SubMeshes) all.AddRange(sub);
            return all.ToArray();
        }

        /// <summary>Copies another mesh's data into this one (used by SkinnedMeshRenderer.BakeMesh).</summary>
        internal void CopyFrom(Mesh source)
        {
            m_Vertices = source.m_Vertices;
            m_Normals = source.m_Normals;
            m_UVs = (Vector2[][])source.m_UVs.Clone();
            m_SubMeshes = (int[][])source.m_SubMeshes.Clone();
            m_Bounds = source.m_Bounds;
            m_Version++;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    /// <summary>What GameObject.CreatePrimitive adds: a shared unit mesh, a renderer and the matching collider.</summary>
    internal static class PrimitiveFactory
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_DefaultMaterial;

        internal static void Build(GameObject go, PrimitiveType type)
        {
            var mesh = SharedMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Lit" };
            go.AddComponent<MeshRenderer>().sharedMaterial = s_DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    var capsule = go.AddComponent<CapsuleCollider>();
                    capsule.center = Vector3.zero;
                    capsule.height = 2f;
                    capsule.radius = 0.5f;
                    break;
                default: go.AddComponent<MeshCollider>(); break;
            }
        }

        static Mesh SharedMesh(PrimitiveType type)
        {
            if (s_Meshes.TryGetValue(type, out var cached) && cached != null) return cached;
            // The round shapes are built on a 24-slice grid (16 stacks for sphere and capsule), so
            // their vertex and triangle counts differ from Unity's built-in meshes. The cube,
            // plane and quad have Unity's vertex counts of 24, 121 and 4.
            var builder = new Builder();
            switch (type)
            {
                case PrimitiveType.Cube: builder.Cube(); break;
                case PrimitiveType.Sphere: builder.Rings(0f); break;
                case PrimitiveType.Capsule: builder.Rings(0.5f); break;
                case PrimitiveType.Cylinder: builder.Cylinder(); break;
                case PrimitiveType.Plane: builder.Plane(); break;
                default: builder.Quad(); break;
            }
            var mesh = builder.ToMesh(type.ToString());
            s_Meshes[type] = mesh;
            return mesh;
        }

        sealed class Builder
        {
            readonly List<Vector3> m_V = new List<Vector3>();
            readonly List<Vector3> m_N = new List<Vector3>();
            readonly List<Vector2> m_UV = new List<Vector2>();
            readonly List<int> m_T = new List<int>();

            int Add(Vector3 v, Vector3 n, Vector2 uv)
            {
                m_V.Add(v);
                m_N.Add(n);
                m_UV.Add(uv);
                return m_V.Count - 1;
            }

            void Quad(int a, int b, int c, int d)
            {
                m_T.Add(a); m_T.Add(b); m_T.Add(c);
                m_T.Add(a); m_T.Add(c); m_T.Add(d);
            }

            internal void Cube()
            {
                foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                {
                    Vector3 v = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                    Vector3 u = Vector3.Cross(v, n);
                    Vector3 c = n * 0.5f;
                    Quad(Add(c + (-u - v) * 0.5f, n, new Vector2(0, 0)), Add(c + (u - v) * 0.5f, n, new Vector2(1, 0)),
                        Add(c + (u + v) * 0.5f, n, new Vector2(1, 1)), Add(c + (-u + v) * 0.5f, n, new Vector2(0, 1)));
                }
            }

            /// <summary>Sphere of radius 0.5; a positive stretch splits it into a capsule 1 + 2 * stretch tall.</summary>
            internal void Rings(float stretch)
            {
                const int slices = 24, stacks = 16;
                var rings = new List<(float lat, float offset)>();
                for (int i = 0; i <= stacks; i++)
                {
                    float lat = -90f + 180f * i / stacks;
                    if (stretch > 0f && i == stacks / 2) rings.Add((lat, -stretch));
                    rings.Add((lat, stretch > 0f ? (lat < 0f ? -stretch : stretch) : 0f));
                }
                for (int r = 0; r < rings.Count; r++)
                {
                    float lat = rings[r].lat * Mathf.Deg2Rad;
                    for (int k = 0; k <= slices; k++)
                    {
                        float lon = 2f * Mathf.PI * k / slices;
                        var n = new Vector3(Mathf.Cos(lat) * Mathf.Sin(lon), Mathf.Sin(lat), Mathf.Cos(lat) * Mathf.Cos(lon));
                        Add(n * 0.5f + Vector3.up * rings[r].offset, n, new Vector2((float)k / slices, (float)r / (rings.Count - 1)));
                    }
                }
                for (int r = 0; r + 1 < rings.Count; r++)
                    for (int k = 0; k < slices; k++)
                    {
                        int a = r * (slices + 1) + k;
                        Quad(a, a + slices + 1, a + slices + 2, a + 1);
                    }
            }

            /// <summary>Radius 0.5, from y -1 to 1, with capped ends.</summary>
            internal void Cylinder()
            {
                const int slices = 24;
                for (int k = 0; k <= slices; k++)
                {
                    float lon = 2f * Mathf.PI * k / slices;
                    var n = new Vector3(Mathf.Sin(lon), 0f, Mathf.Cos(lon));
                    Add(n * 0.5f + Vector3.down, n, new Vector2((float)k / slices, 0f));
                    Add(n * 0.5f + Vector3.up, n, new Vector2((float)k / slices, 1f));
                }
                for (int k = 0; k < slices; k++) Quad(2 * k, 2 * k + 1, 2 * k + 3, 2 * k + 2);
                foreach (float y in new[] { -1f, 1f })
                {
                    var n = new Vector3(0f, y, 0f);
                    int centre = Add(n, n, new Vector2(0.5f, 0.5f));
                    for (int k = 0; k <= slices; k++)
                    {
                        float lon = 2f * Mathf.PI * k / slices;
                        Add(new Vector3(Mathf.Sin(lon) * 0.5f, y, Mathf.Cos(lon) * 0.5f), n, new Vector2(0.5f + Mathf.Sin(lon) * 0.5f, 0.5f + Mathf.Cos(lon) * 0.5f));
                    }
                    for (int k = 0; k < slices; k++) { m_T.Add(centre); m_T.Add(centre + 1 + k); m_T.Add(centre + 2 + k); }
                }
            }

            /// <summary>10 x 10 units facing up, 10 cells a side.</summary>
            internal void Plane()
            {
                const int cells = 10;
                for (int z = 0; z <= cells; z++)
                    for (int x = 0; x <= cells; x++)
                        Add(new Vector3(5f - x, 0f, 5f - z), Vector3.up, new Vector2((float)x / cells, (float)z / cells));
                for (int z = 0; z < cells; z++)
                    for (int x = 0; x < cells; x++)
                    {
                        int a = z * (cells + 1) + x;
                        Quad(a, a + 1, a + cells + 2, a + cells + 1);
                    }
            }

            /// <summary>1 x 1 unit in the XY plane facing -Z, as Unity's quad.</summary>
            internal void Quad()
            {
                Add(new Vector3(-0.5f, -0.5f, 0f), Vector3.back, new Vector2(0, 0));
                Add(new Vector3(0.5f, -0.5f, 0f), Vector3.back, new Vector2(1, 0));
                Add(new Vector3(-0.5f, 0.5f, 0f), Vector3.back, new Vector2(0, 1));
                Add(new Vector3(0.5f, 0.5f, 0f), Vector3.back, new Vector2(1, 1));
                m_T.AddRange(new[] { 0, 3, 1, 3, 0, 2 });
            }

            internal Mesh ToMesh(string name)
            {
                // Front faces (cross(b - a, c - a)) point along the vertex normals.
                for (int i = 0; i + 2 < m_T.Count; i += 3)
                {
                    int a = m_T[i], b = m_T[i + 1], c = m_T[i + 2];
                    Vector3 face = Vector3.Cross(m_V[b] - m_V[a], m_V[c] - m_V[a]);
                    if (Vector3.Dot(face, m_N[a] + m_N[b] + m_N[c]) < 0f) { m_T[i + 1] = c; m_T[i + 2] = b; }
                }
                var mesh = new Mesh { name = name };
                mesh.SetVertices(m_V);
                mesh.SetNormals(m_N);
                mesh.SetUVs(0, m_UV);
                mesh.SetTriangles(m_T, 0);
                return mesh;
            }
        }
    }
}
