/*
 * Builds a procedural tabletop instrument under an InvestigationPuzzle and keeps its moving pieces
 * in step with that puzzle's state. Create parents a new root to the puzzle, assigns Puzzle and
 * calls Build. Build makes the materials, the case, one apparatus layout chosen from the
 * definition's kind and apparatus strings, a status lamp, a discovery card, a focus halo and three
 * lights, then merges static meshes and snaps everything to the current state. Every frame,
 * Refresh eases the lid, latch, pieces, card and lamp toward Puzzle.State, using HeldSlot,
 * HeldRing, HeldPoint and HeldRingAngle set by outside code for dragged pieces. Materials and
 * meshes it creates are tracked and destroyed with the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MurderMystery.Core
{
    // Laboratory-grade analytic instruments with entirely separate tools and
    // mechanics. Their case, controls, maker's plates and discoveries are in
    // local mechanism space and follow the crime scene's own alignment.
    public sealed class InvestigationMechanism : MonoBehaviour
    {
        /// <summary>
        /// Assigned by Create before Build runs. Definition and every builder read through it, so
        /// Build cannot run before it is set.
        /// </summary>
        public InvestigationPuzzle Puzzle { get; private set; }
        public InvestigationDefinition Definition => Puzzle.Definition;
        /// <summary>
        /// Controls in registration order. Focus stores an index into this list, so its order must
        /// not change after Build.
        /// </summary>
        public IReadOnlyList<InvestigationControl> Controls => _controls;
        /// <summary>
        /// One transform per piece, indexed by the piece id used in the state arrays. The length
        /// comes from Definition.initial, and the builders fill three, six or four entries
        /// depending on the layout, so initial must be at least that long.
        /// </summary>
        public Transform[] Parts { get; private set; }
        public Transform Clamp { get; private set; }
        public Transform Discovery { get; private set; }
        /// <summary>
        /// Pivot on the rear hinge line; Refresh rotates it about X to open the hood.
        /// </summary>
        public Transform Cover { get; private set; }
        /// <summary>
        /// Mechanism-local drag position written by callers; Refresh floats the held slot piece .13
        /// above it.
        /// </summary>
        public Vector3 HeldPoint { get; set; }
        /// <summary>
        /// Degrees applied directly to the ring named by HeldRing, with no easing.
        /// </summary>
        public float HeldRingAngle { get; set; }
        public bool IsInspecting { get; private set; }
        public UnityEngine.Object ViewOwner { get; set; }

        /// <summary>
        /// The root keeps no world position when parented, so its offset and scale are relative to
        /// the puzzle. With an EnvironmentContentSocket whose Reveal is set, the apparatus drops
        /// only .035 and shrinks to .57; otherwise it sits .105 down at full size. Puzzle is
        /// assigned before Build because every builder reads Definition through it.
        /// </summary>
        public static InvestigationMechanism Create(InvestigationPuzzle puzzle)
        {
            var root = new GameObject("StudyApparatus");
            root.transform.SetParent(puzzle.transform, false);
            var socket = puzzle.GetComponent<EnvironmentContentSocket>();
            bool socketed = socket != null && socket.Reveal != null;
            root.transform.localPosition = new Vector3(0f, socketed ? -0.035f : -0.105f, 0f);
            root.transform.localScale = Vector3.one * (socketed ? .57f : 1f);
            var mechanism = root.AddComponent<InvestigationMechanism>();
            mechanism.Puzzle = puzzle;
            mechanism.Build();
            return mechanism;
        }

        /// <summary>
        /// Order matters here. Palette runs first because every builder uses its materials. Parts
        /// is sized before the layout builders fill it. The layer pass follows all geometry, so
        /// every child is lit by the instrument lights. Batching follows the halo's creation, so
        /// the halo counts as a moving owner. Refresh(true) then snaps pieces to the state instead
        /// of easing from the build pose.
        /// </summary>
        void Build()
        {
            _block = new MaterialPropertyBlock();
            Palette();
            BuildCase();
            Parts = new Transform[Definition.initial.Length];
            // Ring puzzles pick a layout by apparatus: chart_plotter, any name ending in "press",
            // or the optics comparator otherwise. "tiles" builds fragments, and every other kind
            // builds document registers.
            if (Definition.kind == "rings")
            {
                if (Definition.apparatus == "chart_plotter") BuildPlotter();
                else if (Definition.apparatus.EndsWith("press")) BuildPress();
                else BuildOptics();
            }
            else if (Definition.kind == "tiles") BuildFragments();
            else BuildRegisters();
            BuildStatusLamp();
            BuildDiscovery();
            // Hidden until Focus picks a control while inspecting; Refresh moves it over that
            // control.
            _focusMark = Node("SelectionHalo", transform, Vector3.zero);
            Ring(_focusMark, "Brass focus", Vector3.zero, .1f, .005f, .004f, _accent);
            _focusMark.gameObject.SetActive(false);
            // The three lights are created disabled and only switched on by SetInspecting.
            AddLight("Instrument key", new Vector3(-.65f, 1.9f, -.9f), new Color(1, .88f, .71f), 4.5f, LightType.Spot);
            AddLight("Cool instrument fill", new Vector3(.8f, 1.25f, -.25f), new Color(.59f, .78f, 1), 1.8f, LightType.Point);
            AddLight("Brass edge light", new Vector3(.5f, 1.6f, .95f), new Color(1, .76f, .42f), 3.2f, LightType.Spot);
            // Every descendant, including inactive ones, moves to DetailLayer and is marked
            // non-static, since the lid, latch and pieces move at runtime.
            foreach (var t in GetComponentsInChildren<Transform>(true)) { t.gameObject.layer = DetailLayer; t.gameObject.isStatic = false; }
            BatchMachinedSurfaces();
            Refresh(true);
        }

        /// <summary>
        /// Turns all instrument lights on or off with inspection. Leaving inspection also resets
        /// both held indices to -1 and clears focus, so no piece stays lifted or highlighted.
        /// </summary>
        public void SetInspecting(bool enabled)
        {
            IsInspecting = enabled;
            foreach (var light in _lights) light.enabled = enabled;
            if (!enabled) { HeldSlot = HeldRing = -1; Focus(null); }
        }

        /// <summary>
        /// Stores the control's position in _controls, or -1 for null. The halo shows only when a
        /// control is given and inspection is on; Refresh does the positioning.
        /// </summary>
        public void Focus(InvestigationControl control)
        {
            _focused = control != null ? _controls.IndexOf(control) : -1;
            if (_focusMark == null) return;
            _focusMark.gameObject.SetActive(control != null && IsInspecting);
        }

        /// <summary>
        /// Tiles use a three-column, two-row grid. Slot 4 is column 4 % 3 = 1 and row 4 / 3 = 1, so
        /// x = -.49 + .365 = -.125 and z = .27 - .4 = -.13. Other kinds stack slots in one column
        /// at x -.14, .228 apart, so slot 2 is at z = .35 - .456 = -.106.
        /// </summary>
        public Vector3 SlotPoint(int slot)
        {
            if (Definition.kind == "tiles") return new Vector3(-.49f + slot % 3 * .365f, .165f, .27f - slot / 3 * .4f);
            return new Vector3(-.14f, .184f, .35f - slot * .228f);
        }

        /// <summary>
        /// Compares only x and z, by squared distance, so a point must be within .3 of a slot
        /// centre (.3 squared is .09). Strict less-than keeps the lowest index on ties, and -1
        /// means no slot is close enough. Only slots below Parts.Length are tested.
        /// </summary>
        public int NearestSlot(Vector3 local)
        {
            int best = -1; float bestDistance = .09f;
            for (int i = 0; i < Parts.Length; i++)
            {
                var point = SlotPoint(i);
                float d = new Vector2(point.x - local.x, point.z - local.z).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Plotter arms are stacked at rising heights, so their own local positions are returned.
        /// The three press dies sit .39 apart at x -.46, -.07 and .32. Optics carriers share one
        /// fixed centre.
        /// </summary>
        public Vector3 RingCenter(int index)
        {
            if (Definition.apparatus == "chart_plotter") return Parts[index].localPosition;
            if (Definition.apparatus.EndsWith("press")) return new Vector3(-.46f + index * .39f, .24f, -.06f);
            return new Vector3(-.18f, .18f, .05f);
        }

        public void Refresh(bool immediate = false)
        {
            if (Puzzle == null) return;
            var state = Puzzle.State;
            // Frame-rate independent easing: each call closes the fraction 1 - e^(-k·dt) of the
            // remaining gap. At 60 fps, dt ≈ .0167 gives settle ≈ .20 and motion ≈ .08, so pieces
            // settle faster than the lid and card. Immediate calls and edit mode use 1 to jump
            // straight to targets. Unscaled time keeps motion going at zero time scale.
            float settle = immediate || !Application.isPlaying ? 1 : 1 - Mathf.Exp(-Time.unscaledDeltaTime * 13);
            float motion = immediate || !Application.isPlaying ? 1 : 1 - Mathf.Exp(-Time.unscaledDeltaTime * 5);
            _open = Mathf.Lerp(_open, state.Prepared ? 1 : 0, motion);
            _examined = Mathf.Lerp(_examined, state.Examined ? 1 : 0, motion);
            // The lamp counts either an examined puzzle or a solved arrangement as done.
            _solvedGlow = Mathf.Lerp(_solvedGlow, state.Examined || state.ArrangementSolved ? 1 : 0, settle);
            // Fully open is 115° about the rear hinge, while the latch slides .09 toward -z.
            Cover.localRotation = Quaternion.Euler(115f * _open, 0, 0);
            Clamp.localPosition = new Vector3(0, .112f, -.635f - .09f * _open);
            for (int i = 0; i < Parts.Length; i++)
            {
                if (Definition.kind == "rings")
                {
                    // Each ring value step is 30°, so twelve steps make a full turn and value 3
                    // gives 90°. Radial and Euler(0, a, 0) both send +z to (sin a, 0, cos a). A
                    // mark at the part's local +z therefore lands on the fixed witness drawn at
                    // target × 30 when the value equals the target.
                    float angle = state.Values[i] * 30;
                    // A held ring follows HeldRingAngle exactly so it tracks the pointer. Once
                    // HeldRing changes, it eases back toward the state's angle.
                    Parts[i].localRotation = HeldRing == i
                        ? Quaternion.Euler(0, HeldRingAngle, 0)
                        : Quaternion.Slerp(Parts[i].localRotation, Quaternion.Euler(0, angle, 0), settle);
                }
                else
                {
                    // For tiles, Order lists which piece sits in each slot, so a piece's slot is
                    // its position in Order. For registers the same lookup is made in Values.
                    int slot = Definition.kind == "tiles" ? Array.IndexOf(state.Order, i) : Array.IndexOf(state.Values, i);
                    var target = SlotPoint(slot);
                    // A piece counts as lifted while held or selected. Held pieces float .13 above
                    // HeldPoint; selected ones rise .1 above their slot.
                    bool lifted = HeldSlot == slot || state.Selected == slot;
                    if (HeldSlot == slot) target = HeldPoint + Vector3.up * .13f;
                    else if (state.Selected == slot) target += Vector3.up * .1f;
                    Parts[i].localPosition = Vector3.Lerp(Parts[i].localPosition, target, settle);
                    // Tile values count quarter turns, and register strips never turn. Lifted
                    // pieces also tilt -5° on X and 3° on Z.
                    float rotation = Definition.kind == "tiles" ? state.Values[i] * 90 : 0;
                    Parts[i].localRotation = Quaternion.Slerp(Parts[i].localRotation, Quaternion.Euler(lifted ? -5 : 0, rotation, lifted ? 3 : 0), settle);
                }
            }
            // As _examined goes from 0 to 1, the card eases out of the slip pocket, rising from y
            // .14 to .25 and moving toward -z, and tilts up to 25°. It stays hidden until the
            // state reports Examined.
            Discovery.localPosition = Vector3.Lerp(new Vector3(.69f, .14f, -.02f), new Vector3(.83f, .25f, -.6f), _examined);
            Discovery.localRotation = Quaternion.Euler(25f * _examined, 0, 0);
            Discovery.gameObject.SetActive(state.Examined);
            // Only the optics layout creates the star plate; it grows by up to 7% as the puzzle is
            // examined.
            if (_specimen != null) _specimen.localScale = Vector3.one * (.93f + .07f * _examined);
            if (_statusLens != null)
            {
                // Colour goes from a dim orange toward green as _solvedGlow rises, and emission
                // scales from .25 to .8 of that colour. The property block tints this one renderer
                // without changing the shared _accent material, which is why batching skips the
                // lens.
                var color = Color.Lerp(new Color(.5f, .19f, .05f), new Color(.36f, .9f, .66f), _solvedGlow);
                _block.SetColor("_BaseColor", color);
                _block.SetColor("_EmissionColor", color * (.25f + .55f * _solvedGlow));
                _statusLens.SetPropertyBlock(_block);
            }
            if (_focused >= 0 && _focused < _controls.Count)
            {
                var target = _controls[_focused].transform;
                // The halo sits .05 above the focused control along the instrument's up axis and
                // matches the instrument's rotation.
                _focusMark.position = target.position + transform.up * .05f;
                _focusMark.rotation = transform.rotation;
            }
        }
        void Update() => Refresh(false);
        /// <summary>
        /// Returns the first control matching kind and index, or null. AddRingControl registers one
        /// control per ring, so for rings the index selects the ring.
        /// </summary>
        public InvestigationControl FindControl(InvestigationControlKind kind, int index = 0) => _controls.FirstOrDefault(c => c.Kind == kind && c.Index == index);

        /// <summary>
        /// Intensity scales with the square of the world scale and range scales linearly. With the
        /// puzzle at unit scale, the socketed .57 build gives the key light 4.5 × .3249 ≈ 1.46 and
        /// range 2.28. The culling mask limits each light to DetailLayer, and only spots cast soft
        /// shadows. Each light aims at a point .12 above the local origin and starts disabled in
        /// _lights.
        /// </summary>
        void AddLight(string name, Vector3 p, Color color, float power, LightType type)
        {
            float scale = transform.lossyScale.x;
            var light = Node(name, transform, p).gameObject.AddComponent<Light>();
            light.type = type; light.color = color;
            light.intensity = power * scale * scale;
            light.range = 4 * scale;
            light.cullingMask = 1 << DetailLayer;
            light.spotAngle = 75;
            light.shadows = type == LightType.Spot ? LightShadows.Soft : LightShadows.None;
            light.shadowBias = .025f; light.shadowNormalBias = .12f;
            light.transform.LookAt(transform.TransformPoint(new Vector3(0, .12f, 0)));
            light.enabled = false; _lights.Add(light);
        }

        /// <summary>
        /// Donor materials come from every renderer in the Atelier/OpticalBench resource, if it
        /// loads. Surface copies the donor named "Atelier_" plus the source name, or starts from a
        /// fresh URP Lit material. It then sets colour, metallic and smoothness and lowers any
        /// normal strength to .2. Every result joins _ownedMaterials, which both OnDestroy and the
        /// batching filter rely on.
        /// </summary>
        void Palette()
        {
            var room = Resources.Load<GameObject>("Atelier/OpticalBench");
            var donors = room != null ? room.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Where(m => m != null).ToArray() : Array.Empty<Material>();
            Material Surface(string name, string source, Color color, float metal, float smooth)
            {
                var donor = donors.FirstOrDefault(m => m.name == "Atelier_" + source);
                var m = donor != null ? new Material(donor) : new Material(Shader.Find("Universal Render Pipeline/Lit"));
                m.name = "Investigation_" + name;
                m.SetColor("_BaseColor", color);
                m.SetFloat("_Metallic", metal);
                m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_BumpScale")) m.SetFloat("_BumpScale", .2f);
                _ownedMaterials.Add(m);
                return m;
            }
            _wood = Surface("Oiled walnut", "Walnut", new Color(.23f, .115f, .055f), 0, .36f);
            _brass = Surface("Satin brass", "Brass", new Color(.72f, .49f, .22f), .58f, .68f);
            _darkMetal = Surface("Oxidized steel", "Lacquer", new Color(.065f, .1f, .12f), .55f, .4f);
            // The enamel tint depends on the environment name, with a teal default for any other
            // environment.
            var enamel = Definition.environment == "art_deco_theatre" ? new Color(.23f, .048f, .057f) :
                Definition.environment == "desert_excavation" ? new Color(.19f, .24f, .15f) : new Color(.042f, .19f, .2f);
            _enamel = Surface("Enamel", "Lacquer", enamel, .18f, .53f);
            _paper = Surface("Cotton paper", "Linen", new Color(.86f, .77f, .57f), 0, .18f);
            _ivory = Surface("Ivory enamel", "Ivory", new Color(.88f, .85f, .69f), .05f, .47f);
            _ink = Surface("Printed ink", "Lacquer", new Color(.038f, .067f, .06f), 0, .22f);
            _rubber = Surface("Rubber", "Leather", new Color(.019f, .029f, .032f), 0, .16f);
            _plaster = Surface("Conservation plaster", "Stone", Definition.apparatus == "stencil_restoration" ? new Color(.63f, .37f, .19f) : new Color(.78f, .72f, .59f), 0, .12f);
            // Clearing the base map leaves plaster as a flat colour, and its normal strength is
            // lowered further to .08.
            _plaster.SetTexture("_BaseMap", null);
            _plaster.SetFloat("_BumpScale", .08f);
            _accent = Surface("Signal light", "Ivory", new Color(.37f, .86f, .69f), .12f, .45f);
            // Emission is enabled here so the status lens and halo glow; Refresh overrides the
            // lens colour per renderer.
            _accent.EnableKeyword("_EMISSION"); _accent.SetColor("_EmissionColor", new Color(.14f, .46f, .33f));

            // Exposure plates and magnifier combine: keep them transparent in
            // the forward pass, while deliberately excluding their shadow caster.
            _glass = Surface("Optical glass", "Lacquer", new Color(.35f, .66f, .72f, .16f), .15f, .92f);
            // In URP Lit, _Surface 1 selects the transparent surface and _Blend 0 selects alpha
            // blending. The blend factors, depth-write off, keyword and queue below complete that
            // setup.
            _glass.SetFloat("_Surface", 1); _glass.SetFloat("_Blend", 0);
            _glass.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            _glass.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            _glass.SetInt("_ZWrite", 0); _glass.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            _glass.SetShaderPassEnabled("ShadowCaster", false);
            _glass.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        /// <summary>
        /// Destroys only what this component made. The plotter lettering material is freed
        /// separately because it is kept out of _ownedMaterials. Owned materials and meshes follow,
        /// and Dispose skips null entries such as lettering that was never created.
        /// </summary>
        void OnDestroy()
        {
            Dispose(_chartLettering);
            foreach (var material in _ownedMaterials) Dispose(material);
            foreach (var mesh in _ownedMeshes) Dispose(mesh);
        }

        // Engraved stars, glyphs and chart lines are thousands of isolated
        // material cylinders. Batch them while keeping moving carriers, rings
        // and fragments independent.
        void BatchMachinedSurfaces()
        {
            // The root plus every transform that Refresh or callers move. _specimen is null
            // outside the optics layout.
            var movingOwners = new HashSet<Transform>(Parts) { transform, Cover, Clamp, Discovery, _focusMark, _specimen };
            var grouped = new Dictionary<(Transform owner, Material material), List<MeshFilter>>();
            foreach (var filter in GetComponentsInChildren<MeshFilter>(true))
            {
                var renderer = filter.GetComponent<MeshRenderer>();
                if (renderer == null || renderer == _statusLens || !_ownedMaterials.Contains(renderer.sharedMaterial)) continue;
                var owner = filter.transform;
                while (owner != transform && !movingOwners.Contains(owner)) owner = owner.parent;
                var key = (owner, renderer.sharedMaterial);
                if (!grouped.TryGetValue(key, out var list)) grouped[key] = list = new List<MeshFilter>();
                list.Add(filter);
            }
            foreach (var entry in grouped)
            {
                // A lone mesh gains nothing from merging and is left as it is.
                if (entry.Value.Count < 2) continue;
                var owner = entry.Key.owner;
                // 32-bit indices allow more than 65,535 vertices, which merged groups of many
                // small cylinders can exceed.
                var mesh = new Mesh { name = "Machined surfaces " + owner.name, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                mesh.CombineMeshes(entry.Value.Select(filter => new CombineInstance
                {
                    mesh = filter.sharedMesh,
                    transform = owner.worldToLocalMatrix * filter.transform.localToWorldMatrix
                }).ToArray());
                _ownedMeshes.Add(mesh);
                var batch = Node("Batched " + entry.Key.material.name, owner, Vector3.zero).gameObject;
                // Set here because Build's layer pass ran before this node existed.
                batch.layer = DetailLayer;
                batch.AddComponent<MeshFilter>().sharedMesh = mesh;
                batch.AddComponent<MeshRenderer>().sharedMaterial = entry.Key.material;
                foreach (var filter in entry.Value)
                {
                    var renderer = filter.GetComponent<MeshRenderer>();
                    // The source renderer and filter are removed; their GameObjects, and any
                    // controls or colliders on them, stay in the hierarchy.
                    renderer.enabled = false; Dispose(renderer); Dispose(filter);
                }
            }
        }

        /// <summary>
        /// Destroy only works in play mode, so edit-mode building uses DestroyImmediate.
        /// </summary>
        static void Dispose(UnityEngine.Object value)
        {
            if (value == null) return;
            if (Application.isPlaying) Destroy(value); else DestroyImmediate(value);
        }

        static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
        /// <summary>
        /// New empty child with local position only; rotation stays identity and scale one relative
        /// to the parent.
        /// </summary>
        static Transform Node(string name, Transform parent, Vector3 p) { var t = new GameObject(name).transform; t.SetParent(parent, false); t.localPosition = p; return t; }
        Transform Box(Transform parent, string name, Vector3 p, Vector3 size, Material material)
        {
            // Removes any collider the prop came with, so decorative boxes never catch pointer
            // rays; controls add their own colliders later.
            var go = StagecraftMesh.Prop(parent, name, p, size, material); DestroyCollider(go); go.isStatic = false; return go.transform;
        }
        static void DestroyCollider(GameObject go)
        {
            // Disabled before destruction because Destroy is delayed until after the current
            // update, and a disabled collider stops taking hits at once.
            var collider = go.GetComponent<Collider>(); if (collider != null) { collider.enabled = false; Dispose(collider); }
        }
        Transform Lathe(Transform parent, string name, Vector3 p, Vector2[] profile, Material material, int segments = 96)
        {
            // The identifier string combines "study-", the name and every profile point at four
            // decimals. Calls with the same name and profile therefore pass identical strings.
            var o = StagecraftMesh.Turned(parent, name, p, "study-" + name + "-" + string.Join(";", profile.Select(v => v.ToString("F4"))), profile, material, segments);
            o.isStatic = false; return o.transform;
        }
        Transform Ring(Transform parent, string name, Vector3 p, float radius, float width, float height, Material material)
        {
            // Nine-point closed profile from inner radius radius - width out to radius, with .003
            // to .004 chamfers on each corner. For example, radius .45 and width .035 span .415 to
            // .45. It uses 128 segments for smooth large rims.
            float inner = radius - width;
            return Lathe(parent, name, p, new[] { new Vector2(inner, .003f), new Vector2(inner + .003f, 0), new Vector2(radius - .003f, 0), new Vector2(radius, .004f), new Vector2(radius, height - .004f), new Vector2(radius - .004f, height), new Vector2(inner + .004f, height), new Vector2(inner, height - .004f), new Vector2(inner, .003f) }, material, 128);
        }
        Transform Disc(Transform parent, string name, Vector3 p, float radius, float height, Material material)
        {
            // The profile starts .001 off the axis and chamfers the outer rim by .004 at top and
            // bottom.
            return Lathe(parent, name, p, new[] { new Vector2(.001f, 0), new Vector2(radius - .004f, 0), new Vector2(radius, .004f), new Vector2(radius, height - .004f), new Vector2(radius - .004f, height), new Vector2(.001f, height) }, material);
        }
        Transform Rod(Transform parent, string name, Vector3 a, Vector3 b, float radius, Material material)
        {
            // The disc is built upward from its pivot. Moving the pivot to a and turning up toward
            // b makes the rod run from a to b with length |b - a|, overwriting the midpoint
            // position given to Disc.
            var t = Disc(parent, name, (a + b) / 2, radius, (b - a).magnitude, material);
            t.localRotation = Quaternion.FromToRotation(Vector3.up, b - a); t.localPosition = a; return t;
        }
        void Screw(Transform parent, Vector3 p) { Disc(parent, "Slotted screw", p, .016f, .008f, _brass); Box(parent, "Screw slot", p + Vector3.up * .009f, V(.022f, .002f, .003f), _darkMetal); }
        TextMeshPro Label(Transform parent, string name, string text, Vector3 p, Vector2 size, float font, Color color, bool flat = true)
        {
            // Flat labels turn 90° about X to lie face-up on a surface; upright ones keep
            // identity. The final font size is half the argument, rich text is off, and wrapping
            // is turned off after the theme call. Lid labels are turned to -90° by their callers
            // so they face down from the closed lid's underside.
            var label = Node(name, parent, p).gameObject.AddComponent<TextMeshPro>();
            label.text = text; label.fontSize = font; label.color = color;
            label.alignment = TextAlignmentOptions.Center; label.richText = false;
            label.rectTransform.sizeDelta = size;
            label.transform.localRotation = flat ? Quaternion.Euler(90, 0, 0) : Quaternion.identity;
            label.fontSize = font * .5f;
            MurderMystery.UI.ArtDecoTheme.Body(label);
            label.textWrappingMode = TextWrappingModes.NoWrap;
            return label;
        }
        InvestigationControl Control(Transform target, InvestigationControlKind kind, int index, string label, Vector3 size, Vector3 center = default)
        {
            // The component and box collider go on the target itself, and the control is appended
            // to _controls; center defaults to the target's origin.
            var control = target.gameObject.AddComponent<InvestigationControl>();
            control.Kind = kind; control.Index = index; control.Label = label; control.Owner = this;
            var collider = target.gameObject.AddComponent<BoxCollider>(); collider.size = size; collider.center = center;
            _controls.Add(control); return control;
        }

        void BuildCase()
        {
            Box(transform, "Rounded walnut case", V(0, .055f, 0), V(2.15f, .11f, 1.28f), _wood);
            Box(transform, "Inset brass reveal", V(0, .113f, 0), V(2.08f, .018f, 1.21f), _brass);
            Box(transform, "Enamel instrument bed", V(0, .126f, 0), V(2.03f, .02f, 1.16f), _enamel);
            // Four feet, each with a screw above, at x ±.98 and z ±.54.
            foreach (float x in new[] { -.98f, .98f })
                foreach (float z in new[] { -.54f, .54f })
                {
                    Disc(transform, "Rubber isolation foot", V(x, -.01f, z), .075f, .028f, _rubber);
                    Screw(transform, V(x, .142f, z));
                }
            // Seventeen vent slots .055 apart, from x -.43 to .45 on the front face.
            for (int i = 0; i < 17; i++) Box(transform, "Front ventilation", V(-.43f + i * .055f, .047f, -.644f), V(.024f, .036f, .008f), _darkMetal);
            foreach (float x in new[] { -.92f, .92f })
            {
                Box(transform, "Brass case corner", V(x, .04f, -.639f), V(.19f, .08f, .015f), _brass);
                Box(transform, "Leather carrying strap", V(x, .052f, .647f), V(.18f, .022f, .08f), _rubber);
            }
            // The pivot lies on the rear hinge line at z .62, and the lid parts are offset by
            // -.61, so rotating Cover about X swings the whole hood up from the back.
            Cover = Node("Hinged protective lid", transform, V(0, .15f, .62f));
            Box(Cover, "Lid walnut shell", V(0, .58f, -.61f), V(2.15f, .06f, 1.26f), _wood);
            foreach (float x in new[] { -1.05f, 1.05f }) Box(Cover, "Protective hood side", V(x, .285f, -.61f), V(.05f, .56f, 1.26f), _wood);
            foreach (float z in new[] { 0f, -1.22f }) Box(Cover, "Protective hood end", V(0, .285f, z), V(2.1f, .56f, .05f), _wood);
            Box(Cover, "Lid brass lip", V(0, .548f, -.61f), V(2.07f, .009f, 1.18f), _brass);
            Box(Cover, "Padded lid lining", V(0, .538f, -.61f), V(2.02f, .011f, 1.13f), _enamel);
            Label(Cover, "Exterior maker plate", "DECO  /  FIELD INSTRUMENTS", V(0, .613f, -.54f), new Vector2(1.8f, .17f), 1.3f, new Color(.85f, .69f, .43f));
            Label(Cover, "Exterior instrument name", Definition.title.ToUpperInvariant(), V(0, .614f, -.77f), new Vector2(1.8f, .17f), .9f, new Color(.75f, .73f, .65f));
            Label(Cover, "Maker plate", "DECO  /  FIELD INSTRUMENTS", V(0, .528f, -.75f), new Vector2(1.8f, .17f), 1.6f, new Color(.85f, .69f, .43f)).transform.localRotation = Quaternion.Euler(-90, 0, 0);
            // Ring puzzles, and any kind other than tiles or sequence, get the registration hint.
            string hint = Definition.kind == "tiles" ? "FIT THE FRACTURES · FOLLOW THE TRACE" : Definition.kind == "sequence" ? "RESTORE THE ORDER · EXAMINE THE JOIN" : "REGISTER THE MARKS · RESOLVE THE IMAGE";
            Label(Cover, "Lid instructions", hint, V(0, .527f, -.57f), new Vector2(1.85f, .13f), 1.1f, new Color(.72f, .8f, .77f)).transform.localRotation = Quaternion.Euler(-90, 0, 0);
            foreach (float x in new[] { -.7f, .7f }) { Rod(transform, "Barrel hinge", V(x - .12f, .15f, .62f), V(x + .12f, .15f, .62f), .033f, _brass); Box(transform, "Hinge leaf", V(x, .146f, .55f), V(.23f, .013f, .14f), _brass); }
            // Front latch; Refresh slides it along z as the lid opens.
            Clamp = Node("Release latch", transform, V(0, .112f, -.635f));
            Box(Clamp, "Latch housing", V(0, 0, 0), V(.29f, .048f, .105f), _brass);
            Box(Clamp, "Ridged thumb pad", V(0, .031f, -.006f), V(.16f, .038f, .075f), _darkMetal);
            for (int i = 0; i < 6; i++) Box(Clamp, "Thumb grip rib", V(-.065f + i * .026f, .052f, -.006f), V(.007f, .012f, .057f), _brass);
        }

        void BuildOptics()
        {
            var center = V(-.18f, .151f, .05f);
            Disc(transform, "Optical stage plinth", center, .51f, .045f, _darkMetal);
            Disc(transform, "Luminous viewing ground", center + V(0, .043f, 0), .46f, .008f, _ivory);
            _specimen = Node("Reference star plate", transform, center + V(0, .06f, 0));
            for (int i = 0; i < 40; i++)
            {
                // Stars sit 137.51° apart on a spiral with radius .39·√((i+1)/40), which spreads
                // them evenly over the disc. i % 7 == 0 enlarges stars 0, 7, … 35, six in all.
                float golden = i * 137.51f * Mathf.Deg2Rad, radius = .39f * Mathf.Sqrt((i + 1) / 40f);
                Disc(_specimen, "Etched star", V(Mathf.Sin(golden) * radius, 0, Mathf.Cos(golden) * radius), i % 7 == 0 ? .009f : .003f, .002f, _ink);
            }
            for (int i = 0; i < 3; i++)
            {
                // Nested carriers of radius .45, .335 and .22, each .013 higher than the last so
                // they overlap without touching.
                float radius = .45f - i * .115f;
                Parts[i] = Node("Exposure carrier " + i, transform, center + V(0, .068f + i * .013f, 0));
                Ring(Parts[i], "Knurled optical carrier", Vector3.zero, radius, .035f, .025f, _brass);
                Ring(Parts[i], "Enamel lens seat", V(0, .008f, 0), radius - .037f, .055f, .008f, _darkMetal);
                // Sixty ticks every 6°, with every fifth one longer, each turned to lie along its
                // radius.
                for (int d = 0; d < 60; d++) { float a = d * 6; Box(Parts[i], "Engraved degree", Radial(a, radius - .014f, .027f), V(.002f, .002f, d % 5 == 0 ? .025f : .013f), _ink).localRotation = Quaternion.Euler(0, a, 0); }
                // The slash lies on the carrier's local +z, so it points at the fixed star when
                // the value matches the target.
                Box(Parts[i], "Ivory registration slash", V(0, .031f, radius - .045f), V(.009f, .004f, .045f), _ivory);
                Ring(Parts[i], "Glass aperture rim", V(0, .011f, 0), radius - .095f, .007f, .006f, _brass);
                for (int g = 0; g < 3; g++)
                {
                    // Three finger grips at 30°, 150° and 270°.
                    var grip = Radial(g * 120 + 30, radius, .025f);
                    Disc(Parts[i], "Lens fingertip", grip, .025f, .036f, _darkMetal);
                    Ring(Parts[i], "Grip highlight", grip + Vector3.up * .029f, .023f, .004f, .005f, _brass);
                }
                // Definition.labels needs an entry for each carrier.
                AddRingControl(Parts[i], i, radius, Definition.labels[i]);
                float target = Definition.target[i] * 30;
                // Fixed to the root at target × 30 degrees, just beyond the carrier rim; a target
                // of 4 places it at 120°.
                var star = Node("Fixed reference star", transform, center + Radial(target, radius + .01f, .12f));
                Box(star, "Crosshair A", Vector3.zero, V(.041f, .005f, .005f), _ivory); Box(star, "Crosshair B", Vector3.zero, V(.005f, .005f, .041f), _ivory);
                Rod(transform, "Reference pointer", center + Radial(target, radius + .018f, .05f), center + Radial(target, radius + .018f, .115f), .008f, _brass);
            }
            Label(transform, "Instrument plate", "CAELUM  •  DUAL-EXPOSURE COMPARATOR", V(-.18f, .142f, -.52f), new Vector2(1.42f, .08f), .82f, new Color(.88f, .75f, .49f));
            BuildAccessoryGlass();
        }

        void BuildPlotter()
        {
            Box(transform, "Chart backing", V(-.18f, .148f, .025f), V(1.23f, .018f, 1.02f), _paper);
            // Thirteen longitudes .095 apart; the first ten passes also lay latitudes.
            for (int i = 0; i < 13; i++) { Box(transform, "Longitude", V(-.73f + i * .095f, .16f, .025f), V(.002f, .001f, .97f), _enamel); if (i < 10) Box(transform, "Latitude", V(-.18f, .161f, -.4f + i * .095f), V(1.16f, .001f, .002f), _enamel); }
            // Twenty-four short rods along a sine-wobbled path form a coastline.
            for (int i = 0; i < 24; i++) { float z = -.39f + i * .035f; float x = -.6f + .065f * Mathf.Sin(i * .6f) + i * .015f; Rod(transform, "Coastal contour", V(x, .165f, z), V(x + .045f * Mathf.Cos(i * .7f), .165f, z + .035f), .003f, _ink); }
            var center = V(-.18f, .19f, .04f);
            for (int i = 0; i < 3; i++)
            {
                // Arms stack .028 apart, so bezels of radius .43, .325 and .22 sit at separate
                // heights; RingCenter returns these positions.
                Parts[i] = Node("Plotting arm " + i, transform, center + Vector3.up * (i * .028f));
                Ring(Parts[i], "Bearing bezel", Vector3.zero, .43f - i * .105f, .019f, .017f, _brass);
                // The rule extends along local +z, so it points at the landmark station when the
                // arm's value equals the target.
                Box(Parts[i], "Transparent plotting rule", V(0, .022f, .2f), V(.064f, .012f, .41f), _glass);
                Box(Parts[i], "Ivory bearing line", V(0, .031f, .055f), V(.004f, .003f, .11f), _ivory);
                Box(Parts[i], "Ivory bearing tip", V(0, .031f, .0825f + .3f), V(.004f, .003f, .045f), _ivory);
                var label = Label(Parts[i], "Arm landmark", new[] { "LIGHT", "BUOY", "17" }[i], V(0, .039f, .25f), new Vector2(.29f, .06f), 1.2f, new Color(.98f, .94f, .79f));
                label.fontStyle = FontStyles.Bold; label.transform.localRotation = Quaternion.Euler(90, 90, 0);
                if (_chartLettering == null)
                {
                    // One outlined material is made from the first label's font material and
                    // shared by all three arms. Its queue is 100 past Transparent, so the text
                    // draws after the glass rule beneath it. It stays out of _ownedMaterials, so
                    // batching ignores it and OnDestroy frees it on its own.
                    _chartLettering = new Material(label.fontSharedMaterial) { name = "Engraved chart arm lettering", renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 100 };
                    _chartLettering.SetColor("_OutlineColor", new Color32(9, 17, 15, 255)); _chartLettering.SetFloat("_OutlineWidth", .16f);
                    _chartLettering.EnableKeyword("OUTLINE_ON");
                }
                label.fontSharedMaterial = _chartLettering;
                Disc(Parts[i], "Rule pivot", Vector3.zero, .049f, .042f, _brass);
                // Only graduations 0, 1, 2 and 8 are drawn, four per arm.
                for (int d = 0; d < 9; d++) if (d < 3 || d == 8) Box(Parts[i], "Rule graduation", V(.013f, .032f, .045f + d * .04f), V(.016f, .003f, .002f), _ink);
                AddRingControl(Parts[i], i, .43f - i * .105f, Definition.labels[i]);
                // A second collider on the arm covers the rule toward its outer end, in addition
                // to the rim grips.
                var c = Parts[i].gameObject.AddComponent<BoxCollider>(); c.center = V(0, .028f, .245f); c.size = V(.085f, .035f, .33f);
                // The landmark station sits at radius .48 along target × 30, with its legend .075
                // beyond.
                float target = Definition.target[i] * 30; var station = center + Radial(target, .48f, 0);
                Ring(transform, "Chart landmark circle", station, .035f, .005f, .008f, _enamel);
                Box(transform, "Landmark cross", station + V(0, .01f, 0), V(.045f, .003f, .005f), _ink);
                Label(transform, "Landmark legend", new[] { "LIGHT", "BUOY", "17" }[i], station + V(0, .013f, .075f), new Vector2(.31f, .1f), 1.6f, new Color(.025f, .045f, .04f)).fontStyle = FontStyles.Bold;
            }
            Label(transform, "Chart title", "AURELIA  /  APPROACHES  /  SHEET 17", V(-.18f, .173f, -.465f), new Vector2(1.1f, .07f), .86f, new Color(.07f, .12f, .12f));
            BuildAccessoryGlass();
        }

        void BuildPress()
        {
            Box(transform, "Cast iron press bed", V(-.05f, .18f, .02f), V(1.42f, .09f, .64f), _darkMetal);
            Box(transform, "Polished die rail", V(-.05f, .233f, -.055f), V(1.35f, .015f, .42f), _brass);
            for (int i = 0; i < 3; i++)
            {
                // Die centres come from RingCenter so the layout and later queries agree.
                var center = RingCenter(i);
                Parts[i] = Node("Engraved die collar " + i, transform, center);
                Disc(Parts[i], "Die body", Vector3.zero, .168f, .065f, _darkMetal);
                Ring(Parts[i], "Rolled brass collar", V(0, .04f, 0), .17f, .025f, .026f, _brass);
                Disc(Parts[i], "Ivory die face", V(0, .066f, 0), .139f, .014f, _ivory);
                Ring(Parts[i], "Seal cut", V(0, .082f, 0), .108f, .006f, .002f, _ink);
                // The incision on local +z meets the fixed accent witness at radius .19 when the
                // value equals the target.
                Box(Parts[i], "Witness incision", V(0, .085f, .094f), V(.013f, .002f, .082f), _ink);
                // Thirty-six knurls every 10°, each turned to face outward.
                for (int d = 0; d < 36; d++) Box(Parts[i], "Machined knurl", Radial(d * 10, .17f, .045f), V(.006f, .028f, .005f), _brass).localRotation = Quaternion.Euler(0, d * 10, 0);
                float target = Definition.target[i] * 30;
                Box(transform, "Fixed die witness", center + Radial(target, .19f, .083f), V(.015f, .012f, .027f), _accent);
                AddRingControl(Parts[i], i, .16f, Definition.labels[i]);
                // Collider over the die face, on top of the rim grips.
                var box = Parts[i].gameObject.AddComponent<BoxCollider>(); box.center = V(0, .06f, 0); box.size = V(.3f, .08f, .3f);
                Label(transform, "Die legend", Definition.labels[i], center + V(0, .01f, .27f), new Vector2(.34f, .08f), 1, new Color(.86f, .76f, .55f));
            }
            foreach (float x in new[] { -.65f, .53f })
            {
                Rod(transform, "Press upright", V(x, .16f, .38f), V(x, .57f, .38f), .038f, _brass);
                Ring(transform, "Column foot", V(x, .15f, .38f), .074f, .025f, .033f, _brass);
            }
            Box(transform, "Press crosshead", V(-.06f, .55f, .38f), V(1.37f, .1f, .16f), _darkMetal);
            for (int i = 0; i < 3; i++)
            {
                // Plunger sockets share x with the dies below, and each carries nine thread rings
                // .014 apart.
                float x = -.46f + i * .39f; Disc(transform, "Plunger socket", V(x, .36f, .28f), .05f, .18f, _brass);
                for (int d = 0; d < 9; d++) Ring(transform, "Fine spindle thread", V(x, .38f + d * .014f, .28f), .056f, .009f, .005f, _darkMetal);
            }
            Label(transform, "Press maker", Definition.apparatus == "depot_press" ? "MERIDIAN  /  DEPOT SEAL" : "BELLANDI  /  PRESSURE ASSAY", V(-.07f, .613f, .38f), new Vector2(1.1f, .07f), .87f, new Color(.88f, .75f, .47f));
        }

        void BuildStatusLamp()
        {
            Box(transform, "Lamp surround", V(.74f, .162f, .45f), V(.22f, .032f, .2f), _brass);
            Box(transform, "Lamp well", V(.74f, .18f, .45f), V(.18f, .012f, .16f), _darkMetal);
            Ring(transform, "Lamp bezel", V(.74f, .184f, .45f), .058f, .012f, .016f, _brass);
            // The lens renderer is kept so Refresh can tint it with a property block.
            _statusLens = Disc(transform, "Registration lamp", V(.74f, .186f, .45f), .047f, .022f, _accent).GetComponent<Renderer>();
        }

        void BuildDiscovery()
        {
            Box(transform, "Evidence slip pocket", V(.72f, .149f, .03f), V(.45f, .024f, .5f), _darkMetal);
            Discovery = Node("Recovered impression", transform, V(.69f, .14f, -.02f));
            Box(Discovery, "Cotton result card", V(0, .035f, 0), V(.36f, .015f, .31f), _paper);
            // Each " / " in the imprint starts a new line, and autosizing keeps the text between
            // .23 and .34.
            var watermark = Label(Discovery, "Impression lettering", Definition.imprint.Replace(" / ", "\n"), V(0, .045f, 0), new Vector2(.3f, .25f), .68f, new Color(.07f, .13f, .13f));
            watermark.textWrappingMode = TextWrappingModes.Normal; watermark.enableAutoSizing = true; watermark.fontSizeMin = .23f; watermark.fontSizeMax = .34f;
            // The control's collider covers the whole card, raised .04 to enclose it.
            Control(Discovery, InvestigationControlKind.Discovery, 0, "Take the discovery", new Vector3(.4f, .1f, .34f), new Vector3(0, .04f, 0));
        }

        /// <summary>
        /// Decorative spare glass beside the optics and plotter layouts.
        /// </summary>
        void BuildAccessoryGlass()
        {
            Box(transform, "Spare plate envelope", V(.77f, .15f, .1f), V(.33f, .016f, .37f), _paper);
            for (int i = 0; i < 2; i++) { Disc(transform, "Lens velvet socket", V(.78f, .164f, .1f + i * .1f), .1f, .01f, _rubber); Ring(transform, "Spare lens rim", V(.78f, .182f, .1f + i * .1f), .085f, .009f, .014f, _brass); }
        }

        void AddRingControl(Transform part, int index, float radius, string label)
        {
            // The control lives on the part itself, with no collider of its own, and its label
            // prefixes "Turn " to the lowercased name.
            var control = part.gameObject.AddComponent<InvestigationControl>(); control.Kind = InvestigationControlKind.Ring; control.Index = index; control.Label = "Turn " + label.ToLowerInvariant(); control.Owner = this; _controls.Add(control);
            // Pointer hit proxies are deliberately distributed around the full rim.
            // A continuous rotating collider would intercept the rotation handles.
            for (int i = 0; i < 24; i++)
            {
                float angle = i * 15;
                var grip = Node("Ring grip hit", part, Radial(angle, radius - .009f, .022f));
                grip.localRotation = Quaternion.Euler(0, angle, 0);
                // Each grip is radius × .29 wide. Neighbours are 2π(radius - .009)/24 ≈ .26(radius
                // - .009) apart, so adjacent boxes always overlap and the rim has no gaps. At
                // radius .45, the width is .13 against a spacing of .115.
                grip.gameObject.AddComponent<BoxCollider>().size = new Vector3(radius * .29f, .1f, .095f);
            }
        }
        /// <summary>
        /// 0° lies on +z and 90° on +x, matching how a Y rotation turns +z, so Radial(90, .2, y)
        /// gives (.2, y, 0).
        /// </summary>
        static Vector3 Radial(float degrees, float radius, float y) => new Vector3(Mathf.Sin(degrees * Mathf.Deg2Rad) * radius, y, Mathf.Cos(degrees * Mathf.Deg2Rad) * radius);

        void BuildFragments()
        {
            Box(transform, "Padded reconstruction cradle", V(-.125f, .146f, .065f), V(1.25f, .035f, .94f), _rubber);
            foreach (float x in new[] { -.77f, .52f }) Box(transform, "Cradle brass edge", V(x, .17f, .065f), V(.018f, .043f, .96f), _brass);
            foreach (float z in new[] { -.42f, .55f }) Box(transform, "Cradle brass edge", V(-.125f, .17f, z), V(1.3f, .043f, .018f), _brass);
            // Six shards, one per slot of the 3×2 grid, each built at its home slot and labelled A
            // to F.
            for (int i = 0; i < 6; i++)
            {
                var part = Node("Fractured specimen " + i, transform, SlotPoint(i));
                Parts[i] = part;
                BuildShard(part, i);
                Control(part, InvestigationControlKind.Fragment, i, "Lift fragment " + (char)('A' + i), new Vector3(.35f, .1f, .38f), new Vector3(0, .026f, 0));
                // Engravings are laid out in cradle coordinates spanning the whole grid.
                // Subtracting each shard's home slot and clipping to its footprint gives every
                // shard its own share, so the picture joins only when each shard sits in its home
                // slot.
                var slotOrigin = SlotPoint(i);
                if (Definition.apparatus == "cast_restoration")
                {
                    for (int q = 0; q < 96; q++)
                    {
                        // A 96-segment oval whose horizontal radius varies as .47 - .09·sin a,
                        // followed by seven diagonals .13 apart and one horizontal bar.
                        float a = q * Mathf.PI * 2f / 96f, b = (q + 1) * Mathf.PI * 2f / 96f;
                        var pa = new Vector2(-.13f + Mathf.Cos(a) * (.47f - .09f * Mathf.Sin(a)), .065f + Mathf.Sin(a) * .34f);
                        var pb = new Vector2(-.13f + Mathf.Cos(b) * (.47f - .09f * Mathf.Sin(b)), .065f + Mathf.Sin(b) * .34f);
                        Engraving(part, slotOrigin, pa, pb, .0045f);
                    }
                    for (int l = 0; l < 7; l++) { float x = -.6f + l * .13f; Engraving(part, slotOrigin, new Vector2(x, -.15f), new Vector2(x + .18f, .28f), .006f); }
                    Engraving(part, slotOrigin, new Vector2(-.52f, .2f), new Vector2(.21f, .2f), .009f);
                }
                else
                {
                    for (int side = 0; side < 2; side++) for (int q = 0; q < 72; q++)
                    {
                        // Two circles of radius .2 in 72 segments, centred at x -.36 and .11, then
                        // six vertical ticks, a long diagonal and a base line.
                        float a = q * Mathf.PI * 2f / 72f, b = (q + 1) * Mathf.PI * 2f / 72f;
                        var center = new Vector2(-.36f + side * .47f, .085f);
                        Engraving(part, slotOrigin, center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * .2f, center + new Vector2(Mathf.Cos(b), Mathf.Sin(b)) * .2f, .004f);
                    }
                    for (int l = 0; l < 6; l++) Engraving(part, slotOrigin, new Vector2(-.53f + l * .055f, -.07f), new Vector2(-.53f + l * .055f, .22f), .003f);
                    Engraving(part, slotOrigin, new Vector2(-.65f, -.22f), new Vector2(.38f, .35f), .005f);
                    Engraving(part, slotOrigin, new Vector2(-.5f, -.255f), new Vector2(.29f, -.255f), .003f);
                }
            }
            Rod(transform, "Conservation brush handle", V(.79f, .165f, .14f), V(.79f, .165f, .4f), .012f, _wood);
            Rod(transform, "Brush ferrule", V(.79f, .165f, .09f), V(.79f, .165f, .15f), .019f, _brass);
            for (int i = 0; i < 9; i++) Rod(transform, "Soft brush bristles", V(.76f + i * .007f, .164f, .04f), V(.76f + i * .007f, .164f, .1f), .003f, _paper);
            Label(transform, "Cradle identification", Definition.apparatus == "cast_restoration" ? "NORTH CHANNEL  /  DUPLICATE HEEL CAST" : "CONSERVATION STUDY  /  FRACTURE ASSEMBLY", V(-.12f, .149f, -.48f), new Vector2(1.19f, .06f), .69f, new Color(.82f, .73f, .52f));
        }

        void BuildShard(Transform parent, int id)
        {
            // id % 3 gives the column and id / 3 the row, matching SlotPoint. Each edge
            // contributes four points, because step 4 repeats the next edge's start, for 16 in
            // all. Outer grid edges stay straight. A right edge reads the next column's left-edge
            // seed with steps reversed, since it is walked the other way, so both sides get the
            // same offset at the same z and fit. Top and bottom edges share seeds 5 to 7 the same
            // way.
            int boundary = id % 3, row = id / 3;
            var vertices = new List<Vector2>();
            for (int edge = 0; edge < 4; edge++) for (int step = 0; step < 5; step++)
                {
                    float p = step / 4f;
                    Vector2 local;
                    if (edge == 0) { float z = Mathf.Lerp(-.1945f, .1945f, p), f = boundary == 0 ? 0 : Fracture(boundary, row, step); local = new Vector2(-.177f + f, z); }
                    else if (edge == 1) { float x = Mathf.Lerp(-.177f, .177f, p), f = row == 0 ? 0 : Fracture(boundary + 5, row, step); local = new Vector2(x, .1945f + f); }
                    else if (edge == 2) { float z = Mathf.Lerp(.1945f, -.1945f, p), f = boundary == 2 ? 0 : Fracture(boundary + 1, row, 4 - step); local = new Vector2(.177f + f, z); }
                    else { float x = Mathf.Lerp(.177f, -.177f, p), f = row == 1 ? 0 : Fracture(boundary + 5, row + 1, 4 - step); local = new Vector2(x, -.1945f + f); }
                    if (step != 4) vertices.Add(local);
                }
            // The top is a fan around a centre vertex at height .036. The outline is scaled by
            // .98, so the top sits slightly inside the base and the sides slope. UVs stretch over
            // the .354 by .389 shard.
            var verts = new List<Vector3> { new Vector3(0, .036f, 0) };
            var uv = new List<Vector2> { new Vector2(.5f, .5f) };
            for (int i = 0; i < vertices.Count; i++) { var p = vertices[i]; verts.Add(new Vector3(p.x * .98f, .036f, p.y * .98f)); uv.Add(new Vector2(p.x / .354f + .5f, p.y / .389f + .5f)); }
            var triangles = new List<int>();
            // Each triangle joins the centre with outline points i and i+1, and the modulo closes
            // the loop.
            for (int i = 0; i < vertices.Count; i++) { triangles.Add(0); triangles.Add(1 + i); triangles.Add(1 + (i + 1) % vertices.Count); }
            // Perimeter side surfaces give the broken paste and filler an
            // actual bevelled edge instead of reading as paper-thin decals.
            for (int i = 0; i < vertices.Count; i++)
            {
                // Side quads get four vertices of their own, unshared with the top, so
                // RecalculateNormals keeps a hard rim edge.
                var a = vertices[i]; var b = vertices[(i + 1) % vertices.Count];
                int base_ = verts.Count; verts.Add(new Vector3(a.x * .98f, .036f, a.y * .98f)); verts.Add(new Vector3(a.x, 0, a.y)); verts.Add(new Vector3(b.x, 0, b.y)); verts.Add(new Vector3(b.x * .98f, .036f, b.y * .98f));
                uv.Add(Vector2.zero); uv.Add(Vector2.up); uv.Add(Vector2.one); uv.Add(Vector2.right);
                triangles.AddRange(new[] { base_, base_ + 1, base_ + 2, base_, base_ + 2, base_ + 3 });
            }
            var mesh = new Mesh { name = "Authored complementary fracture " + id }; _ownedMeshes.Add(mesh); mesh.SetVertices(verts); mesh.SetUVs(0, uv); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
            var go = new GameObject("Bevelled fracture", typeof(MeshFilter), typeof(MeshRenderer)); go.transform.SetParent(parent, false); go.GetComponent<MeshFilter>().sharedMesh = mesh; go.GetComponent<MeshRenderer>().sharedMaterial = _plaster;
            // Fracture edges are slightly pale so the split reads immediately.
            for (int i = 0; i < vertices.Count; i += 2) { var a = vertices[i]; var b = vertices[(i + 1) % vertices.Count]; Rod(parent, "Exposed pale fracture", V(a.x * .975f, .035f, a.y * .975f), V(b.x * .975f, .035f, b.y * .975f), .0018f, _paper); }
        }

        /// <summary>
        /// Deterministic offset of up to ±.025 from a sine of the seeds. Steps 0 and 4 return 0, so
        /// corners stay on the square shard's corners and neighbouring edges meet.
        /// </summary>
        static float Fracture(int boundary, int row, int step) => step is 0 or 4 ? 0 : Mathf.Sin(boundary * 5.13f + row * 2.31f + step * 4.22f) * .025f;
        void Engraving(Transform part, Vector3 origin, Vector2 a, Vector2 b, float width)
        {
            // Moves both ends from cradle coordinates into shard coordinates. The segment is read
            // as a + t·direction, and each of the bounds -.16 ≤ x ≤ .16 and -.18 ≤ y ≤ .18 narrows
            // [min, max]. For example, a = (-.3, 0) and b = (0, 0) give direction (.3, 0); the
            // left bound yields r = .14/.3 ≈ .467, so the trace starts at x = -.16.
            a -= new Vector2(origin.x, origin.z); b -= new Vector2(origin.x, origin.z);
            // Decorations occupy the same slot footprint as the authored
            // fracture. Each trace is clipped so it remains inside its shard.
            var direction = b - a;
            float min = 0, max = 1;
            bool Clip(float p, float q)
            {
                // A segment parallel to this bound is kept only if it already lies inside it, that
                // is, q ≥ 0.
                if (Mathf.Abs(p) < .00001f) return q >= 0;
                float r = q / p;
                // With p < 0 the segment enters through this bound, so r can only raise min. With
                // p > 0 it leaves, so r can only lower max. An empty range rejects the trace.
                if (p < 0) { if (r > max) return false; min = Mathf.Max(min, r); }
                else { if (r < min) return false; max = Mathf.Min(max, r); }
                return true;
            }
            if (!Clip(-direction.x, a.x + .16f) || !Clip(direction.x, .16f - a.x) ||
                !Clip(-direction.y, a.y + .18f) || !Clip(direction.y, .18f - a.y)) return;
            var start = a + direction * min; var finish = a + direction * max;
            // Clipping can leave a near-zero length, which is skipped.
            if ((start - finish).sqrMagnitude < .00001f) return;
            // Drawn at .038, just above the shard's .036 top face.
            Rod(part, "Recessed specimen trace", V(start.x, .038f, start.y), V(finish.x, .038f, finish.y), width, _ink);
        }

        // Document registers: tape reels or a carbon book beside four strips
        // that are sequenced and lifted in order.
        void BuildRegisters()
        {
            bool tape = Definition.apparatus == "tape_splicer";
            bool ticket = Definition.apparatus == "ticket_reader";
            Box(transform, "Document register platen", V(-.14f, .147f, .01f), V(1.33f, .035f, 1.03f), _darkMetal);
            foreach (float x in new[] { -.82f, .54f })
            {
                Box(transform, "Machined platen rail", V(x, .179f, .01f), V(.032f, .05f, 1.05f), _brass);
                // Seven screws per rail, .135 apart.
                for (int i = 0; i < 7; i++) Screw(transform, V(x, .208f, -.4f + i * .135f));
            }
            for (int i = 0; i < 4; i++)
            {
                // Four strips, each built in its own home slot.
                var part = Node((tape ? "Recorded tape " : "Custody strip ") + i, transform, SlotPoint(i)); Parts[i] = part;
                Box(part, "Flexible stock backing", Vector3.zero, V(1.2f, .01f, .185f), tape ? _rubber : _paper);
                Box(part, "Recorded face", V(0, .006f, 0), V(1.18f, .003f, .169f), tape ? _paper : _ivory);
                // Fifteen perforation pairs along both long edges at z ±.069.
                for (int p = 0; p < 15; p++) { float x = -.55f + p * .079f; Box(part, "Feed perforation", V(x, .009f, .069f), V(.023f, .002f, .014f), _darkMetal); Box(part, "Feed perforation", V(x, .009f, -.069f), V(.023f, .002f, .014f), _darkMetal); }
                var title = Label(part, "Recorded notation", Definition.pieces[i], V(.025f, .012f, .02f), new Vector2(1.1f, .067f), .93f, new Color(.045f, .068f, .062f));
                title.enableAutoSizing = true; title.fontSizeMin = .34f; title.fontSizeMax = .465f;
                for (int d = 0; d < 60; d++)
                {
                    float x = -.52f + d * .018f;
                    // Sixty bars .018 apart. Tape heights vary with a per-strip sine frequency,
                    // and ticket bars are flat .007 with every twelfth bar (five in all) raised to
                    // .022. Other registers use a sine phased by the strip index.
                    float h = tape ? .003f + Mathf.Abs(Mathf.Sin(d * (.67f + i * .13f))) * .014f : ticket ? .007f : .005f + Mathf.Abs(Mathf.Sin(d * .7f + i)) * .008f;
                    if (ticket && d % 12 == 0) h = .022f;
                    Box(part, "Instrument trace", V(x, .012f, -.033f), V(.002f, .001f, h), _ink);
                }
                Control(part, InvestigationControlKind.Strip, i, "Lift strip " + (i + 1), new Vector3(1.22f, .08f, .188f));
            }
            // Both tape and ticket apparatus get two reels at z .3 and -.23; every other register
            // gets a carbon book.
            if (tape || ticket)
            {
                foreach (float z in new[] { .3f, -.23f })
                {
                    var reel = Node("Tape reel", transform, V(-.96f, .25f, z));
                    Disc(reel, "Wound tape", Vector3.zero, .1f, .06f, _rubber);
                    Ring(reel, "Reel flange", V(0, .06f, 0), .135f, .024f, .016f, _brass);
                    Disc(reel, "Reel hub", V(0, .06f, 0), .035f, .033f, _brass);
                    // Five spokes, 72° apart.
                    for (int spoke = 0; spoke < 5; spoke++) Rod(reel, "Reel spoke", V(0, .07f, 0), Radial(spoke * 72, .124f, .07f), .009f, _brass);
                }
            }
            else
            {
                Box(transform, "Folded carbon book", V(-.95f, .19f, .04f), V(.12f, .072f, .76f), _wood);
                for (int i = 0; i < 8; i++) Box(transform, "Book page edges", V(-.95f, .18f + i * .006f, .04f), V(.123f, .002f, .72f), _paper);
            }
            Label(transform, "Register maker", tape ? "LYRIC  /  CONTACT TRACE SPLICER" : ticket ? "MIDNIGHT LINE  /  VALIDATION READER" : "FIELD REGISTER  /  CUSTODY COMPARISON", V(-.14f, .15f, .556f), new Vector2(1.4f, .058f), .8f, new Color(.83f, .74f, .54f));
        }

        /// <summary>
        /// -1 means nothing held. Callers set these during drags, and SetInspecting(false) resets
        /// them. HeldSlot is compared with slot positions, HeldRing with part indices.
        /// </summary>
        public int HeldSlot { get; set; } = -1;
        public int HeldRing { get; set; } = -1;
        /// <summary>
        /// The only layer the instrument lights render.
        /// </summary>
        public const int DetailLayer = 29;
        readonly List<InvestigationControl> _controls = new();
        /// <summary>
        /// Filled by Palette; batching uses it as a filter and OnDestroy frees it.
        /// </summary>
        readonly List<Material> _ownedMaterials = new();
        /// <summary>
        /// Shard meshes and merged batches, freed in OnDestroy.
        /// </summary>
        readonly List<Mesh> _ownedMeshes = new();
        readonly List<Light> _lights = new();
        Material _wood, _brass, _darkMetal, _enamel, _paper, _ink, _ivory, _glass, _rubber, _plaster, _accent, _chartLettering;
        Transform _focusMark, _specimen;
        Renderer _statusLens;
        MaterialPropertyBlock _block;
        /// <summary>
        /// Index into _controls, or -1 when nothing is focused.
        /// </summary>
        int _focused = -1;
        /// <summary>
        /// Eased values between 0 and 1 for lid, examination and lamp glow; Build's Refresh(true)
        /// snaps them to the state.
        /// </summary>
        float _open, _examined, _solvedGlow;
        public static readonly Vector3 LocalAim = new Vector3(0f, .18f, .015f);
        public static readonly Vector3 LocalCamera = new Vector3(0f, 1.9f, -1.32f);
    }
}
