using System;
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// Dresses a mascot figure: MascotGarmentRig on the figure's Visual fits the portrait head,
    /// shoes and silhouette garments to the rig, and a "MascotWardrobe" node on the head carries the
    /// chosen hat. Garment meshes are built once in Visual space and shared by every figure.
    /// </summary>
    public static class MascotWardrobe
    {
        static readonly Dictionary<string, Mesh> Meshes = new();
        static readonly Dictionary<string, Material> Materials = new();

        /// <summary>
        /// A uniform replaces the silhouette garments and the hat, since the costume dresses the
        /// body and head itself.
        /// </summary>
        public static void Build(Transform visual, PlayerCharacterProfile profile, int layer, bool uniform)
        {
            if (visual == null) return;
            if (profile == null) profile = new PlayerCharacterProfile();
            var look = uniform ? new PlayerCharacterProfile { OutfitIndex = profile.OutfitIndex, TrouserIndex = profile.TrouserIndex } : profile;
            var rig = visual.GetComponent<MascotGarmentRig>();
            if (rig == null)
                rig = visual.gameObject.AddComponent<MascotGarmentRig>();
            rig.Apply(look, layer);

            // The node follows the head, so the hat moves with it and removing the node (as
            // NPCController does before a rebuild) takes the hat with it.
            var wardrobe = new GameObject("MascotWardrobe") { layer = layer }.transform;
            wardrobe.SetParent(visual, false);
            rig.AttachToRest(wardrobe, FindBone(visual, "Head") ?? visual);
            if (!uniform) BuildHat(wardrobe, look, layer);
        }

        /// <summary>
        /// Hats are laid out in Visual space over the portrait head, whose top is at y 0.96; the
        /// shapes follow the atelier's HatGlyph drawings in HatNames order.
        /// </summary>
        static void BuildHat(Transform wardrobe, PlayerCharacterProfile profile, int layer)
        {
            Color crown = profile.AccessoryColor, brim = profile.AccessoryBrimColor, band = profile.AccessoryBandColor;
            switch (profile.HatIndex)
            {
                case 1: // fedora
                    Part(wardrobe, "FedoraBrim", Ellipsoid("fedora-brim", new Vector3(0, .86f, 0), new Vector3(.52f, .025f, .5f)), brim, layer);
                    Part(wardrobe, "FedoraCrown", Ellipsoid("fedora-crown", new Vector3(0, .97f, -.01f), new Vector3(.36f, .15f, .34f)), crown, layer);
                    Part(wardrobe, "FedoraBand", Ellipsoid("fedora-band", new Vector3(0, .9f, -.01f), new Vector3(.365f, .035f, .345f)), band, layer);
                    break;
                case 2: // cloche
                    Part(wardrobe, "ClocheCrown", Ellipsoid("cloche-crown", new Vector3(0, .88f, -.02f), new Vector3(.44f, .22f, .42f)), crown, layer);
                    Part(wardrobe, "ClocheBrim", Ellipsoid("cloche-brim", new Vector3(0, .78f, -.02f), new Vector3(.47f, .03f, .45f)), brim, layer);
                    Part(wardrobe, "ClocheBand", Ellipsoid("cloche-band", new Vector3(0, .83f, -.02f), new Vector3(.445f, .035f, .425f)), band, layer);
                    break;
                case 3: // boater
                    Part(wardrobe, "BoaterBrim", Ellipsoid("boater-brim", new Vector3(0, .88f, 0), new Vector3(.62f, .02f, .6f)), brim, layer);
                    Part(wardrobe, "BoaterCrown", Ellipsoid("boater-crown", new Vector3(0, .95f, 0), new Vector3(.34f, .09f, .32f)), crown, layer);
                    Part(wardrobe, "BoaterBand", Ellipsoid("boater-band", new Vector3(0, .92f, 0), new Vector3(.345f, .035f, .325f)), band, layer);
                    break;
                case 4: // top hat
                    Part(wardrobe, "TopHatBrim", Ellipsoid("tophat-brim", new Vector3(0, .87f, 0), new Vector3(.48f, .02f, .46f)), brim, layer);
                    Part(wardrobe, "TopHatCrown", Ellipsoid("tophat-crown", new Vector3(0, 1.1f, 0), new Vector3(.3f, .26f, .28f)), crown, layer);
                    Part(wardrobe, "TopHatBand", Ellipsoid("tophat-band", new Vector3(0, .93f, 0), new Vector3(.305f, .05f, .285f)), band, layer);
                    break;
                case 5: // bowler
                    Part(wardrobe, "BowlerBrim", Ellipsoid("bowler-brim", new Vector3(0, .86f, 0), new Vector3(.45f, .025f, .43f)), brim, layer);
                    Part(wardrobe, "BowlerCrown", Ellipsoid("bowler-crown", new Vector3(0, .93f, 0), new Vector3(.37f, .2f, .35f)), crown, layer);
                    Part(wardrobe, "BowlerBand", Ellipsoid("bowler-band", new Vector3(0, .89f, 0), new Vector3(.375f, .035f, .355f)), band, layer);
                    break;
            }
        }

        /// <summary>Returns the mesh cached under key, building it on first use or after it was destroyed.</summary>
        public static Mesh Cached(string key, Func<Mesh> build)
        {
            if (Meshes.TryGetValue(key, out var mesh) && mesh != null) return mesh;
            mesh = build();
            mesh.name = key;
            mesh.hideFlags = HideFlags.HideAndDontSave;
            Meshes[key] = mesh;
            return mesh;
        }

        /// <summary>A cached ellipsoid with the given centre and radii, in the space of the part that shows it.</summary>
        public static Mesh Ellipsoid(string key, Vector3 center, Vector3 radii) => Cached("ellipsoid/" + key, () =>
        {
            const int rings = 16, segments = 32;
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var uv = new List<Vector2>(); var triangles = new List<int>();
            // Rings run from the top pole down; each repeats its first vertex to close the seam.
            for (int ring = 0; ring <= rings; ring++)
            {
                float polar = Mathf.PI * ring / rings;
                for (int i = 0; i <= segments; i++)
                {
                    float angle = Mathf.PI * 2 * i / segments;
                    var unit = new Vector3(Mathf.Sin(polar) * Mathf.Sin(angle), Mathf.Cos(polar), Mathf.Sin(polar) * Mathf.Cos(angle));
                    vertices.Add(center + new Vector3(unit.x * radii.x, unit.y * radii.y, unit.z * radii.z));
                    normals.Add(new Vector3(unit.x / radii.x, unit.y / radii.y, unit.z / radii.z).normalized);
                    uv.Add(new Vector2(i / (float)segments, 1 - ring / (float)rings));
                }
            }
            // The same winding as MascotGarmentRig's descending lathe rings, so faces point outward.
            for (int ring = 0; ring < rings; ring++)
                for (int i = 0; i < segments; i++)
                {
                    int a = ring * (segments + 1) + i, b = a + 1, c = a + segments + 1, d = c + 1;
                    triangles.AddRange(new[] { a, c, b, b, c, d });
                }
            var mesh = new Mesh();
            mesh.SetVertices(vertices); mesh.SetNormals(normals); mesh.SetUVs(0, uv); mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        });

        /// <summary>A garment piece under parent at its origin, drawn in a matte material of the given colour.</summary>
        public static Transform Part(Transform parent, string name, Mesh mesh, Color color, int layer)
        {
            var part = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)) { layer = layer };
            part.transform.SetParent(parent, false);
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = part.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = MaterialFor(color);
            // Garment pieces are small; the body already casts the figure's shadow.
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return part.transform;
        }

        internal static Transform FindBone(Transform root, params string[] names)
        {
            var bones = root.GetComponentsInChildren<Transform>(true);
            foreach (var name in names)
                foreach (var bone in bones)
                    if (bone.name == name) return bone;
            return null;
        }

        static Material MaterialFor(Color color)
        {
            var key = ColorUtility.ToHtmlStringRGBA(color);
            if (Materials.TryGetValue(key, out var material) && material != null) return material;
            material = new Material(Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard"))
            {
                name = "Garment_" + key,
                color = color,
                hideFlags = HideFlags.HideAndDontSave
            };
            material.SetColor("_BaseColor", color);
            material.SetFloat("_Smoothness", .2f);
            material.enableInstancing = true;
            Materials[key] = material;
            return material;
        }
    }
}
