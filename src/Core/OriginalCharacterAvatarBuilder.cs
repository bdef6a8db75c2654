/*
 * Builds a character's visual from a prefab loaded from Resources. TryBuild creates a Visual child
 * under the character and instantiates the prefab beneath an offset, scaled holder. It then shows
 * only the hair, jacket and accessory variants the profile selects, sets blend shapes, swaps every
 * renderer's materials for new tinted ones, and adds empty named marker objects. It also wires an
 * Animator and a CharacterFacialAnimator, and returns a rig holding the Visual, the Animator and
 * four limb bones found by name. Each material made here is registered with an
 * OriginalCharacterOwnedAssets component on the Visual, which destroys them along with that
 * hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>
    /// Holds objects made at runtime that Unity does not reclaim when a GameObject is destroyed,
    /// here materials created with new Material, and destroys them in OnDestroy; it must sit on the
    /// object whose lifetime should bound them.
    /// </summary>
    internal sealed class OriginalCharacterOwnedAssets : MonoBehaviour
    {
        /// <summary>
        /// Grows only through Own until OnDestroy clears it; the same object added twice is kept
        /// twice.
        /// </summary>
        private readonly List<Object> _assets = new List<Object>();

        public void Own(Object asset)
        {
            // Null is ignored, so callers may pass a result without checking it first.
            if (asset != null)
            {
                _assets.Add(asset);
            }
        }

        private void OnDestroy()
        {
            // Entries may already be gone if something else destroyed them; Unity's overloaded
            // null check skips those.
            for (int i = 0; i < _assets.Count; i++)
            {
                if (_assets[i] != null)
                {
                    Destroy(_assets[i]);
                }
            }

            _assets.Clear();
        }
    }

    internal static class OriginalCharacterAvatarBuilder
    {
        /// <summary>
        /// Both loads go through Resources, so these paths are relative to a Resources folder and
        /// carry no file extension.
        /// </summary>
        private const string ResourcePath = "OriginalCharacters/EditorialHumanoid";
        private const string ControllerPath = "OriginalCharacters/EditorialHumanoidController";

        /// <summary>
        /// Indexed directly by HairStyleIndex in AddCompatibilityMarkers, so that index must be 0
        /// to 5 or the lookup throws.
        /// </summary>
        private static readonly string[] HairMarkers = new string[]
        {
            "SidePart", "SculptedUpdo", "TwinBuns", "CloseCrop", "BluntBob", "PetiteBuns"
        };

        /// <summary>
        /// Indexed directly by JacketStyleIndex in AddCompatibilityMarkers, so that index must be 0
        /// to 5 or the lookup throws.
        /// </summary>
        private static readonly string[] JacketMarkers = new string[]
        {
            "JacketButton_0", "DoubleButton_0_-1", "ShawlCollar", "SafariPocket_L_U",
            "Tailcoat_L", "ModernZip"
        };

        /// <summary>
        /// Returns false with rig null only when the prefab cannot be loaded. Otherwise it builds
        /// the whole hierarchy and sets rig, and returns true only if all four limb bones were
        /// found.
        /// </summary>
        public static bool TryBuild(
            Transform character,
            PlayerCharacterProfile profile,
            int layer,
            bool isPlayer,
            bool portraitPose,
            out CharacterAvatarBuilder.Rig rig)
        {
            rig = null;
            // When the prefab is missing, nothing is created and rig stays null.
            GameObject prefab = Resources.Load<GameObject>(ResourcePath);
            if (prefab == null)
            {
                return false;
            }

            // A false result from bone lookup still leaves this Visual hierarchy attached under
            // character.
            Transform visual = new GameObject("Visual").transform;
            visual.SetParent(character, false);
            visual.gameObject.layer = layer;
            // Added on the Visual so that destroying the Visual releases every material
            // ApplyMaterials creates.
            OriginalCharacterOwnedAssets owned = visual.gameObject.AddComponent<OriginalCharacterOwnedAssets>();

            Transform editorial = new GameObject("EditorialHumanoidCharacter").transform;
            editorial.SetParent(visual, false);
            // The holder's offset and scale are local to Visual, so they move and resize the whole
            // instance together without touching the prefab.
            editorial.localPosition = new Vector3(0f, -0.98f, 0f);
            editorial.localScale = Vector3.one * 1.12f;
            editorial.localRotation = Quaternion.identity;

            GameObject model = Object.Instantiate(prefab, editorial);
            model.name = "EditorialRigAndWardrobe";
            // ApplyMaterials also walks inactive renderers, so hidden variants still get
            // replacement materials and show correct colors if enabled later.
            SetVariantVisibility(model.transform, "HairStyle", profile.HairStyleIndex);
            SetVariantVisibility(model.transform, "JacketStyle", profile.JacketStyleIndex);
            SetVariantVisibility(model.transform, "AccessoryStyle", profile.AccessoryIndex);
            ApplyMorphs(model, profile);
            ApplyMaterials(model, profile, owned);
            AddCompatibilityMarkers(visual, profile, isPlayer, layer);

            // Bones are matched by exact name anywhere in the instance, inactive objects included;
            // a missing bone stays null and makes TryBuild return false.
            Transform leftArm = Find(model.transform, "mixamorig:LeftArm");
            Transform rightArm = Find(model.transform, "mixamorig:RightArm");
            Transform leftLeg = Find(model.transform, "mixamorig:LeftUpLeg");
            Transform rightLeg = Find(model.transform, "mixamorig:RightUpLeg");

            Animator animator = model.GetComponent<Animator>();
            // The prefab may lack an Animator; one is added if absent, so the rig always has one.
            if (animator == null) animator = model.AddComponent<Animator>();
            RuntimeAnimatorController controller = Resources.Load<RuntimeAnimatorController>(ControllerPath);
            // Without the controller asset, the Animator is kept with no controller; this does not
            // change the return value.
            if (controller != null)
            {
                animator.runtimeAnimatorController = controller;
            }
            // Root motion off keeps animation from moving the model's transform; AlwaysAnimate
            // keeps it updating while off screen.
            animator.applyRootMotion = false;
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            CharacterFacialAnimator facial = model.AddComponent<CharacterFacialAnimator>();
            // The seed combines hair and face indices, e.g. hair 2 and face 3 give 2 + 3 * 7 = 23.
            facial.Configure(profile.HairStyleIndex + profile.FaceIndex * 7, animator);

            // Runs after the model, markers and facial component exist, so everything under
            // Visual, including the prefab's own children, ends on layer.
            SetLayerRecursively(visual, layer);
            rig = new CharacterAvatarBuilder.Rig
            {
                Visual = visual,
                Animator = animator,
                LeftArm = leftArm,
                RightArm = rightArm,
                LeftLeg = leftLeg,
                RightLeg = rightLeg
            };
            // rig is already assigned at this point, so callers get the partial rig even when this
            // is false.
            return leftArm != null && rightArm != null && leftLeg != null && rightLeg != null;
        }

        /// <summary>
        /// Sets the profile's body and face blend shapes to 100 and every other shape in the Body_,
        /// Face_ and Expr_ families to 0; shapes outside those families keep their weight.
        /// BodyTypeIndex 1, or any value but 0, 2 or 3, selects no body shape, so all Body_ shapes
        /// go to 0.
        /// </summary>
        private static void ApplyMorphs(GameObject model, PlayerCharacterProfile profile)
        {
            string body = profile.BodyTypeIndex == 0 ? "Body_Lean" :
                profile.BodyTypeIndex == 2 ? "Body_Broad" :
                profile.BodyTypeIndex == 3 ? "Body_Longline" : null;
            string[] faceShapes =
            {
                "Face_Oval", "Face_Square", "Face_Diamond",
                "Face_Round", "Face_Triangular", "Face_Rectangular"
            };
            // Mathf.Abs plus modulo wraps any index into range, e.g. 7 gives Face_Square and -2
            // gives Face_Diamond.
            string face = faceShapes[Mathf.Abs(profile.FaceIndex) % faceShapes.Length];

            // Includes inactive renderers, so hidden variants also receive the weights.
            SkinnedMeshRenderer[] renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                Mesh mesh = renderers[r].sharedMesh;
                if (mesh == null) continue;
                for (int i = 0; i < mesh.blendShapeCount; i++)
                {
                    // Compared after stripping any dotted prefix, so a name such as
                    // Head.Face_Round matches Face_Round.
                    string name = NormalizeShapeName(mesh.GetBlendShapeName(i));
                    float weight = name == body || name == face ? 100f : 0f;
                    if (name.StartsWith("Body_") || name.StartsWith("Face_") || name.StartsWith("Expr_"))
                    {
                        renderers[r].SetBlendShapeWeight(i, weight);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the last '.', or the whole name if there is none; e.g.
        /// A.B.Face_Oval becomes Face_Oval.
        /// </summary>
        private static string NormalizeShapeName(string shape)
        {
            int separator = shape.LastIndexOf('.');
            return separator >= 0 ? shape.Substring(separator + 1) : shape;
        }

        // Group the already-authored FBX pieces into a fixed number of
        // tailoring/limb silhouettes.
        private readonly struct BodyBuild
        {
            /// <summary>
            /// Per-axis local scale multipliers for each group; 1 on an axis leaves it unchanged.
            /// </summary>
            public readonly Vector3 Tailoring;
            public readonly Vector3 Arms;
            public readonly Vector3 Legs;
            public readonly Vector3 Neck;
            public BodyBuild(Vector3 tailoring, Vector3 arms, Vector3 legs, Vector3 neck)
            {
                Tailoring = tailoring;
                Arms = arms;
                Legs = legs;
                Neck = neck;
            }
        }

        /// <summary>
        /// Sorts MeshRenderers by name into four groups, reparents each group under a new child of
        /// the anchor and scales that child. Index 1 and any unlisted value fall to the default
        /// build. Because renderers are reparented, the hierarchy under model changes shape, though
        /// object names stay the same.
        /// </summary>
        private static void ApplyBodyBuild(Transform model, int bodyTypeIndex)
        {
            BodyBuild build;
            switch (bodyTypeIndex)
            {
                case 0: // Lean young man
                    build = new BodyBuild(new Vector3(.900f, 1.010f, .940f), new Vector3(.930f, 1.000f, .950f), new Vector3(.950f, 1.018f, .960f), new Vector3(.960f, 1.000f, .960f)); break;
                case 2: // Broad older man
                    build = new BodyBuild(new Vector3(1.090f, .990f, 1.070f), new Vector3(1.080f, 1.000f, 1.060f), new Vector3(1.060f, 1.018f, 1.040f), new Vector3(1.040f, 1.000f, 1.040f)); break;
                case 3: // Longline woman
                    build = new BodyBuild(new Vector3(.960f, .950f, .980f), new Vector3(.970f, 1.000f, .980f), new Vector3(.970f, 1.040f, .980f), new Vector3(.980f, 1.000f, .980f)); break;
                default: // Standard young man
                    build = new BodyBuild(Vector3.one, Vector3.one, new Vector3(1f, 1.018f, 1f), Vector3.one); break;
            }

            var tailoring = new List<Transform>();
            var arms = new List<Transform>();
            var legs = new List<Transform>();
            var neck = new List<Transform>();
            // Only MeshRenderers are grouped; skinned meshes stay where they are. A name matching
            // several tests goes to the first group tested, so tailoring wins over arms, legs and
            // neck.
            MeshRenderer[] renderers = model.GetComponentsInChildren<MeshRenderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                string n = renderers[i].name;
                if (n.StartsWith("JacketStyle") || n == "ShirtFront" || n.StartsWith("Waistcoat") || n == "Tie")
                {
                    tailoring.Add(renderers[i].transform);
                }
                else if (n.StartsWith("Sleeve") || n.StartsWith("Cuff") || n.StartsWith("Hand.") || n.StartsWith("Thumb."))
                {
                    arms.Add(renderers[i].transform);
                }
                else if (n.StartsWith("Trouser") || n.StartsWith("ShoeUpper") || n.StartsWith("ShoeSole"))
                {
                    legs.Add(renderers[i].transform);
                }
                else if (n == "Neck")
                {
                    neck.Add(renderers[i].transform);
                }
            }

            // Groups hang off an object named EditorialRig if one exists, otherwise off model
            // itself.
            Transform anchor = Find(model, "EditorialRig") ?? model;
            GroupAndScale(anchor, "BodyBuild_Tailoring", tailoring, build.Tailoring, GroupPivot.Center);
            GroupAndScale(anchor, "BodyBuild_Arms", arms, build.Arms, GroupPivot.RootLine);
            GroupAndScale(anchor, "BodyBuild_Legs", legs, build.Legs, GroupPivot.FloorLine);
            GroupAndScale(anchor, "BodyBuild_Neck", neck, build.Neck, GroupPivot.Center);
        }

        private enum GroupPivot { Center, RootLine, FloorLine }

        /// <summary>
        /// Reparents items under a new object placed at a pivot and then scales that object, so
        /// every item scales about the pivot rather than its own origin. An empty list creates
        /// nothing.
        /// </summary>
        private static void GroupAndScale(Transform anchor, string name, List<Transform> items, Vector3 scale, GroupPivot pivotMode)
        {
            if (items.Count == 0) return;
            bool hasBounds = false;
            Bounds bounds = new Bounds();
            // Bounds are world-space and cover only active renderers; inactive items are still
            // moved into the group.
            foreach (Transform item in items)
            {
                MeshRenderer mr = item.GetComponent<MeshRenderer>();
                if (mr == null || !mr.gameObject.activeInHierarchy) continue;
                if (!hasBounds)
                {
                    bounds = mr.bounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(mr.bounds);
                }
            }
            // If no item is active, the first item's renderer bounds are used; if it has no
            // renderer, the pivot falls back to the anchor's position.
            if (!hasBounds && items[0].GetComponent<MeshRenderer>() != null)
            {
                bounds = items[0].GetComponent<MeshRenderer>().bounds;
                hasBounds = true;
            }

            Vector3 pivot = hasBounds ? bounds.center : anchor.position;
            // RootLine and FloorLine put the pivot on the anchor's vertical axis; RootLine keeps
            // the bounds' center height and FloorLine drops to the lowest point. E.g. legs scaled
            // 1.018 in y about the floor line grow upward while their lowest point stays fixed.
            if (pivotMode == GroupPivot.RootLine || pivotMode == GroupPivot.FloorLine)
            {
                pivot.x = anchor.position.x;
                pivot.z = anchor.position.z;
            }
            if (pivotMode == GroupPivot.FloorLine && hasBounds)
            {
                pivot.y = bounds.min.y;
            }

            // Parented first, then placed in world space, and items reparented keeping their world
            // pose, so nothing moves until localScale is applied last.
            Transform group = new GameObject(name).transform;
            group.SetParent(anchor, false);
            group.position = pivot;
            foreach (Transform item in items) item.SetParent(group, true);
            group.localScale = scale;
        }

        /// <summary>
        /// Activates objects whose names begin with prefix, the selected number and '_', and
        /// deactivates every other object starting with prefix. The trailing underscore stops index
        /// 1 from also matching HairStyle12_ names. An out-of-range index leaves every variant of
        /// that prefix hidden.
        /// </summary>
        private static void SetVariantVisibility(Transform root, string prefix, int selected)
        {
            string chosen = prefix + selected.ToString() + "_";
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].name.StartsWith(prefix))
                {
                    all[i].gameObject.SetActive(all[i].name.StartsWith(chosen));
                }
            }
        }

        /// <summary>
        /// Replaces every material slot on every renderer, active or not, with a new material
        /// tinted from the profile; the prefab's materials are read only for their names. Equal
        /// keys reuse one material through shared, and each new material is handed to owned.
        /// </summary>
        private static void ApplyMaterials(
            GameObject model,
            PlayerCharacterProfile profile,
            OriginalCharacterOwnedAssets owned)
        {
            Dictionary<string, Material> shared = new Dictionary<string, Material>();
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                Renderer renderer = renderers[r];
                Material[] materials = renderer.sharedMaterials;
                Material[] replacement = new Material[materials.Length];
                for (int i = 0; i < materials.Length; i++)
                {
                    // A null slot gets an empty source name and still receives a new material.
                    string source = materials[i] == null ? string.Empty : materials[i].name;
                    // Slot 1 of any JacketStyle renderer takes the outfit's lapel color, whatever
                    // its source material is named.
                    bool selectedLapel = renderer.name.StartsWith("JacketStyle") && i == 1;
                    // The key joins renderer and source names, plus the slot index for JacketStyle
                    // renderers so their lapel and body slots never share. Renderers with the same
                    // name and source share one material.
                    string key = renderer.name + "|" + source +
                        (renderer.name.StartsWith("JacketStyle") ? "|" + i : string.Empty);
                    Material material;
                    if (!shared.TryGetValue(key, out material))
                    {
                        Color color = selectedLapel
                            ? LapelColor(profile.OutfitIndex)
                            : ColorFor(renderer.name, source, profile);
                        material = CreateMaterial(renderer.name, source, color, owned);
                        shared[key] = material;
                    }
                    replacement[i] = material;
                }
                // Written once per renderer on this instance only, so the prefab asset keeps its
                // own materials.
                renderer.sharedMaterials = replacement;
            }
        }

        /// <summary>
        /// Tests run in order and the first match wins: an accessory renderer gets accessory colors
        /// even if its material mentions skin, and a hair highlight source is caught before the
        /// general hair test. Names are compared lowercased, and anything unmatched goes to
        /// sourceFallback.
        /// </summary>
        private static Color ColorFor(string rendererName, string materialName, PlayerCharacterProfile profile)
        {
            string renderer = rendererName.ToLowerInvariant();
            string source = materialName.ToLowerInvariant();
            if (renderer.StartsWith("accessorystyle"))
            {
                if (renderer.Contains("brim") || renderer.Contains("chain")) return profile.AccessoryBrimColor;
                if (renderer.Contains("band")) return profile.AccessoryBandColor;
                return profile.AccessoryColor;
            }
            if (source.Contains("skin") || renderer == "editorialbody") return profile.SkinColor;
            if (renderer.StartsWith("brow")) return profile.HairColor;
            if (renderer.StartsWith("hairstyle")) return profile.HairColor;
            if (source.Contains("facial ink") || renderer.StartsWith("pupil")) return new Color(.018f, .014f, .016f);
            if (source.Contains("hair highlight"))
                return Color.Lerp(profile.HairColor, new Color(.82f, .77f, .69f), .055f);
            if (source.Contains("hair")) return profile.HairColor;
            if (source.Contains("eye warm") || renderer.StartsWith("eye.")) return new Color(.82f, .80f, .73f);
            if (source.Contains("iris") || renderer.StartsWith("iris."))
            {
                Color[] irises =
                {
                    new Color(.400f,.620f,.660f),
                    new Color(.330f,.470f,.250f),
                    new Color(.480f,.290f,.130f),
                    new Color(.280f,.340f,.580f),
                    new Color(.290f,.180f,.100f),
                    new Color(.470f,.400f,.290f)
                };
                // Wraps FaceIndex into the six entries, e.g. face 8 gives entry 2.
                return irises[profile.FaceIndex % irises.Length];
            }
            // shirtfront and tie are compared for equality, so only renderers with exactly those
            // names match those tests.
            if (source.Contains("cream") || renderer == "shirtfront") return new Color(.880f,.840f,.740f);
            if (source.Contains("brass") || renderer.Contains("button")) return new Color(.730f,.430f,.120f);
            if (renderer == "tie") return TieColor(profile.OutfitIndex);
            if (source.Contains("oxblood")) return new Color(.340f,.055f,.065f);
            if (source.Contains("leather") || renderer.Contains("shoe")) return new Color(.110f,.045f,.025f);
            if (renderer.Contains("trouser")) return profile.TrouserColor;
            if (renderer.Contains("waistcoat")) return WaistcoatColor(profile.OutfitIndex);
            if (source.Contains("shadow") || renderer.Contains("lapel") || renderer.Contains("collar") || renderer.StartsWith("cuff"))
                return LapelColor(profile.OutfitIndex);
            if (source.Contains("wool") || renderer.Contains("jacket") || renderer.Contains("sleeve")) return profile.OutfitColor;
            return sourceFallback(materialName);
        }

        /// <summary>
        /// Each palette function first normalizes the outfit index through PlayerCharacterProfile;
        /// default covers any value without its own case.
        /// </summary>
        private static Color LapelColor(int outfitIndex)
        {
            switch (PlayerCharacterProfile.NormalizeOutfitIndex(outfitIndex))
            {
                case 0: return new Color(.070f,.075f,.090f);
                case 1: return new Color(.160f,.055f,.060f);
                case 2: return new Color(.080f,.105f,.080f);
                case 3: return new Color(.120f,.065f,.115f);
                case 4: return new Color(.260f,.200f,.150f);
                default: return new Color(.105f,.105f,.105f);
            }
        }

        /// <summary>
        /// Only outfits 1, 3 and 4 have their own tie colors; all others share the default.
        /// </summary>
        private static Color TieColor(int outfitIndex)
        {
            switch (PlayerCharacterProfile.NormalizeOutfitIndex(outfitIndex))
            {
                case 1: return new Color(.660f,.490f,.200f);
                case 3: return new Color(.740f,.680f,.560f);
                case 4: return new Color(.035f,.070f,.120f);
                default: return new Color(.340f,.055f,.065f);
            }
        }

        private static Color WaistcoatColor(int outfitIndex)
        {
            switch (PlayerCharacterProfile.NormalizeOutfitIndex(outfitIndex))
            {
                case 0: return new Color(.035f,.050f,.075f);
                case 1: return new Color(.085f,.040f,.045f);
                case 2: return new Color(.035f,.065f,.045f);
                case 3: return new Color(.060f,.040f,.070f);
                case 4: return new Color(.140f,.105f,.075f);
                default: return new Color(.065f,.075f,.090f);
            }
        }

        /// <summary>
        /// Last resort in ColorFor: material names containing forest get one fixed color, and all
        /// others get another.
        /// </summary>
        private static Color sourceFallback(string materialName)
        {
            return materialName.ToLowerInvariant().Contains("forest") ? new Color(.03f,.19f,.13f) : new Color(.18f,.20f,.24f);
        }

        /// <summary>
        /// Uses URP Lit, or Standard if URP Lit is not found. It sets both color and _BaseColor so
        /// either shader takes the tint. Metal and smoothness come from name keywords. For
        /// accessories, only glasses, monocle or earring names count as metal, and the rest are
        /// soft. Smoothness takes the first match of metal, soft accessory, leather, hair and
        /// tailoring, else .28.
        /// </summary>
        private static Material CreateMaterial(
            string rendererName,
            string sourceName,
            Color color,
            OriginalCharacterOwnedAssets owned)
        {
            Material material = new Material(Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard"));
            material.name = "Editorial " + sourceName;
            material.color = color;
            material.SetColor("_BaseColor", color);
            string renderer = rendererName.ToLowerInvariant();
            bool accessoryFamily = renderer.StartsWith("accessorystyle");
            bool metallicAccessory = accessoryFamily &&
                (renderer.Contains("glasses") || renderer.Contains("monocle") || renderer.Contains("earring"));
            bool metal = accessoryFamily ? metallicAccessory :
                sourceName.ToLowerInvariant().Contains("brass") || renderer.Contains("button");
            bool leather = sourceName.ToLowerInvariant().Contains("leather") || renderer.Contains("shoe");
            bool hair = sourceName.ToLowerInvariant().Contains("hair") || renderer.StartsWith("hairstyle") || renderer.StartsWith("brow");
            bool tailoringSurface = renderer.Contains("trouser") || renderer.Contains("jacket") ||
                renderer.Contains("sleeve") || renderer.Contains("collar") ||
                sourceName.ToLowerInvariant().Contains("wool") ||
                sourceName.ToLowerInvariant().Contains("shadow");
            bool softAccessory = accessoryFamily && !metallicAccessory;
            material.SetFloat("_Metallic", metal ? .76f : 0f);
            material.SetFloat("_Smoothness", metal ? 0.62f :
                softAccessory ? 0.20f : leather ? .58f : hair ? 0.16f : tailoringSurface ? 0.14f : .28f);
            // Hair, cloth and soft accessories lose specular highlights and environment
            // reflections; each is set both as a float and as a keyword so the shader variant
            // matches.
            if (hair || tailoringSurface || softAccessory)
            {
                material.SetFloat("_SpecularHighlights", 0f);
                material.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                material.SetFloat("_EnvironmentReflections", 0f);
                material.EnableKeyword("_ENVIRONMENTREFLECTIONS_OFF");
            }
            if (hair)
            {
                // Keep the back and underside of the hair geometry visible.
                material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
                material.doubleSidedGI = true;
            }
            // Registered so the material is destroyed with the Visual.
            owned.Own(material);
            return material;
        }

        /// <summary>
        /// Adds empty child objects under visual whose names reflect the profile's choices.
        /// AccessoryIndex 3 adds both GlassesLens_R and MonocleChain, and 0 or any value above 5
        /// adds no accessory marker. InvestigatorPin is added only when isPlayer is true.
        /// </summary>
        private static void AddCompatibilityMarkers(
            Transform visual,
            PlayerCharacterProfile profile,
            bool isPlayer,
            int layer)
        {
            Marker(visual, HairMarkers[profile.HairStyleIndex], layer);
            Marker(visual, JacketMarkers[profile.JacketStyleIndex], layer);
            Marker(visual, "Hairline", layer);
            // FaceIndex goes into the name unwrapped, e.g. FaceStyle_8.
            Marker(visual, $"FaceStyle_{profile.FaceIndex}", layer);
            string accessory = profile.AccessoryIndex == 1 ? "FedoraCrown" :
                profile.AccessoryIndex == 2 ? "GlassesLens_L" :
                profile.AccessoryIndex == 3 ? "GlassesLens_R" :
                profile.AccessoryIndex == 4 ? "Headband" :
                profile.AccessoryIndex == 5 ? "Earring_L" : null;
            if (accessory != null) Marker(visual, accessory, layer);
            if (profile.AccessoryIndex == 3) Marker(visual, "MonocleChain", layer);
            if (isPlayer) Marker(visual, "InvestigatorPin", layer);
        }

        /// <summary>
        /// Parented with worldPositionStays false, so the marker sits at the parent's origin.
        /// </summary>
        private static Transform Marker(Transform parent, string name, int layer)
        {
            Transform marker = new GameObject(name).transform;
            marker.SetParent(parent, false);
            marker.gameObject.layer = layer;
            return marker;
        }

        /// <summary>
        /// Searches root and every descendant, inactive ones included, and returns the first exact
        /// name match in GetComponentsInChildren order, or null.
        /// </summary>
        private static Transform Find(Transform root, string name)
        {
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].name == name) return all[i];
            }
            return null;
        }

        private static void SetLayerRecursively(Transform root, int layer)
        {
            // Includes inactive objects, so hidden variants are already on the layer when shown
            // later.
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++) all[i].gameObject.layer = layer;
        }
    }
}
