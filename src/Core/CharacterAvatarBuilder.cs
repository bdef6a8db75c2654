/*
 * Builds the visible body of a character under its transform and returns a Rig of handles for
 * later limb motion. Build first tries to instantiate a prefab from Resources, normalising its
 * height and swapping its materials. If no prefab is found, it generates a low-poly mascot from
 * procedural meshes, and MascotWardrobe is then layered on top of either result. Meshes,
 * materials, the prefab lookup and the prefab's measured bounds are cached in static fields shared
 * by every avatar, and EnsureMeshes must run before any builder that passes the static mesh fields
 * to Part. BuildEditorial is a richer suited-figure builder driven by the profile's body, jacket,
 * face, hair and accessory indices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    public static class CharacterAvatarBuilder
    {
        /// <summary>
        /// Material cache shared by every avatar, keyed by colour, smoothness and metallic (see
        /// MaterialFor). Parts with equal keys share one material instance, so any edit to a
        /// sharedMaterial fetched from a part reaches every other part with that key.
        /// </summary>
        private static readonly Dictionary<string, Material> Materials = new();
        /// <summary>
        /// The procedural meshes below are created at most once by EnsureMeshes and then reused by
        /// every avatar. Each carries HideAndDontSave, so the static fields own them across scene
        /// loads.
        /// </summary>
        private static Mesh _sphere;
        private static Mesh _head;
        private static Mesh _hairCap;
        private static Mesh _roundedBox;
        private static Mesh _torso;
        private static Mesh _cylinder;
        private static Mesh _torus;
        private static Mesh _wedge;
        private static Mesh _limb;
        private static Mesh _mascotShirt;
        private static Mesh _mascotCollar;
        private static Mesh _mascotSleeve;
        private static Mesh _mascotPants;
        private static Mesh _mascotEyeLeft;
        private static Mesh _mascotEyeRight;
        private static Mesh _mascotRoundedBox;
        /// <summary>
        /// Path relative to a Resources folder, passed to Resources.Load.
        /// </summary>
        private const string MeshyMascotResourcePath = "Mascot/MeshyMascot";
        /// <summary>
        /// Holds the Resources.Load result; it stays null when no asset exists at the path.
        /// </summary>
        private static GameObject _meshyMascotPrefab;
        /// <summary>
        /// Set after the first lookup, so a missing prefab is remembered and Resources.Load is not
        /// retried on every spawn.
        /// </summary>
        private static bool _meshyMascotLookupAttempted;
        // Reset automatically when the cached prefab changes (e.g. different asset loaded).
        private static GameObject _meshyMascotBoundsPrefab;
        /// <summary>
        /// Union of the prefab instance's renderer bounds in Visual space, measured before any
        /// rescale; valid only while _meshyMascotSourceBoundsCached is true.
        /// </summary>
        private static Bounds _meshyMascotSourceBounds;
        private static bool _meshyMascotSourceBoundsCached;
        /// <summary>
        /// Maps a source texture to the opaque replacement material built for it, so every renderer
        /// slot that uses the same texture shares one material.
        /// </summary>
        private static readonly Dictionary<Texture, Material> MeshyMaterials = new();
        /// <summary>
        /// Property IDs are resolved once. They are set through MaterialPropertyBlocks, so
        /// per-character shirt and trouser colours never create extra material instances.
        /// </summary>
        private static readonly int ShirtColorProperty = Shader.PropertyToID("_ShirtColor");
        private static readonly int PantsColorProperty = Shader.PropertyToID("_PantsColor");

        /// <summary>
        /// Handles returned to callers. Visual is the root created under the character. The limb
        /// fields are pivot transforms on the procedural path and skeleton bones on the prefab
        /// path, where any of them may be null. Animator is only assigned on the prefab path.
        /// </summary>
        public sealed class Rig
        {
            public Transform Visual { get; internal set; }
            public Animator Animator { get; internal set; }
            public Transform LeftArm { get; internal set; }
            public Transform RightArm { get; internal set; }
            public Transform LeftLeg { get; internal set; }
            public Transform RightLeg { get; internal set; }
        }

        /// <summary>
        /// A null profile is replaced with a default one and validated before any colour or index
        /// is read. portraitPose reaches only the procedural fallback, because the prefab path
        /// ignores it.
        /// </summary>
        public static Rig Build(Transform character, PlayerCharacterProfile profile, int layer, bool isPlayer, bool portraitPose = false)
        {
            if (profile == null)
            {
                profile = new PlayerCharacterProfile();
            }

            profile.Validate();
            // The prefab path is preferred. EnsureMeshes runs only on fallback, so procedural
            // meshes are never generated while a prefab is available.
            if (!TryBuildMeshyMascot(character, profile, layer, out var rig))
            {
                EnsureMeshes();
                rig = BuildMascot(character, profile, layer, portraitPose);
            }
            // Both paths end here, so the wardrobe is attached under rig.Visual whichever body was
            // built.
            MascotWardrobe.Build(rig.Visual, profile, layer, false);
            return rig;
        }

        /// <summary>
        /// Returns false only when no prefab could be loaded. Once a prefab exists it always
        /// returns true with a rig, even if bones are missing.
        /// </summary>
        private static bool TryBuildMeshyMascot(Transform character, PlayerCharacterProfile profile, int layer, out Rig rig)
        {
            rig = null;
            // Resources.Load runs on the first call only; later calls reuse the stored reference,
            // including a stored null.
            if (!_meshyMascotLookupAttempted)
            {
                _meshyMascotPrefab = Resources.Load<GameObject>(MeshyMascotResourcePath);
                _meshyMascotLookupAttempted = true;
            }

            if (_meshyMascotPrefab == null)
            {
                return false;
            }

            // Raises the global quality setting for skin weights on every build, which affects all
            // skinned meshes in the running application, not only this avatar.
            QualitySettings.skinWeights = SkinWeights.Unlimited;
            var visual = new GameObject("Visual").transform;
            visual.SetParent(character, false);
            visual.gameObject.layer = layer;
            // worldPositionStays false keeps the prefab's own local transform under Visual. The
            // bounds measured below assume the instance still has that transform.
            var mascot = Object.Instantiate(_meshyMascotPrefab, visual, false);
            mascot.name = "MeshyMascotModel";
            SetLayerRecursively(mascot.transform, layer);

            // Passing true includes renderers on inactive children.
            var renderers = mascot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (var r = 0; r < renderers.Length; r++)
            {
                // Keeps skinning and bounds updating while the renderer is off screen. Without
                // this, an animated limb leaving the stale bounds could cause the body to be
                // culled.
                renderers[r].updateWhenOffscreen = true;
            }
            // Cache source bounds — prefab->BakeMesh per call is expensive during agent spawn.
            if (!_meshyMascotSourceBoundsCached || _meshyMascotBoundsPrefab != _meshyMascotPrefab)
            {
                // Baking measures the real skinned pose rather than the renderers' declared local
                // bounds. The cache is recomputed only when a different prefab reference is
                // loaded.
                _meshyMascotSourceBounds = CalculateLocalRendererBounds(visual, bakeSkinnedMeshes: true);
                _meshyMascotBoundsPrefab = _meshyMascotPrefab;
                _meshyMascotSourceBoundsCached = true;
            }
            var sourceBounds = _meshyMascotSourceBounds;
            // Skips rescaling when the measured height is effectively zero, for example when no
            // renderer was found and the bounds stayed at default. This avoids a huge or infinite
            // scale, and the prefab keeps its native size.
            if (sourceBounds.size.y > 0.001f)
            {
                // Normalises the model to 1.96 units tall, with its lowest point at y = -1 and its
                // x/z centre on the Visual origin. Example: height 0.98 and min.y -0.1 give scale
                // 2 and a y offset of -1 + 0.2 = -0.8. The foot then lands at -0.1*2 - 0.8 = -1
                // and the top at -1 + 1.96 = 0.96.
                var scale = 1.96f / sourceBounds.size.y;
                mascot.transform.localScale = Vector3.one * scale;
                mascot.transform.localPosition = new Vector3(
                    -sourceBounds.center.x * scale,
                    -1f - (sourceBounds.min.y * scale),
                    -sourceBounds.center.z * scale);
            }

            for (var i = 0; i < renderers.Length; i++)
            {
                // A single renderer keeps a plain name; several get index suffixes such as
                // MeshyMascotBody.0 and MeshyMascotBody.1.
                renderers[i].gameObject.name = renderers.Length == 1 ? "MeshyMascotBody" : $"MeshyMascotBody.{i}";
                renderers[i].updateWhenOffscreen = true;
                // Every material slot is mapped through MeshyMaterialFor and the whole array is
                // assigned back, since writing into the array returned by sharedMaterials does not
                // change the renderer.
                var sharedMaterials = renderers[i].sharedMaterials;
                var replacementMaterials = new Material[sharedMaterials.Length];
                for (var j = 0; j < sharedMaterials.Length; j++)
                {
                    replacementMaterials[j] = MeshyMaterialFor(sharedMaterials[j]);
                }
                renderers[i].sharedMaterials = replacementMaterials;
                // A fresh block per renderer carries the profile's outfit and trouser colours.
                // Only a shader that declares _ShirtColor and _PantsColor reads them, such as one
                // kept unchanged by MeshyMaterialFor.
                var mascotMaterialBlock = new MaterialPropertyBlock();
                mascotMaterialBlock.SetColor(ShirtColorProperty, profile.OutfitColor);
                mascotMaterialBlock.SetColor(PantsColorProperty, profile.TrouserColor);
                renderers[i].SetPropertyBlock(mascotMaterialBlock);
            }

            // Names are matched exactly with a depth-first search, and the first match wins. The
            // leg handles are the upper-leg bones, so swinging them moves the whole leg.
            var leftArm = FindDescendant(mascot.transform, "LeftArm");
            var rightArm = FindDescendant(mascot.transform, "RightArm");
            var leftLeg = FindDescendant(mascot.transform, "LeftUpLeg");
            var rightLeg = FindDescendant(mascot.transform, "RightUpLeg");
            // Missing bones only produce a warning; the rig is still returned with null limb
            // fields, so callers animating limbs must tolerate nulls.
            if (leftArm == null || rightArm == null || leftLeg == null || rightLeg == null)
            {
                Debug.LogWarning("Meshy mascot loaded without the expected four motion bones; the character will render but procedural motion is disabled.");
            }

            rig = new Rig
            {
                Visual = visual,
                Animator = mascot.GetComponentInChildren<Animator>(true),
                LeftArm = leftArm,
                RightArm = rightArm,
                LeftLeg = leftLeg,
                RightLeg = rightLeg,
            };
            return true;
        }

        /// <summary>
        /// A material already on the colour-zone shader is returned as is, so the shirt and pants
        /// property block can recolour it. Any other material, including null, is replaced by a
        /// matte opaque Lit material. That material takes the first texture found among _BaseMap,
        /// _MainTex and _EmissionMap, in that order.
        /// </summary>
        private static Material MeshyMaterialFor(Material source)
        {
            if (source != null && source.shader != null && source.shader.name == "Mystery/Meshy Mascot Color Zones")
            {
                return source;
            }

            Texture sourceTexture = null;
            if (source != null)
            {
                if (source.HasProperty("_BaseMap"))
                {
                    sourceTexture = source.GetTexture("_BaseMap");
                }
                if (sourceTexture == null && source.HasProperty("_MainTex"))
                {
                    sourceTexture = source.GetTexture("_MainTex");
                }
                if (sourceTexture == null && source.HasProperty("_EmissionMap"))
                {
                    sourceTexture = source.GetTexture("_EmissionMap");
                }
            }

            // The implicit bool check on `cached` also rejects a destroyed material. In that case
            // a new one is built and overwrites the stale entry further down.
            if (sourceTexture != null && MeshyMaterials.TryGetValue(sourceTexture, out var cached) && cached)
            {
                return cached;
            }

            // URP Lit is preferred; Shader.Find returns null when that shader is absent, and the
            // built-in Standard shader is used instead.
            var material = new Material(Shader.Find("Universal Render Pipeline/Lit")
                ?? Shader.Find("Standard"));
            material.name = "MeshyMascot_OpaqueMatte";
            material.color = Color.white;
            // HideAndDontSave keeps the material out of saved scenes and away from scene
            // unloading; the MeshyMaterials cache holds it for the lifetime of the process.
            material.hideFlags = HideFlags.HideAndDontSave;
            material.enableInstancing = true;
            if (sourceTexture != null)
            {
                material.mainTexture = sourceTexture;
                if (material.HasProperty("_BaseMap"))
                {
                    material.SetTexture("_BaseMap", sourceTexture);
                }
            }
            // Each property is guarded because the Standard fallback lacks some URP-only
            // properties such as _BaseColor and _EnvironmentReflections.
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", Color.white);
            }
            if (material.HasProperty("_Metallic"))
            {
                material.SetFloat("_Metallic", 0f);
            }
            if (material.HasProperty("_Smoothness"))
            {
                material.SetFloat("_Smoothness", 0.16f);
            }
            if (material.HasProperty("_SpecularHighlights"))
            {
                material.SetFloat("_SpecularHighlights", 0f);
            }
            if (material.HasProperty("_EnvironmentReflections"))
            {
                material.SetFloat("_EnvironmentReflections", 0f);
            }
            // Emission is switched off, so a texture taken from _EmissionMap is only used as the
            // base colour and does not glow.
            material.DisableKeyword("_EMISSION");
            // Only textured results are cached. A source with no texture gets a new material on
            // every call.
            if (sourceTexture != null)
            {
                MeshyMaterials[sourceTexture] = material;
            }
            return material;
        }

        /// <summary>
        /// Pre-order depth-first search that tests the root itself first. It returns the first
        /// transform whose name matches exactly, or null when the subtree has none.
        /// </summary>
        private static Transform FindDescendant(Transform root, string name)
        {
            if (root.name == name)
            {
                return root;
            }
            for (var i = 0; i < root.childCount; i++)
            {
                var result = FindDescendant(root.GetChild(i), name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Recurses over every child, inactive ones included, because childCount and GetChild do
        /// not skip inactive objects.
        /// </summary>
        private static void SetLayerRecursively(Transform root, int layer)
        {
            root.gameObject.layer = layer;
            for (var i = 0; i < root.childCount; i++)
            {
                SetLayerRecursively(root.GetChild(i), layer);
            }
        }

        /// <summary>
        /// Returns the union of all renderer bounds under root, expressed in root's local space.
        /// With bakeSkinnedMeshes, skinned renderers are measured from their current posed
        /// vertices; otherwise the 8 corners of their localBounds are used. Mesh renderers
        /// contribute the 8 corners of their shared mesh bounds, and if nothing contributes a
        /// point, a default Bounds with zero size is returned.
        /// </summary>
        private static Bounds CalculateLocalRendererBounds(Transform root, bool bakeSkinnedMeshes = false)
        {
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            var hasBounds = false;
            // The first point seeds the box via hasBounds, so the origin held by the default
            // Bounds is never pulled into the union.
            var combined = new Bounds();
            Mesh bakedMesh = null;
            if (bakeSkinnedMeshes)
            {
                // A single scratch mesh is reused for every skinned renderer. 32-bit indices let
                // it hold baked meshes with more than 65,535 vertices.
                bakedMesh = new Mesh { name = "MeshyMascotBoundsBake", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, hideFlags = HideFlags.HideAndDontSave };
            }
            try
            {
                for (var rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
                {
                    if (renderers[rendererIndex] is SkinnedMeshRenderer skinned)
                    {
                        if (bakeSkinnedMeshes)
                        {
                            // Clearing before each bake stops the previous renderer's vertices
                            // from leaking into this one's measurement.
                            bakedMesh.Clear(false);
                            skinned.BakeMesh(bakedMesh);
                            foreach (var point in bakedMesh.vertices)
                            {
                                // Baked vertices are treated as local to the renderer's transform:
                                // each goes to world space through that transform and then into
                                // root space.
                                var localPoint = root.InverseTransformPoint(skinned.transform.TransformPoint(point));
                                if (!hasBounds)
                                {
                                    combined = new Bounds(localPoint, Vector3.zero);
                                    hasBounds = true;
                                }
                                else
                                {
                                    combined.Encapsulate(localPoint);
                                }
                            }
                            continue;
                        }

                        var localBounds = skinned.localBounds;
                        var min = localBounds.min;
                        var max = localBounds.max;
                        // The three low bits of the index pick min or max per axis: bit 0 for x,
                        // bit 1 for y, bit 2 for z. Example: index 5 (binary 101) gives (max.x,
                        // min.y, max.z). Transforming all 8 corners keeps a rotated renderer fully
                        // enclosed.
                        for (var cornerIndex = 0; cornerIndex < 8; cornerIndex++)
                        {
                            var localCorner = new Vector3(
                                (cornerIndex & 1) == 0 ? min.x : max.x,
                                (cornerIndex & 2) == 0 ? min.y : max.y,
                                (cornerIndex & 4) == 0 ? min.z : max.z);
                            var point = root.InverseTransformPoint(renderers[rendererIndex].transform.TransformPoint(localCorner));
                            if (!hasBounds)
                            {
                                combined = new Bounds(point, Vector3.zero);
                                hasBounds = true;
                            }
                            else
                            {
                                combined.Encapsulate(point);
                            }
                        }
                        continue;
                    }
                    // Non-skinned renderers count only when a MeshFilter with a mesh is present;
                    // any other renderer is skipped.
                    var filter = renderers[rendererIndex].GetComponent<MeshFilter>();
                    if (filter == null || filter.sharedMesh == null)
                    {
                        continue;
                    }
                    var meshBounds = filter.sharedMesh.bounds;
                    var min2 = meshBounds.min;
                    var max2 = meshBounds.max;
                    for (var i = 0; i < 8; i++)
                    {
                        var localCorner = new Vector3((i & 1) == 0 ? min2.x : max2.x, (i & 2) == 0 ? min2.y : max2.y, (i & 4) == 0 ? min2.z : max2.z);
                        var point = root.InverseTransformPoint(renderers[rendererIndex].transform.TransformPoint(localCorner));
                        if (!hasBounds)
                        {
                            combined = new Bounds(point, Vector3.zero);
                            hasBounds = true;
                        }
                        else
                        {
                            combined.Encapsulate(point);
                        }
                    }
                }
            }
            finally
            {
                // The finally block frees the scratch mesh even if baking throws. Destroy is
                // deferred and only valid in play mode, so edit-time calls use DestroyImmediate.
                if (bakedMesh != null)
                {
                    if (Application.isPlaying)
                    {
                        Object.Destroy(bakedMesh);
                    }
                    else
                    {
                        Object.DestroyImmediate(bakedMesh);
                    }
                }
            }
            return combined;
        }

        /// <summary>
        /// Procedural fallback body in Visual space, with the head near y 0.58 and the shoe bottoms
        /// near -0.89. Shirt and trousers take the profile colours, while skin, eye ink and shoe
        /// colours are fixed here. Legs and arms hang from pivots at the hips and shoulders, so
        /// rotating a pivot swings its whole limb.
        /// </summary>
        private static Rig BuildMascot(Transform character, PlayerCharacterProfile profile, int layer, bool portraitPose)
        {
            var visual = new GameObject("Visual").transform;
            visual.SetParent(character, false);
            visual.gameObject.layer = layer;
            var shirt = profile.OutfitColor;
            var pants = profile.TrouserColor;
            var face = new Color(0.98f, 0.82f, 0.68f);
            var ink = new Color(0.018f, 0.016f, 0.014f);
            var shoes = new Color(0.18f, 0.12f, 0.08f);
            // The shirt mesh is authored in final coordinates, which is why it is placed with a
            // zero position and unit scale.
            Part(visual, "MascotShirt", _mascotShirt, Vector3.zero, Vector3.one,
                shirt, layer, 0.13f);

            // Hip pivots sit at x ±0.215, y -0.28; the leg parts are offset downward from them.
            var legL = Pivot(visual, "LegPivot_L", new Vector3(-.215f, -.28f, 0), layer);
            var legR = Pivot(visual, "LegPivot_R", new Vector3(.215f, -.28f, 0), layer);
            BuildMascotLeg(legL, pants, shoes, true, layer);
            BuildMascotLeg(legR, pants, shoes, false, layer);

            var armL = Pivot(visual, "ArmPivot_L", new Vector3(-.38f, .23f, 0), layer);
            var armR = Pivot(visual, "ArmPivot_R", new Vector3(.38f, .23f, 0), layer);
            // The arm builders must run after the pivots exist, because every sleeve and hand is
            // parented to a pivot rather than to Visual.
            BuildMascotArm(armL, shirt, face, true, layer);
            BuildMascotArm(armR, shirt, face, false, layer);
            // With the arms hanging along -y, -4° on the left and +4° on the right about z tip
            // each hand slightly away from the body.
            if (portraitPose)
            {
                armL.localRotation = Quaternion.Euler(0, 0, -4);
                armR.localRotation = Quaternion.Euler(0, 0, 4);
            }

            // These centre and half-size values (0.43, 0.46, 0.39 at y 0.575, z 0.08) are the same
            // ellipsoid that CreateMascotEyePatchMesh projects its vertices onto. Changing the
            // head here without changing that method would make the eyes float or sink.
            Part(visual, "MascotHead", _head, new Vector3(0f, 0.575f, 0.08f),
                new Vector3(0.43f, 0.46f, 0.39f), face, layer, 0.20f);
            // side takes only -1 and 1, mirroring each ear across x.
            for (var side = -1; side <= 1; side += 2)
            {
                var ear = side < 0 ? "L" : "R";
                Part(visual, "MascotEar." + ear, _sphere,
                    new Vector3(side * 0.421f, 0.57f, 0.074f),
                    new Vector3(0.025f, 0.045f, 0.025f),
                    face, layer, 0.20f);
            }
            for (var side = -1; side <= 1; side += 2)
            {
                var eye = side < 0 ? "L" : "R";
                // The eye patches are built in head-centred coordinates without the head's z
                // offset; placing them at z 0.08 restores that offset.
                Part(visual, "MascotEye." + eye, side < 0 ? _mascotEyeLeft : _mascotEyeRight, new Vector3(0f, 0f, 0.08f),
                    Vector3.one,
                    ink, layer, 0.08f);
            }
            Part(visual, "ShirtCollar", _mascotCollar, Vector3.zero, Vector3.one,
                shirt, layer, 0.13f);

            // The procedural rig has no Animator; callers animate through the pivot transforms.
            return new Rig { Visual = visual, LeftArm = armL, RightArm = armR, LeftLeg = legL, RightLeg = legR };
        }

        /// <summary>
        /// The sleeve mesh spans y ±0.5, so a scale of 0.58 at -0.23 covers about y 0.06 to -0.52
        /// below the shoulder pivot. The hand sphere of half-height 0.115 at -0.625 starts near the
        /// sleeve's lower end, and sign mirrors the 10° tilt and the hand's x offset for the two
        /// sides.
        /// </summary>
        private static void BuildMascotArm(Transform pivot, Color shirt, Color face, bool left, int layer)
        {
            var side = left ? "L" : "R";
            var sign = left ? -1f : 1f;
            Part(pivot, "MascotSleeve." + side, _mascotSleeve, new Vector3(0, -.23f, 0), new Vector3(.27f, .58f, .29f),
                shirt, layer, 0.13f, Quaternion.Euler(0, 0, sign * 10f));
            Part(pivot, "MascotHand." + side, _sphere, new Vector3(sign * .05f, -.625f, .01f),
                new Vector3(.105f, .115f, .105f), face, layer, 0.20f);
        }

        /// <summary>
        /// The pants mesh spans y ±0.5, so a scale of 0.48 at -0.24 fills y 0 to -0.48 under the
        /// hip pivot. The shoe is then placed below that span.
        /// </summary>
        private static void BuildMascotLeg(Transform pivot, Color pants, Color shoes, bool left, int layer)
        {
            var side = left ? "L" : "R";
            Part(pivot, "MascotPants." + side, _mascotPants, new Vector3(0, -.24f, 0),
                new Vector3(.44f, .48f, .36f), pants, layer, 0.16f);
            // Each foot is a rounded box resting exactly on the
            // trouser hem. There is no parallel sole or painted shadow offset.
            Part(pivot, "MascotShoe." + side, _mascotRoundedBox, new Vector3(0, -.545f, .035f),
                new Vector3(.42f, .125f, .54f), shoes, layer, 0.22f);
        }

        /// <summary>
        /// Alternative, more detailed builder. It first asks
        /// OriginalCharacterAvatarBuilder.TryBuild for a rig and returns it on success. Otherwise
        /// it assembles a suited figure from procedural parts, with proportions, jacket cut, face,
        /// hair and accessory chosen by profile indices, and out-of-range indices fall to each
        /// switch's default branch.
        /// </summary>
        private static Rig BuildEditorial(Transform character, PlayerCharacterProfile profile, int layer, bool isPlayer, bool portraitPose = false)
        {
            if (profile == null) profile = new PlayerCharacterProfile();
            profile.Validate();
            if (OriginalCharacterAvatarBuilder.TryBuild(character, profile, layer, isPlayer, portraitPose, out var compositeRig))
                return compositeRig;
            // Must run before any Part call below, because every part references the static mesh
            // fields.
            EnsureMeshes();
            var visual = new GameObject("Visual").transform;
            visual.SetParent(character, false); visual.gameObject.layer = layer;
            var skin = profile.SkinColor; var hair = profile.HairColor; var jacket = profile.OutfitColor;
            var trousers = profile.TrouserColor; var accessoryColor = profile.AccessoryColor;
            var shirt = new Color(.91f, .89f, .82f); var ink = new Color(.028f, .024f, .026f);
            var lip = new Color(.34f, .055f, .065f); var gold = new Color(.88f, .63f, .18f);
            var deep = new Color(.045f, .035f, .03f); var jacketDeep = Color.Lerp(jacket, Color.black, .26f);
            var jacketLight = Color.Lerp(jacket, Color.white, .12f);
            var trouserDeep = Color.Lerp(trousers, Color.black, .25f);
            var jacketStyle = profile.JacketStyleIndex;
            // BodyTypeIndex 0 gives 0.9, 2 gives 1.09, 3 gives 0.94, and any other value gives 1.
            // Type 3 also stretches the whole Visual by 1.055 in y, so the head and limbs are
            // stretched too. Example: type 2 puts the hip pivots at ±0.148*1.09 ≈ ±0.161.
            float bodyScale = profile.BodyTypeIndex switch { 0 => .9f, 2 => 1.09f, 3 => .94f, _ => 1}; var bellyScale = profile.BodyTypeIndex == 3 ? 1.055f : 1;
            visual.localScale = new Vector3(1, bellyScale, 1);
            var shoulderHalf = .148f * bodyScale;
            var legL = Pivot(visual, "LegPivot_L", new Vector3(-shoulderHalf, -.28f, 0), layer);
            var legR = Pivot(visual, "LegPivot_R", new Vector3(shoulderHalf, -.28f, 0), layer);
            BuildLeg(legL, trousers, trouserDeep, deep, -1, layer); BuildLeg(legR, trousers, trouserDeep, deep, 1, layer);
            // Jacket style 5 gets a shorter, higher body: torso height 0.54 + 0.045 = 0.585
            // centred at y 0.09. Every other style is 0.665 tall at y 0.06, so its hem reaches
            // about 0.06 - 0.3325 ≈ -0.27.
            var hemline = jacketStyle == 5 ? .54f : .62f; var hemRemoval = jacketStyle == 5 ? .075f : .045f;
            // Smoothness depends on the style: 0.48 for style 4, 0.68 for style 2, and 0.38 for
            // the rest.
            Part(visual, "JacketTorso", _torso, new Vector3(0, hemRemoval + .015f, 0), new Vector3(.72f * bodyScale, hemline + .045f, .34f), jacket, layer, jacketStyle == 4 ? .48f : jacketStyle == 2 ? .68f : .38f);
            Part(visual, "ShirtBib", _torso, new Vector3(0, .17f, .188f), new Vector3(.215f, .32f, .026f), shirt, layer, .3f);
            // Styles 3 and 5 omit the waistcoat panel.
            if (jacketStyle != 3 && jacketStyle != 5) Part(visual, "Waistcoat", _torso, new Vector3(0, -.045f, .205f), new Vector3(.255f, .31f, .026f), jacketDeep, layer, .4f);
            Part(visual, "Lapel_L", _wedge, new Vector3(-.105f, .19f, .215f), new Vector3(.145f, .205f, .022f), jacketLight, layer, .48f, Quaternion.Euler(0, 0, -4));
            // The negative x scale mirrors the wedge, so the right lapel is the left one
            // reflected.
            Part(visual, "Lapel_R", _wedge, new Vector3(.105f, .19f, .215f), new Vector3(-.145f, .205f, .022f), jacketLight, layer, .48f, Quaternion.Euler(0, 0, 4));
            Part(visual, "Collar_L", _wedge, new Vector3(-.055f, .335f, .218f), new Vector3(.09f, .085f, .016f), shirt, layer, .28f, Quaternion.Euler(0, 0, -8));
            Part(visual, "Collar_R", _wedge, new Vector3(.055f, .335f, .218f), new Vector3(-.09f, .085f, .016f), shirt, layer, .28f, Quaternion.Euler(0, 0, 8));
            // Rotating the wedge 180° about z points the tie's tip downward. The player gets a
            // gold tie and everyone else a lip-coloured one.
            Part(visual, "Tie", _wedge, new Vector3(0, .225f, .235f), new Vector3(.05f, .17f, .014f), isPlayer ? gold : lip, layer, .34f, Quaternion.Euler(0, 0, 180));
            Part(visual, "PocketSquare", _wedge, new Vector3(-.245f * bodyScale, .105f, .214f), new Vector3(.075f, .05f, .012f), shirt, layer, .26f);
            Part(visual, "PocketWelt", _roundedBox, new Vector3(-.245f * bodyScale, .074f, .216f), new Vector3(.125f, .016f, .01f), jacketDeep, layer, .3f);
            // Runs after the base torso so the style parts sit over the jacket front.
            BuildJacketStyleDetails(visual, jacketStyle, jacket, jacketDeep, jacketLight, gold, layer);
            Part(visual, "Neck", _cylinder, new Vector3(0, .405f, 0), new Vector3(.105f, .13f, .105f), skin, layer, .36f);
            var armL = Pivot(visual, "ArmPivot_L", new Vector3(-.405f * bodyScale, .285f, 0), layer); var armR = Pivot(visual, "ArmPivot_R", new Vector3(.405f * bodyScale, .285f, 0), layer);
            BuildArm(armL, skin, jacket, jacketDeep, shirt, -1, layer); BuildArm(armR, skin, jacket, jacketDeep, shirt, 1, layer);
            if (portraitPose) { armL.localRotation = Quaternion.Euler(0, 0, -5); armR.localRotation = Quaternion.Euler(0, 0, 5); }
            // Each FaceIndex gets slightly different head proportions. Ear placement below reads
            // headScale.x, so the ears follow the chosen width.
            var headScale = profile.FaceIndex switch{0=>new Vector3(.188f,.216f,.184f),1=>new Vector3(.183f,.222f,.181f),2=>new Vector3(.192f,.212f,.187f),3=>new Vector3(.185f,.224f,.183f),_=>new Vector3(.188f,.218f,.184f)};
            Part(visual, "Head", _head, new Vector3(0, .695f, .015f), headScale, skin, layer, .32f);
            // The ears are tinted 2.5% toward the lip colour and placed at 94% of the head's
            // half-width.
            var earSkin = Color.Lerp(skin, lip, .025f);
            Part(visual, "Ear_L", _sphere, new Vector3(-headScale.x * .94f, .693f, 0), new Vector3(.02f, .034f, .018f), earSkin, layer, .28f);
            Part(visual, "Ear_R", _sphere, new Vector3(headScale.x * .94f, .693f, 0), new Vector3(.02f, .034f, .018f), earSkin, layer, .28f);
            // BuildHair must run before BuildAccessory, because the hat case in BuildAccessory
            // hides hair parts by looking up their names.
            BuildFace(visual, profile.FaceIndex, .695f, skin, hair, ink, lip, layer); BuildHair(visual, profile.HairStyleIndex, .695f, hair, layer);
            BuildAccessory(visual, profile.AccessoryIndex, .695f, accessoryColor, profile.AccessoryBrimColor, profile.AccessoryBandColor, layer);
            // The torus lies in the XZ plane, so a 90° turn about x stands the pin facing forward;
            // only the player gets it.
            if (isPlayer) Part(visual, "InvestigatorPin", _torus, new Vector3(-.275f * bodyScale, .16f, .225f), Vector3.one * .034f, gold, layer, .82f, Quaternion.Euler(90, 0, 0), .85f);
            return new Rig { Visual = visual, LeftArm = armL, RightArm = armR, LeftLeg = legL, RightLeg = legR };
        }

        /// <summary>
        /// side is -1 or 1 and mirrors the seam and thumb x offsets and the sleeve and thumb tilts.
        /// The parts stack downward from the shoulder pivot: sleeve, then cuff near -0.49, then
        /// hand near -0.585.
        /// </summary>
        private static void BuildArm(Transform pivot, Color skin, Color jacket, Color deep, Color shirt, float side, int layer)
        {
            Part(pivot, "Sleeve", _limb, new Vector3(0, -.235f, 0), new Vector3(.145f, .48f, .15f), jacket, layer, .34f, Quaternion.Euler(0, 0, side * 2.5f));
            Part(pivot, "SleeveSeam", _roundedBox, new Vector3(side * .006f, -.335f, .079f), new Vector3(.012f, .2f, .009f), deep, layer, .24f);
            Part(pivot, "Cuff", _cylinder, new Vector3(0, -.49f, 0), new Vector3(.112f, .052f, .112f), shirt, layer, .34f);
            Part(pivot, "Hand", _head, new Vector3(0, -.585f, .008f), new Vector3(.047f, .07f, .043f), skin, layer, .31f);
            Part(pivot, "Thumb", _sphere, new Vector3(side * .036f, -.578f, .030f), new Vector3(.013f, .028f, .013f), skin, layer, .30f, Quaternion.Euler(0, 0, side * 22f));
        }

        /// <summary>
        /// Adds the trim for one jacket style; style 0 and any unknown index get the default
        /// two-button front. Every part is a direct child of Visual, positioned just in front of
        /// the torso surface at z ≈ 0.2.
        /// </summary>
        private static void BuildJacketStyleDetails(Transform visual, int style, Color jacket, Color deep, Color light, Color gold, int layer)
        {
            switch (style)
            {
                case 1:
                    // A 2×2 grid: rows at y 0.045 and -0.06, sides at x ±0.065.
                    for (var row = 0; row < 2; row++)
                        for (var side = -1; side <= 1; side += 2)
                            Part(visual, $"DoubleButton_{row}_{side}", _sphere,
                                new Vector3(side * .065f, .045f - row * .105f, .218f),
                                Vector3.one * .012f, gold, layer, .64f, metallic: .68f);
                    Part(visual, "DoubleBreastSeam", _roundedBox, new Vector3(0, -.015f, .211f),
                        new Vector3(.010f, .29f, .008f), deep, layer, .30f);
                    break;
                case 2:
                    // Five points form a V from both shoulders down to a point at y 0.015 on the
                    // centre line, drawn as a thin tube.
                    Curve(visual, "ShawlCollar", new[]
                    {
                        new Vector3(-.205f, .31f, .209f), new Vector3(-.100f, .11f, .224f),
                        new Vector3(0f, .015f, .228f), new Vector3(.100f, .11f, .224f),
                        new Vector3(.205f, .31f, .209f)
                    }, .014f, deep, layer, .66f);
                    Part(visual, "VelvetButton", _sphere, new Vector3(0, -.075f, .218f), Vector3.one * .013f, gold, layer, .68f, metallic: .68f);
                    break;
                case 3:
                    // Four pockets, one for each combination of side and height. Names such as L_U
                    // or R_D encode left or right and up or down, and x = ±0.22*0.86 ≈ ±0.189.
                    foreach (var side in new[] { -.22f, .22f })
                        foreach (var height in new[] { .11f, -.13f })
                        {
                            var name = $"{(side < 0f ? "L" : "R")}_{(height > 0f ? "U" : "D")}";
                            Part(visual, "SafariPocket_" + name, _roundedBox, new Vector3(side * .86f, height, .202f), new Vector3(.135f, .080f, .018f), light, layer, .34f);
                            Part(visual, "SafariFlap_" + name, _roundedBox, new Vector3(side * .86f, height + .043f, .213f), new Vector3(.145f, .020f, .012f), deep, layer, .34f);
                        }
                    Part(visual, "SafariBelt", _roundedBox, new Vector3(0, -.235f, .200f), new Vector3(.54f, .038f, .016f), deep, layer, .36f);
                    Part(visual, "SafariBuckle", _torus, new Vector3(0, -.235f, .218f), new Vector3(.038f, .032f, .010f), gold, layer, .70f, Quaternion.Euler(90, 0, 0), .72f);
                    break;
                case 4:
                    // The tails hang behind the body (negative z), and the right tail is mirrored
                    // by its negative x scale.
                    Part(visual, "Tailcoat_L", _wedge, new Vector3(-.235f, -.405f, -.135f), new Vector3(.18f, .40f, .105f), jacket, layer, .40f, Quaternion.Euler(3, 0, -5));
                    Part(visual, "Tailcoat_R", _wedge, new Vector3(.235f, -.405f, -.135f), new Vector3(-.18f, .40f, .105f), jacket, layer, .40f, Quaternion.Euler(3, 0, 5));
                    Part(visual, "TailcoatRearSeam", _roundedBox, new Vector3(0, -.285f, -.188f), new Vector3(.010f, .17f, .010f), deep, layer, .28f);
                    for (var row = 0; row < 2; row++)
                        Part(visual, $"TailcoatButton_{row}", _sphere, new Vector3(.045f, .025f - row * .11f, .218f), Vector3.one * .012f, gold, layer, .66f, metallic: .7f);
                    break;
                case 5:
                    Part(visual, "ModernZip", _roundedBox, new Vector3(0, .08f, .215f), new Vector3(.010f, .33f, .009f), gold, layer, .68f, metallic: .72f);
                    Part(visual, "ModernHem", _roundedBox, new Vector3(0, -.185f, .195f), new Vector3(.54f, .022f, .013f), deep, layer, .36f);
                    break;
                default:
                    for (var row = 0; row < 2; row++)
                        Part(visual, $"JacketButton_{row}", _sphere, new Vector3(.045f, .020f - row * .11f, .218f), Vector3.one * .012f, gold, layer, .62f, metallic: .66f);
                    break;
            }
        }

        /// <summary>
        /// Builds the trouser and shoe parts down from the hip pivot. The heel is half-way toward
        /// black and the toe highlight 18% toward white, both derived from the shoe colour.
        /// </summary>
        private static void BuildLeg(Transform pivot, Color trousers, Color deep, Color shoe, float side, int layer)
        {
            Part(pivot, "Trouser", _limb, new Vector3(0, -.27f, 0), new Vector3(.175f, .54f, .18f), trousers, layer, .29f);
            Part(pivot, "TrouserCrease", _roundedBox, new Vector3(0, -.28f, .093f), new Vector3(.012f, .33f, .008f), deep, layer, .22f);
            Part(pivot, "Shoe", _roundedBox, new Vector3(0, -.59f, .055f), new Vector3(.19f, .115f, .285f), shoe, layer, .72f);
            Part(pivot, "Heel", _roundedBox, new Vector3(0, -.642f, -.038f), new Vector3(.17f, .035f, .095f), Color.Lerp(shoe, Color.black, .5f), layer, .48f);
            Part(pivot, "ShoeHighlight", _roundedBox, new Vector3(0, -.548f, .145f), new Vector3(.095f, .010f, .045f), Color.Lerp(shoe, Color.white, .18f), layer, .82f);
        }

        /// <summary>
        /// FaceIndex picks iris colour, eye spacing, eye and pupil sizes, brow slant and mouth
        /// shape, with any other value using the defaults. The eye white, iris and pupil sit at z
        /// 0.220, 0.225 and 0.229, so each layer lies just in front of the one before.
        /// </summary>
        private static void BuildFace(Transform visual, int face, float y, Color skin, Color hair, Color ink, Color lip, int layer)
        {
            var pupilColor = face switch { 0 => new Color(.18f,.38f,.43f), 1 => new Color(.20f,.31f,.18f), 2 => new Color(.38f,.22f,.10f), 3 => new Color(.17f,.23f,.38f), _ => new Color(.25f,.14f,.075f)};
            var browX = face switch {1=>.071f,2=>.077f,3=>.073f,_=>.075f}; var eyeScale = face switch {1=>.028f,2=>.032f,3=>.030f,_=>.030f}; var pupilScale = face switch {1=>.0075f,2=>.0105f,3=>.009f,_=>.009f};
            var browSlant = face switch {1=>3.5f,2=>-1.5f,3=>4.5f,_=>1f};
            for (var side = -1; side <= 1; side += 2)
            {
                var x = side * browX;
                var eyeWhite = Color.Lerp(new Color(.91f,.89f,.84f), skin, .14f);
                Part(visual, side < 0 ? "EyeWhite_L" : "EyeWhite_R", _sphere, new Vector3(x,y+.020f,.220f), new Vector3(eyeScale,pupilScale,.0045f), eyeWhite, layer, .55f);
                Part(visual, side < 0 ? "Iris_L" : "Iris_R", _sphere, new Vector3(x,y+.0195f,.225f), new Vector3(.008f,pupilScale*.92f,.0032f), pupilColor, layer, .58f);
                Part(visual, side < 0 ? "Pupil_L" : "Pupil_R", _sphere, new Vector3(x,y+.0195f,.229f), new Vector3(.0032f,pupilScale*.55f,.0018f), ink, layer, .50f);
                // The brow's outer and inner ends are offset by side*browSlant*0.0006 in opposite
                // directions. Example: face 3 (slant 4.5) gives ±0.0027, which lowers the outer
                // end and raises the inner end on both sides, because side flips the sign.
                Curve(visual, side < 0 ? "Brow_L" : "Brow_R", new[]{new Vector3(x-.035f,y+.067f+side*browSlant*.0006f,.215f),new Vector3(x,y+.074f,.225f),new Vector3(x+.035f,y+.067f-side*browSlant*.0006f,.215f)}, .0042f, Color.Lerp(hair,ink,.18f), layer, .3f);
            }
            var noseColor = Color.Lerp(skin, ink, .1f);
            Curve(visual, "Nose", new[] { new Vector3(.003f, y+.001f,.224f), new Vector3(-.004f, y-.034f,.232f), new Vector3(.010f, y-.045f,.228f)}, .0028f, noseColor, layer, .26f);
            // mouthCurve lowers the mouth's middle point; face 2 drops it by 0.010, while face 1's
            // negative value raises it slightly.
            var mouthCurve = face switch { 2 => .010f, 3 => .003f, 1 => -.002f, _ => .005f}; var mouthRadius = face == 1 ? .0026f : .0032f;
            Curve(visual, "Mouth", new[]{new Vector3(-.036f,y-.085f,.215f),new Vector3(0,y-.087f-mouthCurve,.224f),new Vector3(.036f,y-.085f,.215f)}, mouthRadius, Color.Lerp(lip,skin,.34f), layer, .32f);
        }

        private static void BuildHair(Transform visual, int style, float y, Color hair, int layer)
        {
            // Children present before this call are excluded from the shadow pass below, so only
            // parts created for the hair are affected.
            var renderersBefore = visual.childCount;
            var hairHighlight = Color.Lerp(hair, Color.white, .09f);
            switch (style)
            {
                case 0:
                    HairCap(visual, y, hair, layer, new Vector3(-.014f,.010f,-.008f), new Vector3(.232f,.245f,.218f), .092f);
                    Curve(visual, "SidePart", new[]{new Vector3(.115f,y+.155f,.176f),new Vector3(.025f,y+.178f,.205f),new Vector3(-.070f,y+.160f,.207f),new Vector3(-.155f,y+.118f,.181f)}, .017f, hair, layer, .20f);
                    Curve(visual, "PartLine", new[]{new Vector3(.105f,y+.205f,.145f),new Vector3(.093f,y+.184f,.170f),new Vector3(.075f,y+.160f,.192f)}, .0018f, hairHighlight, layer, .26f);
                    break;
                case 1:
                    HairCap(visual, y, hair, layer, new Vector3(0,.012f,-.006f), new Vector3(.232f,.242f,.220f), .090f);
                    Part(visual, "SculptedUpdo", _sphere, new Vector3(0,y+.245f,-.105f), new Vector3(.090f,.115f,.080f), hair, layer, .20f);
                    Curve(visual, "UpdoTwist", new[]{new Vector3(.055f,y+.165f,-.155f),new Vector3(.025f,y+.245f,-.172f),new Vector3(-.025f,y+.300f,-.145f)}, .022f, hair, layer, .20f);
                    break;
                case 2:
                    HairCap(visual, y, hair, layer, new Vector3(0,.010f,-.010f), new Vector3(.230f,.235f,.216f), .090f);
                    for (var side = -1; side <= 1; side += 2)
                    {
                        var label = side < 0 ? "L" : "R";
                        Part(visual, "TwinBunBridge_" + label, _sphere, new Vector3(side * .165f, y + .145f, -.105f), new Vector3(.050f, .047f, .045f), hair, layer, .18f);
                        Part(visual, "TwinBun_" + label, _sphere, new Vector3(side*.22f,y+.165f,-.095f), new Vector3(.070f,.067f,.064f), hair, layer, .2f);
                    }
                    // An empty marker transform; it has no MeshRenderer, so the shadow loop passes
                    // over it.
                    Pivot(visual, "TwinBuns", Vector3.zero, layer);
                    break;
                case 3:
                    HairCap(visual, y, hair, layer, new Vector3(0,.010f,-.014f), new Vector3(.222f,.208f,.210f), .068f);
                    for (var i = -1; i <= 1; i++)
                        Curve(visual, i == 0 ? "CloseCrop" : $"CropGrain_{i}", new[]{new Vector3(i*.065f,y+.145f,.187f),new Vector3(i*.060f,y+.180f,.164f)}, .0012f, hairHighlight, layer, .24f);
                    break;
                case 4:
                    HairCap(visual, y, hair, layer, new Vector3(0,.010f,-.010f), new Vector3(.232f,.240f,.218f), .088f);
                    // The left piece is named BluntBob and the right one BluntBob_R, matching the
                    // names hidden by the hat accessory.
                    for (var side = -1; side <= 1; side += 2)
                        Curve(visual, side < 0 ? "BluntBob" : "BluntBob_" + (side < 0 ? "L" : "R"), new[]{new Vector3(side*.185f,y+.095f,.050f),new Vector3(side*.210f,y-.015f,.035f),new Vector3(side*.205f,y-.145f,.040f)}, .040f, hair, layer, .20f);
                    break;
                case 5:
                    HairCap(visual, y, hair, layer, new Vector3(.010f,.010f,-.012f), new Vector3(.230f,.235f,.216f), .086f);
                    for (var side = -1; side <= 1; side += 2)
                    {
                        var label = side < 0 ? "L" : "R";
                        Part(visual, "PetiteBun_" + label, _sphere, new Vector3(side*.19f,y+.010f,-.145f), new Vector3(.050f,.052f,.048f), hair, layer, .2f);
                    }
                    Pivot(visual, "PetiteBuns", Vector3.zero, layer);
                    break;
            }
            // Checks only direct children of Visual, which is where every hair part is created.
            for (var i = renderersBefore; i < visual.childCount; i++)
            {
                // Avatar furniture is small and plentiful; shadow maps are entirely unnecessary for it.
                if (visual.GetChild(i).TryGetComponent<MeshRenderer>(out var renderer)) renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Adds the shared base of every hairstyle: the cap mesh, a five-point hairline across the
        /// forehead, and two temple strands. templeLength sets how far the temples drop; for
        /// example, 0.068 for style 3 ends them at y + 0.105 - 0.068 = y + 0.037.
        /// </summary>
        private static void HairCap(Transform visual, float y, Color hair, int layer, Vector3 offset, Vector3 scale, float templeLength)
        {
            var hairMass = Part(visual, "HairMass", _hairCap, new Vector3(offset.x, y + offset.y, offset.z), scale, hair, layer, .18f);
            var hairMaterial = hairMass.GetComponent<MeshRenderer>().sharedMaterial;
            // Setting _Cull to 0 turns culling off for the open cap so its inside is visible.
            // Because the material comes from the shared cache, this also applies to every other
            // part using the same hair colour at smoothness 0.18, such as the hairline and the bob
            // strands.
            hairMaterial.SetFloat("_Cull", 0f);
            hairMaterial.doubleSidedGI = true;
            Curve(visual, "Hairline", new[]{new Vector3(-.168f,y+.105f,.185f),new Vector3(-.084f,y+.132f,.211f),new Vector3(0,y+.139f,.217f),new Vector3(.084f,y+.132f,.211f),new Vector3(.168f,y+.105f,.185f)}, .0034f, hair, layer, .18f);
            var sideY = y + .105f - templeLength;
            Curve(visual, "Temple_L", new[]{new Vector3(-.168f,y+.112f,.184f),new Vector3(-.187f,y+.075f,.168f),new Vector3(-.190f,sideY,.148f)}, .0065f, hair, layer, .17f);
            Curve(visual, "Temple_R", new[]{new Vector3(.168f,y+.112f,.184f),new Vector3(.187f,y+.075f,.168f),new Vector3(.190f,sideY,.148f)}, .0065f, hair, layer, .17f);
        }

        /// <summary>
        /// Accessory 0 and any unknown index add nothing. The brim colour arrives as accessoryDeep
        /// and the band colour as accessoryLight.
        /// </summary>
        private static void BuildAccessory(Transform visual, int accessory, float y, Color accessoryColor, Color accessoryDeep, Color accessoryLight, int layer)
        {
            switch (accessory)
            {
                case 1:
                    // Only direct children with exactly these names are deactivated; Find returns
                    // the first match for each name.
                    foreach (var discarded in new[]{"HairMass","SidePart","SculptedUpdo","UpdoTwist","TwinBun_L","TwinBun_R","BluntBob","BluntBob_R","PetiteBun_L","PetiteBun_R"})
                    { var child = visual.Find(discarded); if (child != null) child.gameObject.SetActive(false); }
                    Part(visual, "FedoraBrim", _cylinder, new Vector3(0, y+.205f, 0), new Vector3(.38f, .020f, .340f), accessoryDeep, layer, .20f);
                    Part(visual, "FedoraCrown", _torso, new Vector3(0, y+.258f, -.008f), new Vector3(.285f,.11f,.250f), accessoryColor, layer, .20f);
                    Part(visual, "FedoraBand", _roundedBox, new Vector3(0, y+.232f, .12f), new Vector3(.29f, .018f, .010f), accessoryLight, layer, .20f);
                    break;
                case 2: Glasses(visual,y+.025f,accessoryColor,true,layer); break;
                // The false flag on Glasses gives a single lens on the +x side, and the chain
                // hangs from that lens.
                case 3: Glasses(visual,y+.025f,accessoryColor,false,layer); Curve(visual,"MonocleChain",new[]{new Vector3(.155f,y-.005f,.224f),new Vector3(.187f,y-.110f,.214f),new Vector3(.170f,y-.230f,.205f)},.0035f,accessoryDeep,layer,.76f); break;
                case 4: Curve(visual,"Headband",new[]{new Vector3(-.176f,y+.112f,.177f),new Vector3(-.120f,y+.158f,.194f),new Vector3(0,y+.185f,.196f),new Vector3(.120f,y+.158f,.194f),new Vector3(.176f,y+.112f,.177f)},.0048f,accessoryColor,layer,.62f); break;
                case 5: Part(visual,"Earring_L",_sphere,new Vector3(-.212f,y-.050f,.012f),new Vector3(.012f,.020f,.010f),accessoryColor,layer,.78f,metallic:.86f); Part(visual,"Earring_R",_sphere,new Vector3(.212f,y-.050f,.012f),new Vector3(.012f,.020f,.010f),accessoryColor,layer,.78f,metallic:.86f); break;
            }
        }

        /// <summary>
        /// When both is false the loop starts at side 1, so only the +x lens is made and the bridge
        /// is skipped. Each lens is a seven-point tube loop around x = side*0.078.
        /// </summary>
        private static void Glasses(Transform visual, float y, Color metal, bool both, int layer)
        {
            for (var side = both ? -1 : 1; side <= 1; side += 2)
            {
                var x = side * .078f;
                Curve(visual, side < 0 ? "GlassesLens_L" : "GlassesLens_R", new[]{new Vector3(x-.050f,y,.230f),new Vector3(x-.032f,y+.022f,.229f),new Vector3(x+.032f,y+.022f,.229f),new Vector3(x+.046f,y,.230f),new Vector3(x+.032f,y-.022f,.229f),new Vector3(x-.032f,y-.022f,.229f),new Vector3(x-.046f,y,.230f)},.0028f,metal,layer,.72f);
            }
            if (both) Part(visual,"GlassesBridge",_roundedBox,new Vector3(0,y,.230f),new Vector3(.040f,.008f,.008f),metal,layer,.74f,metallic:.72f);
        }

        /// <summary>
        /// Empty transform used as a rotation origin for limbs, or as a marker.
        /// </summary>
        private static Transform Pivot(Transform parent, string name, Vector3 position, int layer)
        {
            var pivot = new GameObject(name).transform;
            pivot.SetParent(parent, false);
            pivot.localPosition = position;
            pivot.gameObject.layer = layer;
            return pivot;
        }

        /// <summary>
        /// Creates one mesh part under parent. It uses a cached material for the colour, smoothness
        /// and metallic values, while the mesh is shared unless the caller passes a fresh one.
        /// </summary>
        private static GameObject Part(Transform parent, string name, Mesh mesh,
            Vector3 position, Vector3 scale, Color color, int layer, float smoothness,
            Quaternion rotation = default, float metallic = 0f)
        {
            var part = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)) { layer = layer };
            part.transform.SetParent(parent, false);
            part.transform.localPosition = position;
            part.transform.localScale = scale;
            // A default Quaternion is all zeros, which is not a valid rotation, so it is replaced
            // with identity whenever a caller omits the rotation.
            part.transform.localRotation = rotation == default ? Quaternion.identity : rotation;
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            part.GetComponent<MeshRenderer>().sharedMaterial = MaterialFor(color, smoothness, metallic);
            return part;
        }

        /// <summary>
        /// Each call generates a new tube mesh for its points, so curve parts do not share meshes
        /// with each other.
        /// </summary>
        private static void Curve(Transform parent, string name, Vector3[] points, float radius, Color color, int layer, float smoothness)
            => Part(parent, name, CreateCurveMesh(points, radius), Vector3.zero, Vector3.one, color, layer, smoothness);

        private static Material MaterialFor(Color color, float smoothness, float metallic)
        {
            // Example key: opaque red, smoothness 0.2 and metallic 0 become "FF0000FF:200:0".
            // Smoothness is rounded to thousandths, so 0.18 and 0.1804 share one material.
            var key = ColorUtility.ToHtmlStringRGBA(color) + ":" + Mathf.RoundToInt(smoothness * 1000) + ":" + Mathf.RoundToInt(metallic * 1000);
            // The != null test catches destroyed materials, so a destroyed entry is rebuilt and
            // overwritten.
            if (Materials.TryGetValue(key, out var material) && material != null) return material;
            material = new Material(Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard"))
            {
                name = $"Avatar_{ColorUtility.ToHtmlStringRGB(color)}_{smoothness:0.00}",
                color = color,
                hideFlags = HideFlags.HideAndDontSave
            };
            material.SetColor("_BaseColor", color);
            material.SetFloat("_Smoothness", smoothness);
            material.SetFloat("_Metallic", metallic);
            // Only non-metallic materials with smoothness up to 0.25 take this matte branch.
            if (metallic <= .001f && smoothness <= .25f)
            {
                // Fat-tailed specular highlights on flat low-poly slabs turn paint directions into bright
                // diamonds. Keep only the diffuse response for non-metallic cloth/skin/paint materials.
                material.SetFloat("_SpecularHighlights", 0f);
                material.SetFloat("_EnvironmentReflections", 0f);
                // A very small local emission prevents the flat low-density paint strokes from becoming
                // unreadable darkness in the shadowed backs of long hair and jackets.
                var fill = color * 0.06f;
                material.SetColor("_EmissionColor", fill);
                material.EnableKeyword("_EMISSION");
            }
            // Instancing lets the many parts that share a material be drawn in fewer batches.
            material.enableInstancing = true;
            Materials[key] = material;
            return material;
        }

        /// <summary>
        /// Creates each shared mesh only while its field has never been assigned. The `is null`
        /// test bypasses Unity's overloaded equality, so it checks the reference only.
        /// </summary>
        private static void EnsureMeshes()
        {
            if (_sphere is null) _sphere = CreateSphereMesh("AvatarSoftForm", 24, 16, false);
            if (_head is null) _head = CreateSphereMesh("AvatarHead", 28, 18, true);
            if (_hairCap is null) _hairCap = CreateHairCapMesh();
            if (_roundedBox is null) _roundedBox = CreateRoundedBoxMesh("AvatarRoundedBox", 4, .18f);
            if (_torso is null) _torso = CreateTorsoMesh();
            if (_cylinder is null) _cylinder = CreateCylinderMesh(24);
            if (_torus is null) _torus = CreateTorusMesh(24, 8, .72f, .16f);
            if (_wedge is null) _wedge = CreateWedgeMesh();
            if (_limb is null) _limb = CreateTaperedLimbMesh();
            if (_mascotShirt is null) _mascotShirt = CreateMascotShirtMesh();
            if (_mascotCollar is null) _mascotCollar = CreateMascotCollarMesh();
            if (_mascotSleeve is null) _mascotSleeve = CreateMascotSleeveMesh();
            if (_mascotPants is null) _mascotPants = CreateMascotPantsMesh();
            // The two eye patches are mirror positions ±0.175 on the same head ellipsoid.
            if (_mascotEyeLeft is null) _mascotEyeLeft = CreateMascotEyePatchMesh(-0.175f);
            if (_mascotEyeRight is null) _mascotEyeRight = CreateMascotEyePatchMesh(0.175f);
            if (_mascotRoundedBox is null) _mascotRoundedBox = CreateRoundedBoxMesh("MascotRoundedBox", 8, 0.28f);
        }

        /// <summary>
        /// Five rings from y -0.56 to 0.10, with an exponent of 2 giving elliptical cross-sections.
        /// The tube is open at both ends because the collar and head cover them.
        /// </summary>
        private static Mesh CreateMascotShirtMesh()
        {
            return CreateMascotLoftMesh("MascotTaperedShirt",
                new[] { -0.56f, -0.53f, -0.45f, -0.12f, 0.10f },
                new[] { 0.88f, 0.90f, 0.90f, 0.86f, 0.76f },
                new[] { 0.60f, 0.63f, 0.66f, 0.70f, 0.45f },
                40, 2.0f, capTop: false, capBottom: false);
        }

        /// <summary>
        /// Widest near the top ring at 0.20, open at the top where the shoulder joins, and capped
        /// at the cuff end.
        /// </summary>
        private static Mesh CreateMascotSleeveMesh()
        {
            return CreateMascotLoftMesh("MascotTaperedSleeve",
                new[] { -0.50f, -0.43f, -0.28f, 0.20f, 0.42f, 0.50f },
                new[] { 0.62f, 0.68f, 0.80f, 0.95f, 0.90f, 0.72f },
                new[] { 0.62f, 0.68f, 0.82f, 0.95f, 0.90f, 0.72f },
                28, 2.0f, capTop: false);
        }

        /// <summary>
        /// An exponent of 2.35 squares off the cross-section a little compared with the ellipse
        /// used by the shirt and sleeves.
        /// </summary>
        private static Mesh CreateMascotPantsMesh()
        {
            return CreateMascotLoftMesh("MascotStraightPants",
                new[] { -0.50f, -0.47f, 0.47f, 0.50f },
                new[] { 0.90f, 0.94f, 0.98f, 0.94f },
                new[] { 0.90f, 0.94f, 0.98f, 0.94f },
                24, 2.35f, capTop: false);
        }

        /// <summary>
        /// Builds a flat oval disc of 24 triangles around a centre vertex at y 0.505, with radii
        /// 0.052 in x and 0.060 in y. Each vertex's z is set on the head ellipsoid (half-sizes
        /// 0.43, 0.46, 0.39 centred at y 0.575) plus 0.0015, so the patch hugs the head just above
        /// its surface.
        /// </summary>
        private static Mesh CreateMascotEyePatchMesh(float centerX)
        {
            float SurfaceZ(float x, float y)
            {
                var u = x / 0.43f;
                var v = (y - 0.575f) / 0.46f;
                // Max(0, …) keeps the square root real for points outside the ellipsoid's outline,
                // which are placed at z 0.0015.
                return 0.39f * Mathf.Sqrt(Mathf.Max(0f, 1f - u * u - v * v)) + 0.0015f;
            }
            var vertices = new List<Vector3>(25) { new Vector3(centerX, 0.505f, SurfaceZ(centerX, 0.505f)) };
            var triangles = new List<int>(72);
            const int sides = 24;
            for (var i = 0; i < sides; i++)
            {
                var angle = i * Mathf.PI * 2f / sides;
                var x = centerX + Mathf.Cos(angle) * 0.052f;
                var y = 0.505f + Mathf.Sin(angle) * 0.060f;
                vertices.Add(new Vector3(x, y, SurfaceZ(x, y)));
            }
            for (var i = 0; i < sides; i++)
            {
                triangles.Add(0);
                triangles.Add(i + 1);
                // For i = 23 the last index wraps to 1, giving triangle (0, 24, 1) and closing the
                // fan; the result is 25 vertices and 72 indices.
                triangles.Add((i + 1) % sides + 1);
            }
            var mesh = new Mesh
            {
                name = centerX < 0f ? "MascotEyePatchLeft" : "MascotEyePatchRight",
                hideFlags = HideFlags.HideAndDontSave,
            };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Stacks one ring of `sides` vertices at each entry of ys, with matching width and depth,
        /// and stitches consecutive rings into quads. The three arrays must be the same length.
        /// Angle 0 points to +z, since sine drives x and cosine drives z.
        /// </summary>
        private static Mesh CreateMascotLoftMesh(string name, float[] ys, float[] widths,
            float[] depths, int sides, float superellipseExponent, bool capTop = true, bool capBottom = true)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            // Raising |sin| and |cos| to 2/e gives a superellipse. With e = 2 the power is 1 and
            // the ring is an ellipse; with e = 2.35 the power is about 0.851, so the 45° point
            // moves from 0.707 to about 0.745, squaring the corners.
            var exponent = 2f / superellipseExponent;
            for (var ring = 0; ring < ys.Length; ring++)
            {
                for (var side = 0; side < sides; side++)
                {
                    var angle = side * Mathf.PI * 2f / sides;
                    var unitX = Mathf.Sin(angle);
                    var unitZ = Mathf.Cos(angle);
                    var x = Mathf.Sign(unitX) * Mathf.Pow(Mathf.Abs(unitX), exponent);
                    var z = Mathf.Sign(unitZ) * Mathf.Pow(Mathf.Abs(unitZ), exponent);
                    vertices.Add(new Vector3(x * widths[ring] * 0.5f, ys[ring], z * depths[ring] * 0.5f));
                }
            }

            for (var ring = 0; ring < ys.Length - 1; ring++)
            {
                for (var side = 0; side < sides; side++)
                {
                    // The modulo wraps the last segment back to side 0, so each ring closes
                    // without a duplicate seam vertex.
                    var nextSide = (side + 1) % sides;
                    var lowerA = ring * sides + side;
                    var lowerB = ring * sides + nextSide;
                    var upperA = (ring + 1) * sides + side;
                    var upperB = (ring + 1) * sides + nextSide;
                    triangles.Add(lowerA); triangles.Add(upperA); triangles.Add(lowerB);
                    triangles.Add(lowerB); triangles.Add(upperA); triangles.Add(upperB);
                }
            }

            // Both centre vertices are added even when a cap is turned off; they then simply have
            // no triangles.
            var bottomCenter = vertices.Count;
            vertices.Add(new Vector3(0, ys[0], 0));
            var topCenter = vertices.Count;
            vertices.Add(new Vector3(0, ys[^1], 0));
            var topRing = (ys.Length - 1) * sides;
            for (var side = 0; side < sides; side++)
            {
                var nextSide = (side + 1) % sides;
                if (capBottom)
                {
                    // The bottom fan uses ring 0's indices directly, because ring 0 starts at
                    // vertex 0.
                    triangles.Add(bottomCenter); triangles.Add(nextSide); triangles.Add(side);
                }
                if (capTop)
                {
                    triangles.Add(topCenter); triangles.Add(topRing + side); triangles.Add(topRing + nextSide);
                }
            }

            var mesh = new Mesh { name = name, hideFlags = HideFlags.HideAndDontSave };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Builds a thick C-shaped band plus two flat lapel wings. The band runs from 55° to 305°,
        /// with 0° toward +z, leaving a 110° gap at the front. It has outer and inner walls between
        /// y 0.08 and 0.34, and the totals are 132 band vertices plus 16 wing vertices, which fits
        /// the capacity of 160.
        /// </summary>
        private static Mesh CreateMascotCollarMesh()
        {
            var vertices = new List<Vector3>(160);
            var triangles = new List<int>(864);
            // Closes one end of the band between its outer and inner walls. The far end passes
            // reverse so its triangles face the opposite way.
            void AddWrapCap(int ob, int ot, int ib, int it, bool reverse)
            {
                if (!reverse)
                {
                    triangles.Add(ob); triangles.Add(ot); triangles.Add(ib);
                    triangles.Add(ib); triangles.Add(ot); triangles.Add(it);
                    return;
                }
                triangles.Add(ob); triangles.Add(ib); triangles.Add(ot);
                triangles.Add(ib); triangles.Add(it); triangles.Add(ot);
            }

            // Each wing is a quad prism 0.042 deep: front and back faces plus four edge walls. The
            // outline order is reversed for the negative side, so the mirrored copy keeps the same
            // facing.
            void AddWing(float sign)
            {
                var baseIndex = vertices.Count;
                var v = new Vector3(sign * 0.315f, 0.08f, 0.2f);
                var w = new Vector3(sign * 0.36f, 0.34f, 0.175f);
                var x = new Vector3(sign * 0.018f, 0.125f, 0.05f);
                var y = new Vector3(sign * 0.018f, 0.08f, 0.09f);
                var outline = sign > 0f ? new[] { v, w, x, y } : new[] { v, y, x, w };
                for (var i = 0; i < 4; i++) vertices.Add(outline[i]);
                for (var i = 0; i < 4; i++) vertices.Add(outline[i] + new Vector3(0f, 0f, -.042f));
                triangles.Add(baseIndex); triangles.Add(baseIndex + 1); triangles.Add(baseIndex + 2);
                triangles.Add(baseIndex); triangles.Add(baseIndex + 2); triangles.Add(baseIndex + 3);
                triangles.Add(baseIndex + 4); triangles.Add(baseIndex + 6); triangles.Add(baseIndex + 5);
                triangles.Add(baseIndex + 4); triangles.Add(baseIndex + 7); triangles.Add(baseIndex + 6);
                for (var i = 0; i < 4; i++)
                {
                    var next = (i + 1) % 4;
                    var front = baseIndex + i; var nextFront = baseIndex + next;
                    var back = baseIndex + 4 + i; var nextBack = baseIndex + 4 + next;
                    triangles.Add(front); triangles.Add(back); triangles.Add(nextFront);
                    triangles.Add(nextFront); triangles.Add(back); triangles.Add(nextBack);
                }
            }

            const int sides = 32;
            const float minimumAngleDegrees = 55f;
            const float maximumAngleDegrees = 305f;
            // Using <= gives 33 rings, so the last ring lands exactly on 305°.
            for (var i = 0; i <= sides; i++)
            {
                var angle = Mathf.Lerp(minimumAngleDegrees, maximumAngleDegrees, i / (float)sides) * Mathf.Deg2Rad;
                var sine = Mathf.Sin(angle);
                var cosine = Mathf.Cos(angle);
                // Each ring adds, in order, outer bottom, outer top, inner bottom and inner top;
                // the index arithmetic below depends on that order.
                vertices.Add(new Vector3(sine * 0.35f, 0.08f, cosine * 0.27f));
                vertices.Add(new Vector3(sine * 0.4f, 0.34f, cosine * 0.29f));
                vertices.Add(new Vector3(sine * 0.305f, 0.08f, cosine * 0.225f));
                vertices.Add(new Vector3(sine * 0.345f, 0.34f, cosine * 0.235f));
            }
            // Each of the 32 segments gets outer, inner, top and bottom faces, at 24 indices per
            // segment.
            for (var ring = 0; ring < sides; ring++)
            {
                var outerBottom = ring * 4;
                var outerTop = outerBottom + 1; var innerBottom = outerBottom + 2; var innerTop = outerBottom + 3;
                var nextOuterBottom = outerBottom + 4; var nextOuterTop = nextOuterBottom + 1;
                var nextInnerBottom = nextOuterBottom + 2; var nextInnerTop = nextOuterBottom + 3;
                triangles.Add(outerBottom); triangles.Add(nextOuterBottom); triangles.Add(outerTop);
                triangles.Add(nextOuterBottom); triangles.Add(nextOuterTop); triangles.Add(outerTop);
                triangles.Add(innerBottom); triangles.Add(innerTop); triangles.Add(nextInnerBottom);
                triangles.Add(nextInnerBottom); triangles.Add(innerTop); triangles.Add(nextInnerTop);
                triangles.Add(outerTop); triangles.Add(nextOuterTop); triangles.Add(innerTop);
                triangles.Add(nextOuterTop); triangles.Add(nextInnerTop); triangles.Add(innerTop);
                triangles.Add(outerBottom); triangles.Add(innerBottom); triangles.Add(nextOuterBottom);
                triangles.Add(nextOuterBottom); triangles.Add(innerBottom); triangles.Add(nextInnerBottom);
            }
            AddWrapCap(0, 1, 2, 3, false);
            // sides*4 = 128 is the first vertex of the 33rd ring, the band's far end.
            var lastRing = sides * 4;
            AddWrapCap(lastRing, lastRing + 1, lastRing + 2, lastRing + 3, true);
            AddWing(-1f); AddWing(1f);
            var mesh = new Mesh { name = "MascotSplitVCollar", hideFlags = HideFlags.HideAndDontSave };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// A latitude–longitude grid of unit-sphere points with a duplicated seam column (29 per
        /// row), reaching from a raised lower edge up to the pole. At the bottom row the edge sits
        /// at 27° of elevation toward +z, where the face parts are, 5.4° toward -z and 7.2° at the
        /// sides. Normals are the normalised positions.
        /// </summary>
        private static Mesh CreateHairCapMesh()
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var uv = new List<Vector2>();
            var triangles = new List<int>();
            const int latitude = 10;
            const int longitude = 28;
            for (var y = 0; y <= latitude; y++)
            {
                var v = y / (float)latitude;
                for (var x = 0; x <= longitude; x++)
                {
                    var u = x / (float)longitude;
                    var angle = u * Mathf.PI * 2f;
                    // A closed cap, but with the face/neck unroofed. Real hair width keeps the
                    // temples (left/right in front view) narrower than the crown.
                    // Only the back/top side is enveloped.
                    var backShape = Mathf.Max(0f, Mathf.Cos(angle));
                    var sideEdge = Mathf.Abs(Mathf.Sin(angle));
                    var elevation = Mathf.Lerp(0.06f + backShape * 0.24f + sideEdge * 0.02f, 1f, v) * Mathf.PI * 0.5f;
                    var yy = Mathf.Sin(elevation);
                    var radial = Mathf.Cos(elevation);
                    var normal = new Vector3(Mathf.Sin(angle) * radial, yy, Mathf.Cos(angle) * radial);
                    vertices.Add(normal); normals.Add(normal.normalized); uv.Add(new Vector2(u, v));
                }
            }
            for (var y = 0; y < latitude; y++)
                for (var x = 0; x < longitude; x++)
                {
                    // a is the current vertex and b the vertex one row up; each cell becomes two
                    // triangles.
                    var a = y * (longitude + 1) + x; var b = a + longitude + 1;
                    triangles.Add(a); triangles.Add(b); triangles.Add(a + 1);
                    triangles.Add(a + 1); triangles.Add(b); triangles.Add(b + 1);
                }
            return MeshOf("AvatarHairCap", vertices, normals, uv, triangles);
        }

        /// <summary>
        /// Five rings of 20 vertices with radii as fractions of 0.5, capped at both ends. It is
        /// narrowest at the bottom (radius 0.28) and widest at y 0.43 (radius 0.5).
        /// </summary>
        private static Mesh CreateTaperedLimbMesh()
        {
            var ys = new[] { -0.50f, -0.44f, 0.15f, 0.43f, 0.50f };
            var radii = new[] { 0.56f, 0.70f, 0.92f, 1.00f, 0.82f };
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            for (var ring = 0; ring < ys.Length; ring++)
                for (var i = 0; i < 20; i++)
                {
                    var angle = i * Mathf.PI * 2f / 20;
                    vertices.Add(new Vector3(Mathf.Sin(angle) * 0.5f * radii[ring], ys[ring], Mathf.Cos(angle) * 0.5f * radii[ring]));
                }
            for (var ring = 0; ring < ys.Length - 1; ring++)
                for (var i = 0; i < 20; i++)
                {
                    var nexti = (i + 1) % 20; var a = ring * 20 + i; var b = ring * 20 + nexti; var c = (ring + 1) * 20 + i; var d = (ring + 1) * 20 + nexti;
                    triangles.Add(a); triangles.Add(c); triangles.Add(b); triangles.Add(b); triangles.Add(c); triangles.Add(d);
                }
            var bottomCenter = vertices.Count; vertices.Add(new Vector3(0, ys[0], 0));
            var topCenter = vertices.Count; vertices.Add(new Vector3(0, ys[^1], 0));
            for (var i = 0; i < 20; i++)
            {
                var nexti = (i + 1) % 20;
                triangles.Add(bottomCenter); triangles.Add(nexti); triangles.Add(i);
                var topRing = (ys.Length - 1) * 20;
                triangles.Add(topCenter); triangles.Add(topRing + i); triangles.Add(topRing + nexti);
            }
            var mesh = new Mesh { name = "AvatarTaperedLimb", hideFlags = HideFlags.HideAndDontSave };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// UV sphere of radius 1 with a duplicated seam column; v = 0 is the bottom pole. With
        /// headShape, x is scaled from 0.86 at the bottom to 1.01 at the top and z from 0.90 to 1,
        /// plus a bump of up to 4.5% centred at v 0.43. Example at v = 0.43: the taper is about
        /// 0.919 and the bump 1.045, giving an x factor of about 0.961.
        /// </summary>
        private static Mesh CreateSphereMesh(string name, int radial, int vertical, bool headShape)
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var uv = new List<Vector2>();
            var triangles = new List<int>();
            for (var y = 0; y <= vertical; y++)
            {
                var v = y / (float)vertical;
                var phi = (v - .5f) * Mathf.PI;
                var yy = Mathf.Sin(phi);
                var ringScale = Mathf.Cos(phi);
                var taperToChin = headShape ? Mathf.Lerp(.86f, 1.01f, Mathf.SmoothStep(0, 1, v)) : 1;
                // A barely perceptible lower-jaw fullness.
                var jawRoundness = headShape
                    ? 1f + Mathf.Exp(-Mathf.Pow((v - .43f) * 5.4f, 2f)) * .045f : 1f;
                for (var x = 0; x <= radial; x++)
                {
                    var u = x / (float)radial;
                    var theta = u * Mathf.PI * 2;
                    var xx = Mathf.Sin(theta) * ringScale * taperToChin * jawRoundness;
                    // Head is intentionally not a sphere: jaw is modestly broader than crown.
                    var zz = Mathf.Cos(theta) * ringScale * (headShape ? Mathf.Lerp(.90f, 1f, v) : 1);
                    var p = new Vector3(xx, yy, zz); vertices.Add(p); normals.Add(p.normalized); uv.Add(new Vector2(u, v));
                }
            }
            // Same grid stitching as the hair cap, with radial + 1 vertices per row.
            for (var y = 0; y < vertical; y++)
                for (var x = 0; x < radial; x++)
                {
                    var a = y * (radial + 1) + x; var b = a + radial + 1;
                    triangles.Add(a); triangles.Add(b); triangles.Add(a + 1);
                    triangles.Add(a + 1); triangles.Add(b); triangles.Add(b + 1);
                }
            return MeshOf(name, vertices, normals, uv, triangles);
        }

        /// <summary>
        /// Five rings of 20 vertices with separate width (xs) and depth (zs) factors, capped at
        /// both ends. The half-width peaks at 0.525 on the y 0.42 ring, which forms the shoulders.
        /// </summary>
        private static Mesh CreateTorsoMesh()
        {
            var ys = new[] { -.50f, -.42f, .22f, .42f, .50f };
            var xs = new[] { .70f, .67f, .89f, 1.05f, .84f };
            var zs = new[] { .78f, .88f, 1f, .96f, .76f };
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            for (var ring = 0; ring < ys.Length; ring++)
                for (var i = 0; i < 20; i++)
                {
                    var angle = i * Mathf.PI * 2f / 20;
                    vertices.Add(new Vector3(Mathf.Sin(angle) * .5f * xs[ring], ys[ring],
                        Mathf.Cos(angle) * .5f * zs[ring]));
                }
            for (var ring = 0; ring < ys.Length - 1; ring++)
                for (var i = 0; i < 20; i++)
                {
                    var next = (i + 1) % 20; var a = ring * 20 + i; var b = ring * 20 + next;
                    var c = (ring + 1) * 20 + i; var d = (ring + 1) * 20 + next;
                    triangles.Add(a); triangles.Add(c); triangles.Add(b);
                    triangles.Add(b); triangles.Add(c); triangles.Add(d);
                }
            var bottomCenter = vertices.Count; vertices.Add(new Vector3(0, ys[0], 0));
            var topCenter = vertices.Count; vertices.Add(new Vector3(0, ys[^1], 0));
            for (var i = 0; i < 20; i++)
            {
                var next = (i + 1) % 20;
                triangles.Add(bottomCenter); triangles.Add(next); triangles.Add(i);
                var topRing = (ys.Length - 1) * 20;
                triangles.Add(topCenter); triangles.Add(topRing + i); triangles.Add(topRing + next);
            }
            var mesh = new Mesh { name = "AvatarTailoredTorso", hideFlags = HideFlags.HideAndDontSave };
            mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Each of the 6 faces is a (segments+1)² grid on the unit cube. Every point is clamped to
        /// an inner core of half-size 0.5 - radius and pushed back out by radius along the offset,
        /// so the shape stays within ±0.5. Example with radius 0.18: cube corner (0.5, 0.5, 0.5)
        /// clamps to 0.32 and lands at 0.32 + 0.18/√3 ≈ 0.424 on each axis. Faces do not share edge
        /// vertices.
        /// </summary>
        private static Mesh CreateRoundedBoxMesh(string name, int segments, float radius)
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var uv = new List<Vector2>();
            var triangles = new List<int>();
            var coreHalf = Vector3.one * .5f - Vector3.one * radius;
            for (var axis = 0; axis < 3; axis++)
                for (var side = 0; side < 2; side++)
                {
                    var sign = side == 0 ? -1f : 1f;
                    var outward = axis == 0 ? new Vector3(sign,0,0) : axis == 1 ? new Vector3(0,sign,0) : new Vector3(0,0,sign);
                    var start=vertices.Count;
                    for (var v=0;v<=segments;v++)for(var u=0;u<=segments;u++)
                    {
                        var a=u/(float)segments-.5f; var b=v/(float)segments-.5f;
                        Vector3 p=axis==0?new Vector3(sign*.5f,b,a):axis==1?new Vector3(a,sign*.5f,b):new Vector3(a,b,sign*.5f);
                        var clamped=new Vector3(Mathf.Clamp(p.x,-coreHalf.x,coreHalf.x),Mathf.Clamp(p.y,-coreHalf.y,coreHalf.y),Mathf.Clamp(p.z,-coreHalf.z,coreHalf.z));
                        // Points inside the flat part of a face have no offset from the core, so
                        // they take the face's outward axis as their normal.
                        var n=p-clamped; n=n.sqrMagnitude<.00001f?outward:n.normalized;
                        vertices.Add(clamped+n*radius); normals.Add(n); uv.Add(new Vector2(u/(float)segments,v/(float)segments));
                    }
                    for(var v=0;v<segments;v++)for(var u=0;u<segments;u++)
                    {
                        var ia=start+v*(segments+1)+u; var ib=ia+1; var ic=ia+segments+1; var id=ic+1;
                        // Each rounded face is convex, so its offset vertices are an
                        // outward-facing triangulation. Keeping that orientation independent
                        // lets back-face culling remove the unseen interior.
                        if (Vector3.Dot(Vector3.Cross(vertices[ic]-vertices[ia],vertices[ib]-vertices[ia]),outward)>0f)
                        { triangles.Add(ia);triangles.Add(ic);triangles.Add(ib);triangles.Add(ib);triangles.Add(ic);triangles.Add(id); }
                        else
                        { triangles.Add(ia);triangles.Add(ib);triangles.Add(ic);triangles.Add(ib);triangles.Add(id);triangles.Add(ic); }
                    }
                }
            return MeshOf(name,vertices,normals,uv,triangles);
        }

        /// <summary>
        /// Unit-height cylinder of radius 0.5 from y -0.5 to 0.5, with a duplicated seam vertex.
        /// The cap fans reuse the side-ring vertices, and their centres carry up and down normals.
        /// </summary>
        private static Mesh CreateCylinderMesh(int sides)
        {
            var vertices = new List<Vector3>(); var normals = new List<Vector3>(); var uv = new List<Vector2>(); var triangles = new List<int>();
            for (var y = 0; y < 2; y++)
                for (var i = 0; i <= sides; i++)
                {
                    var a = i * Mathf.PI * 2 / sides; var n = new Vector3(Mathf.Sin(a),0,Mathf.Cos(a));
                    vertices.Add(new Vector3(n.x*.5f,y-.5f,n.z*.5f)); normals.Add(n); uv.Add(new Vector2(i/(float)sides,y));
                }
            for (var i = 0; i < sides; i++)
            {
                var a = i; var b = i+1; var c = sides+1+i; var d=c+1;
                triangles.Add(a); triangles.Add(c); triangles.Add(b); triangles.Add(b); triangles.Add(c); triangles.Add(d);
            }
            var bottom=vertices.Count; vertices.Add(new Vector3(0,-.5f,0)); normals.Add(Vector3.down); uv.Add(new Vector2(.5f,.5f));
            var top=vertices.Count; vertices.Add(new Vector3(0,.5f,0)); normals.Add(Vector3.up); uv.Add(new Vector2(.5f,.5f));
            for(var i=0;i<sides;i++)
            {
                var a=i; var b=i+1;
                triangles.Add(bottom); triangles.Add(b); triangles.Add(a);
                var t=sides+1; triangles.Add(top); triangles.Add(t+a); triangles.Add(t+b);
            }
            return MeshOf("AvatarCylinder",vertices,normals,uv,triangles);
        }

        /// <summary>
        /// Torus lying in the XZ plane with centre-ring radius `ring` and tube radius `tube`. The
        /// defaults of 0.72 and 0.16 give an outer radius of 0.88, and Part turns it 90° about x
        /// when it must face forward.
        /// </summary>
        private static Mesh CreateTorusMesh(int major,int minor,float ring,float tube)
        {
            var vertices=new List<Vector3>(); var normals=new List<Vector3>(); var uv=new List<Vector2>(); var triangles=new List<int>();
            for(var i=0;i<=major;i++)
            {
                var a=i*Mathf.PI*2/major;
                for(var j=0;j<=minor;j++)
                {
                    var b=j*Mathf.PI*2/minor;
                    var n=new Vector3(Mathf.Sin(a)*Mathf.Cos(b),Mathf.Sin(b),Mathf.Cos(a)*Mathf.Cos(b));
                    var p=new Vector3(Mathf.Sin(a)*(ring+tube*Mathf.Cos(b)),tube*Mathf.Sin(b),Mathf.Cos(a)*(ring+tube*Mathf.Cos(b)));
                    vertices.Add(p); normals.Add(n); uv.Add(new Vector2(i/(float)major,j/(float)minor));
                }
            }
            for(var i=0;i<major;i++)for(var j=0;j<minor;j++)
            {
                var a=i*(minor+1)+j; var b=a+1; var c=a+minor+1; var d=c+1; triangles.Add(a);triangles.Add(c);triangles.Add(b); triangles.Add(b);triangles.Add(c);triangles.Add(d);
            }
            return MeshOf("AvatarTorus",vertices,normals,uv,triangles);
        }

        /// <summary>
        /// A triangular prism: a right triangle in XY with its corner at (-0.5, -0.5), extruded
        /// from z -0.5 to 0.5. Its six vertices are shared by all faces, so RecalculateNormals
        /// averages across the edges.
        /// </summary>
        private static Mesh CreateWedgeMesh()
        {
            var vertices = new[]{new Vector3(-.5f,-.5f,-.5f),new Vector3(.5f,-.5f,-.5f),new Vector3(-.5f,.5f,-.5f),new Vector3(-.5f,-.5f,.5f),new Vector3(.5f,-.5f,.5f),new Vector3(-.5f,.5f,.5f)};
            int[] triangles={0,2,1,3,4,5,0,1,4,0,4,3,0,3,5,0,5,2,1,2,5,1,5,4};
            var mesh=new Mesh{name="AvatarTailoredWedge",hideFlags=HideFlags.HideAndDontSave};
            mesh.vertices=vertices; mesh.triangles=triangles; mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Sweeps an 8-sided tube along the points, with no end caps and no UVs. Needs at least 2
        /// points, because the first tangent reads points[1].
        /// </summary>
        private static Mesh CreateCurveMesh(IReadOnlyList<Vector3> points, float radius)
        {
            var vertices=new List<Vector3>(); var normals=new List<Vector3>(); var triangles=new List<int>();
            for(var point=0;point<points.Count;point++)
            {
                // Inner points use the central difference of their neighbours, and the two ends
                // use a one-sided difference.
                var tangent=point==0?points[1]-points[0]:point==points.Count-1?points[point]-points[point-1]:points[point+1]-points[point-1];
                tangent.Normalize();
                var axis=Vector3.Cross(tangent,Vector3.forward).normalized;
                // When the tangent is nearly parallel to +z, the cross product is near zero, so +x
                // is used as the ring's axis instead.
                if(axis.sqrMagnitude<.01f)axis=Vector3.right;
                var second=Vector3.Cross(axis,tangent).normalized;
                for(var i=0;i<8;i++)
                {
                    var angle=i*Mathf.PI*2/8; var normal=axis*Mathf.Cos(angle)+second*Mathf.Sin(angle);
                    vertices.Add(points[point]+normal*radius); normals.Add(normal);
                }
            }
            for(var point=0;point<points.Count-1;point++)for(var i=0;i<8;i++)
            {
                var next=(i+1)%8; var a=point*8+i; var b=point*8+next; var c=(point+1)*8+i; var d=(point+1)*8+next;
                triangles.Add(a);triangles.Add(c);triangles.Add(b); triangles.Add(b);triangles.Add(c);triangles.Add(d);
            }
            var mesh=new Mesh{name="AvatarCurve",hideFlags=HideFlags.HideAndDontSave};
            mesh.SetVertices(vertices);mesh.SetNormals(normals);mesh.SetTriangles(triangles,0);mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Uses the caller's normals as given; only bounds are recalculated, so the supplied
        /// normals must already match the vertices.
        /// </summary>
        private static Mesh MeshOf(string name,List<Vector3> vertices,List<Vector3> normals,List<Vector2> uv,List<int> triangles)
        {
            var mesh=new Mesh{name=name,hideFlags=HideFlags.HideAndDontSave};
            mesh.SetVertices(vertices);mesh.SetNormals(normals);mesh.SetUVs(0,uv);mesh.SetTriangles(triangles,0);mesh.RecalculateBounds();
            return mesh;
        }
    }
}
