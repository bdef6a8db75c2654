/*
 * Declares the serializable session, scenario and NPC records, plus a static factory that builds
 * scenery meshes at runtime. StagecraftMesh keeps two static dictionaries: bevelled boxes keyed by
 * exact size, and every other mesh keyed by a string. Prop places a bevelled box at its real size
 * with a matching BoxCollider. SoftenedCube derives a unit-sized copy of that box, meant to be
 * scaled up by a transform. Turned sweeps a 2D profile around the Y axis. Every cached mesh is
 * marked HideAndDontSave and is rebuilt if it has been destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using MurderMystery.Mobile;
using MurderMystery.Mystery;
using MurderMystery.NPC;
using MurderMystery.Player;
using MurderMystery.UI;

namespace MurderMystery.Core
{
    /// <summary>
    /// Plain serializable record whose snake_case field names must match the keys of the data it is
    /// filled from when read by a name-matching serializer such as JsonUtility.
    /// </summary>
    [Serializable]
    public class SessionConfig
    {
        public string session_id;
        public string room_code;
        public string player_id;
        public ScenarioData scenario;
    }

    [Serializable]
    public class ScenarioData
    {
        public int id;
        public string title;
        public string setting;
        public NpcData[] npcs;
    }

    [Serializable]
    public class NpcData
    {
        public int id;
        public string name;
        public string role;
        public int position_index;
    }
}
namespace MurderMystery.Core
{
    /// <summary>
    /// Shared rigid shells with equivalent de-faceted normals for all crisp rectangular forms.
    /// No capsule colliders are attached to the furniture.
    /// </summary>
    public static class StagecraftMesh
    {
        /// <summary>
        /// Bevelled boxes keyed by size; Dictionary compares keys with Vector3.Equals, so sizes
        /// differing by any float amount build separate meshes.
        /// </summary>
        private static readonly Dictionary<Vector3, Mesh> Cache = new();
        /// <summary>
        /// One key space shared by SoftenedCube, Share and Turned, so a profile key equal to a
        /// "soft-cube-" key returns the other method's mesh.
        /// </summary>
        private static readonly Dictionary<string, Mesh> Profiles = new();

        /// <param name="worldSize">Final size in which the gently rounded edge is measured.</param>
        public static Mesh SoftenedCube(Vector3 worldSize)
        {
            // The key is the size's text form, so sizes that print identically share one entry
            // even if not exactly equal.
            var key = $"soft-cube-{worldSize}";
            // Unity's null check treats a destroyed mesh as null, so a destroyed entry is rebuilt
            // rather than returned.
            if (Profiles.TryGetValue(key, out var shared) && shared != null) return shared;

            // Instantiate copies the cached box so the edits below do not alter the mesh Prop
            // hands out for the same size.
            var baseMesh = UnityEngine.Object.Instantiate(RoundedBox(worldSize));
            var vertices = baseMesh.vertices;
            var normals = baseMesh.normals;
            for (var i = 0; i < vertices.Length; i++)
            {
                // Dividing by the size gives a unit cube that keeps the bevel chosen for the full
                // size; for size (2, 0.5, 1) and radius 0.06 the x bevel becomes 0.03 and a
                // transform scale of 2 restores 0.06.
                vertices[i] = new Vector3(
                    vertices[i].x / worldSize.x,
                    vertices[i].y / worldSize.y,
                    vertices[i].z / worldSize.z);
                // Unity bends normals under non-uniform scale by the inverse scale, so
                // pre-multiplying by the size makes the rendered normal point where the full-size
                // box's normal did.
                normals[i] = Vector3.Scale(normals[i], worldSize).normalized;
            }

            baseMesh.vertices = vertices;
            baseMesh.normals = normals;
            baseMesh.RecalculateBounds();
            baseMesh.name = key;
            baseMesh.hideFlags = HideFlags.HideAndDontSave;
            Profiles[key] = baseMesh;
            return baseMesh;
        }

        /// <summary>
        /// When a live mesh already exists under the key, the candidate is destroyed and the stored
        /// mesh returned, so callers must use the return value and drop the candidate.
        /// </summary>
        public static Mesh Share(string key, Mesh candidate)
        {
            if (Profiles.TryGetValue(key, out var shared) && shared != null)
            {
                // Destroy is only allowed in play mode; edit-mode code must use DestroyImmediate.
                if (Application.isPlaying) UnityEngine.Object.Destroy(candidate);
                else UnityEngine.Object.DestroyImmediate(candidate);
                return shared;
            }

            candidate.hideFlags = HideFlags.HideAndDontSave;
            Profiles[key] = candidate;
            return candidate;
        }

        /// <summary>
        /// Each profile point gives the radius (x) and height (y) of a ring around local Y. The
        /// first call with a key fixes the mesh, and later calls ignore their profile and segments.
        /// No collider is added, unlike Prop.
        /// </summary>
        public static GameObject Turned(Transform parent, string name, Vector3 position,
            string profileKey, Vector2[] profile, Material material, int segments = 48)
        {
            if (!Profiles.TryGetValue(profileKey, out var mesh) || mesh == null)
            {
                var vertices = new List<Vector3>();
                var uvs = new List<Vector2>();
                var triangles = new List<int>();
                // Each ring holds segments + 1 vertices, the last repeating the first so U runs 0
                // to 1; with 48 segments a ring has 49 vertices and ring 2 starts at index 98.
                for (var p = 0; p < profile.Length; p++)
                    for (var s = 0; s <= segments; s++)
                    {
                        var angle = s * Mathf.PI * 2f / segments;
                        vertices.Add(new Vector3(Mathf.Sin(angle) * profile[p].x, profile[p].y,
                            Mathf.Cos(angle) * profile[p].x));
                        uvs.Add(new Vector2((float)s / segments, p / (profile.Length - 1f)));
                    }

                for (var section = 0; section < profile.Length - 1; section++)
                    for (var segment = 0; segment < segments; segment++)
                    {
                        // a and b lie on one ring, c and d straight above them on the next; the
                        // two triangles close one quad. A profile needs at least two points to
                        // produce any triangles.
                        var a = section * (segments + 1) + segment;
                        var b = a + 1;
                        var c = a + segments + 1;
                        var d = c + 1;
                        triangles.AddRange(new[] { a, b, c, b, d, c });
                    }

                mesh = new Mesh { name = $"Stagecraft_{profileKey}", hideFlags = HideFlags.HideAndDontSave };
                mesh.SetVertices(vertices);
                mesh.SetUVs(0, uvs);
                mesh.SetTriangles(triangles, 0);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                var normals = mesh.normals;
                // RecalculateNormals shades the duplicated seam vertices from one side each;
                // averaging each ring's first and last normal hides the seam.
                for (var section = 0; section < profile.Length; section++)
                {
                    var left = section * (segments + 1);
                    var right = left + segments;
                    normals[left] = normals[right] = (normals[left] + normals[right]).normalized;
                }
                mesh.normals = normals;
                Profiles[profileKey] = mesh;
            }

            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = material;
            go.isStatic = true;
            return go;
        }

        /// <summary>
        /// The mesh comes from the size cache and is shared by all props of that size. The
        /// collider's default centre matches the origin-centred mesh.
        /// </summary>
        public static GameObject Prop(Transform parent, string name, Vector3 position, Vector3 size, Material material)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.GetComponent<MeshFilter>().sharedMesh = RoundedBox(size);
            go.GetComponent<MeshRenderer>().sharedMaterial = material;
            go.GetComponent<BoxCollider>().size = size;
            go.isStatic = true;
            return go;
        }

        /// <summary>
        /// Each of the six faces gets its own 4x4 vertex grid, giving one bevel strip per edge: 96
        /// vertices and 108 triangles in all.
        /// </summary>
        private static Mesh RoundedBox(Vector3 size)
        {
            if (Cache.TryGetValue(size, out var mesh) && mesh != null) return mesh;

            // The radius is 24% of the thinnest side, capped at 0.06; (1, 0.1, 0.5) gives 0.024,
            // while (2, 1, 1) would give 0.24 and is capped.
            var radius = Mathf.Min(0.06f, Mathf.Min(size.x, Mathf.Min(size.y, size.z)) * 0.24f);
            var half = size * 0.5f;
            var inner = half - Vector3.one * radius;
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();

            var faces = new[]
            {
                (Vector3.forward, Vector3.right, Vector3.up),
                (Vector3.back, Vector3.left, Vector3.up),
                (Vector3.right, Vector3.back, Vector3.up),
                (Vector3.left, Vector3.forward, Vector3.up),
                (Vector3.up, Vector3.right, Vector3.back),
                (Vector3.down, Vector3.right, Vector3.forward)
            };

            foreach (var (normal, right, up) in faces)
            {
                var start = vertices.Count;
                var outwardDistance = Mathf.Abs(Vector3.Dot(normal, half));
                var rightDistance = Mathf.Abs(Vector3.Dot(right, half));
                var upDistance = Mathf.Abs(Vector3.Dot(up, half));
                // Edge, one radius in, then mirrored: the outer ring of cells forms the bevel and
                // the centre cell the flat face.
                var rows = new[] { -upDistance, -upDistance + radius, upDistance - radius, upDistance };
                var columns = new[] { -rightDistance, -rightDistance + radius, rightDistance - radius, rightDistance };
                for (var row = 0; row < 4; row++)
                for (var column = 0; column < 4; column++)
                {
                    var rectangularPoint = normal * outwardDistance + right * columns[column] + up * rows[row];
                    // Clamping into the inner box and pushing back out by the radius leaves
                    // flat-face points with the face normal and slants edge points at 45°.
                    // Neighbouring faces compute the same point and normal for a shared edge, so
                    // no shading seam appears.
                    var interior = new Vector3(
                        Mathf.Clamp(rectangularPoint.x, -inner.x, inner.x),
                        Mathf.Clamp(rectangularPoint.y, -inner.y, inner.y),
                        Mathf.Clamp(rectangularPoint.z, -inner.z, inner.z));
                    var direction = (rectangularPoint - interior).normalized;
                    vertices.Add(interior + direction * radius);
                    normals.Add(direction);
                    uvs.Add(new Vector2((columns[column] + rightDistance) / (2f * rightDistance),
                        (rows[row] + upDistance) / (2f * upDistance)));
                }

                for (var row = 0; row < 3; row++)
                for (var column = 0; column < 3; column++)
                {
                    var a = start + row * 4 + column;
                    var b = a + 1;
                    var c = a + 4;
                    var d = c + 1;
                    triangles.AddRange(new[] { a, b, c, b, d, c });
                }
            }

            mesh = new Mesh { name = "Stagecraft_Bevel_" + size, hideFlags = HideFlags.HideAndDontSave };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            Cache[size] = mesh;
            return mesh;
        }
    }
}
