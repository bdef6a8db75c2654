/*
 * Procedural construction helpers for the prototype scene. Box, Cyl, Sph, Bulb, PtLight and Ramp
 * create primitives under _root at world positions. The wall, guard and lining helpers are built
 * from Box, and the furniture helpers either place a prefab through AtelierModels.Place or fall
 * back to primitives. Mat and Glow cache materials per colour in _mats and _glowMats, so equal
 * colours share one instance. FinishDiningRooms swaps the procedural dining props for prefab
 * assets once those load from Resources, then repositions, hides and adds pieces around them by
 * name.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace MurderMystery.Core
{
    // Builds the prototype scene at runtime: room shells, rails, furniture,
    // dining-room finishes, lighting and the game systems.
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Creates an empty child used as an attachment point. SetParent with worldPositionStays
        /// false makes localPosition relative to parent, and the layer is copied so layer-based
        /// culling treats the pivot like its parent.
        /// </summary>
        private Transform CharacterPivot(Transform parent, string name,
                                         Vector3 localPosition)
        {
            var pivot = new GameObject(name).transform;
            pivot.SetParent(parent, false);
            pivot.localPosition = localPosition;
            pivot.gameObject.layer = parent.gameObject.layer;
            return pivot;
        }

        /// <summary>
        /// Builds one visual piece of a character in the parent's local space, inheriting the
        /// parent's layer. The collider is destroyed, so parts never block movement or raycasts;
        /// Destroy is deferred to the end of the frame, so the collider still exists when this
        /// returns.
        /// </summary>
        private GameObject CharacterPart(Transform parent, string name,
                                         PrimitiveType primitive,
                                         Vector3 localPosition,
                                         Vector3 localScale,
                                         Material material,
                                         Vector3 localEulerAngles = default(Vector3))
        {
            var part = GameObject.CreatePrimitive(primitive);
            part.name = name;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = localPosition;
            part.transform.localEulerAngles = localEulerAngles;
            part.transform.localScale = localScale;
            part.layer = parent.gameObject.layer;
            part.GetComponent<Renderer>().sharedMaterial = material;
            UnityEngine.Object.Destroy(part.GetComponent<Collider>());
            return part;
        }

        /// <summary>
        /// Maps any style integer onto five skin tones by absolute value modulo 5. For example,
        /// style 7 gives index 2 and style -3 gives index 3. CharacterHair uses the same mapping,
        /// so one style always pairs the same skin and hair.
        /// </summary>
        private static Color CharacterSkin(int style)
        {
            switch (Mathf.Abs(style) % 5)
            {
                case 0: return new Color(0.92f, 0.72f, 0.57f);
                case 1: return new Color(0.72f, 0.47f, 0.31f);
                case 2: return new Color(0.45f, 0.27f, 0.19f);
                case 3: return new Color(0.96f, 0.8f, 0.68f);
                default: return new Color(0.62f, 0.38f, 0.25f);
            }
        }

        /// <summary>
        /// Same modulo-5 selection as CharacterSkin, over five hair colours; case 4 and any other
        /// remainder fall to the default grey.
        /// </summary>
        private static Color CharacterHair(int style)
        {
            switch (Mathf.Abs(style) % 5)
            {
                case 0: return new Color(0.16f, 0.08f, 0.035f);
                case 1: return new Color(0.045f, 0.04f, 0.038f);
                case 2: return new Color(0.34f, 0.11f, 0.045f);
                case 3: return new Color(0.72f, 0.53f, 0.19f);
                default: return new Color(0.38f, 0.38f, 0.41f);
            }
        }

        // ---------------------------------------------------------- lighting ---
        private void SetupYachtLighting()
        {
            // Trilight ambient sets sky, horizon and ground colours separately, giving a cool top
            // and a warmer floor bounce. The exponential fog at density 0.0035 thins distant
            // geometry only slightly.
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.46f, 0.52f, 0.6f);
            RenderSettings.ambientEquatorColor = new Color(0.43f, 0.43f, 0.44f);
            RenderSettings.ambientGroundColor = new Color(0.3f, 0.28f, 0.26f);
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Exponential;
            RenderSettings.fogDensity = 0.0035f;
            RenderSettings.fogColor = new Color(0.055f, 0.085f, 0.14f);

            // Key: a cool moonlit directional light.
            var sun = new GameObject("Sun");
            // With a single argument, SetParent keeps world transforms; only the rotation below
            // matters for a directional light.
            sun.transform.SetParent(_root);
            var sl = sun.AddComponent<Light>();
            sl.type = LightType.Directional;
            sl.color = new Color(0.6f, 0.73f, 1.0f);
            sl.intensity = 0.48f;
            sl.shadows = LightShadows.Soft;
            sl.shadowStrength = 0.85f;
            sl.cullingMask &= ~((1 << 29) | (1 << 30)); // keep it off layers 29 and 30
            sl.transform.rotation = Quaternion.Euler(SS_FWD, -45f, 0f);
            // Registering the light as RenderSettings.sun makes it the scene's designated sun for
            // the renderer and skybox.
            RenderSettings.sun = sl;
        }

        // ------------------------------------------------------ game systems ---
        private void SetupGameManager()
        {
            // GameManager, GameState, SessionBootstrap and StoryEventController are all added to
            // one object, so code that looks any of them up by GetComponent on that object finds
            // its siblings.
            var go = new GameObject("GameManager");
            var gm = go.AddComponent<GameManager>();
            var gs = go.AddComponent<GameState>();
            var sb = go.AddComponent<SessionBootstrap>();
            var storyEvents = go.AddComponent<StoryEventController>();
            // UI objects built programmatically at runtime
            new GameObject("DialogueUI").AddComponent<MurderMystery.NPC.NPCDialogueUI>();
            // The three UI objects are created at scene root rather than under _root, each as its
            // own GameObject.
            new GameObject("InventoryUI").AddComponent<MurderMystery.UI.InventoryUI>();
            new GameObject("CaseFlowUI").AddComponent<MurderMystery.UI.CaseFlowUI>();
        }

        /// <summary>
        /// Shorthand for new Vector3, used throughout the builder to keep the layout tables short.
        /// </summary>
        private Vector3 V(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }

        // --------------------------------------------------------- wall node ---
        private void WallX(string n, float x, float z0, float z1,
                           float yBase, float h, float doorW, float doorH,
                           float[] doors, float thick = 0.15f)
        {
            // Walks along the wall from z0 to z1, with cur marking where the next solid segment
            // starts. Door centres are consumed in array order, so they are expected in ascending
            // z within the range. Example: z0=0, z1=10, doorW=1, doors={3}. The first segment runs
            // 0 to 2.5, the header sits over 2.5 to 3.5, and the end segment runs 3.5 to 10.
            float cur = z0;
            for (int i = 0; i < doors.Length; i++)
            {
                float a = doors[i] - doorW / 2f;
                float b = doors[i] + doorW / 2f;
                // Segments 5 cm or shorter are skipped, so doors set flush against the wall start
                // or against each other leave no sliver boxes.
                if (a - cur > 0.05f)
                    Box(n + "_Seg" + i, V(x, yBase + h / 2f, (cur + a) / 2f),
                        V(thick, h, a - cur), this.hull);
                // The header fills the opening from yBase+doorH up to yBase+h: centre
                // yBase+(doorH+h)/2 with height h-doorH. It is 0.2 wider than the door so it
                // overlaps the jambs by 0.1 on each side.
                Box(n + "_Hdr" + i, V(x, yBase + (doorH + h) / 2f, doors[i]),
                    V(thick, h - doorH, doorW + 0.2f), this.hull);
                cur = b;
            }
            if (z1 - cur > 0.05f)
                Box(n + "_SegEnd", V(x, yBase + h / 2f, (cur + z1) / 2f),
                    V(thick, h, z1 - cur), this.hull);
        }

        /// <summary>
        /// Mirror of WallX for walls running along x at a fixed z: door centres are x values and
        /// the boxes are thick in z instead of x.
        /// </summary>
        private void WallZ(string n, float z, float x0, float x1,
                           float yBase, float h, float doorW, float doorH,
                           float[] doors, float thick = 0.15f)
        {
            float cur = x0;
            for (int i = 0; i < doors.Length; i++)
            {
                float a = doors[i] - doorW / 2f;
                float b = doors[i] + doorW / 2f;
                if (a - cur > 0.05f)
                    Box(n + "_Seg" + i, V((cur + a) / 2f, yBase + h / 2f, z),
                        V(a - cur, h, thick), hull);
                Box(n + "_Hdr" + i, V(doors[i], yBase + (doorH + h) / 2f, z),
                    V(doorW + 0.2f, h - doorH, thick), hull);
                cur = b;
            }
            if (x1 - cur > 0.05f)
                Box(n + "_SegEnd", V((cur + x1) / 2f, yBase + h / 2f, z),
                    V(x1 - cur, h, thick), hull);
        }

        // Guard wall with a thin rail along a corridor/stair edge.
        private void GuardX(string n, float x, float z0, float z1, float floorTop)
        {
            // The wall spans floorTop to floorTop+1.2. The rail is 0.04 tall and centred at 1.22,
            // so it sits on the wall's top face from 1.20 to 1.24. Disabling the rail's collider
            // leaves the wall as the only blocking volume.
            float len = z1 - z0;
            float cz = (z0 + z1) / 2f;
            Box(n, V(x, floorTop + 0.6f, cz), V(0.15f, 1.2f, len), hull);
            Box(n + "_Rail", V(x, floorTop + 1.22f, cz), V(0.08f, 0.04f, len), chrome).GetComponent<Collider>().enabled = false;
        }

        private void GuardZ(string n, float z, float x0, float x1, float floorTop)
        {
            // Same layout as GuardX, with the length along x and thickness along z.
            float len = x1 - x0;
            float cx = (x0 + x1) / 2f;
            Box(n, V(cx, floorTop + 0.6f, z), V(len, 1.2f, 0.15f), hull);
            Box(n + "_Rail", V(cx, floorTop + 1.22f, z), V(len, 0.04f, 0.08f), chrome).GetComponent<Collider>().enabled = false;
        }

        // ----------------------------------------------------- stairwell lining
        // Four 0.18 m liner panels around the stair shaft, spanning from just
        // above the ceiling to just below the floor above.
        private void BuildStairwellLining(string prefix,
                                          float x0, float x1,
                                          float z0, float z1,
                                          float ceilingY, float upperFloorY)
        {
            // Net offsets are +0.08 above ceilingY and -0.08 below upperFloorY. Example: ceilingY
            // 3 and upperFloorY 6 give bottom 3.08, top 5.92 and height 2.84.
            float bottom = ceilingY + 0.1f - 0.02f;
            float top = upperFloorY - 0.1f + 0.02f;
            float height = top - bottom;
            float center = (bottom + top) / 2f;
            float cx = (x0 + x1) / 2f;
            float cz = (z0 + z1) / 2f;
            float width = x1 - x0;
            float depth = z1 - z0;
            // The west and east panels are depth+0.18 long and the stern and bow panels
            // width+0.18. Each panel reaches 0.09 past the shaft corner lines, closing the corners
            // against the perpendicular panels.
            Box(prefix + "_Liner_West", V(x0, center, cz), V(0.18f, height, depth + 0.18f), hull);
            Box(prefix + "_Liner_East", V(x1, center, cz), V(0.18f, height, depth + 0.18f), hull);
            Box(prefix + "_Liner_Stern", V(cx, center, z0), V(width + 0.18f, height, 0.18f), hull);
            Box(prefix + "_Liner_Bow", V(cx, center, z1), V(width + 0.18f, height, 0.18f), hull);
        }

        // --------------------------------------------------- significant assets -
        // Marble top on brass legs — yacht coffee table.
        private void CoffeeTable(string n, Vector3 p)
        {
            // If the prefab is placed, the plate and goblet are added to it and the procedural
            // build is skipped entirely. Otherwise the table is assembled from primitives under a
            // new transform.
            var prop = AtelierModels.Place("StoneCoffeeTable", _root, n, p);
            if (prop != null) { Plate(prop, V(0.44f, 0.58f, 0.08f)); Goblet(prop, V(0.43f, 0.6f, 0.08f)); return; }
            var t = new GameObject(n).transform;
            t.SetParent(_root, false);
            t.position = p;
            StagecraftMesh.Prop(t, "MarbleTop", V(0f, 0.52f, 0f),
                V(2.1f, 0.11f, 1.3f), this.marble);
            // The leg index picks corners: i%2 chooses x = ±0.83 and i<2 chooses z = ±0.46, so
            // i=0..3 give (-,-), (+,-), (-,+) and (+,+).
            for (int i = 0; i < 4; i++)
            {
                StagecraftMesh.Prop(t, "BrassLeg", V(i % 2 == 0 ? -0.83f : 0.83f, 0.27f, i < 2 ? -0.46f : 0.46f), V(0.055f, 0.48f, 0.055f), this.Brass);
            }
            Detail(t, "LowerRail", V(0f, 0.16f, 0f), V(1.76f, 0.06f, 0.96f), darkWood);
            Detail(t, "CoffeeTableBook", V(-0.46f, 0.61f, 0f), V(0.62f, 0.07f, 0.48f), Mat(new Color(0.10f, 0.28f, 0.27f)));
            Detail(t, "BookPages", V(-0.46f, 0.615f, 0.012f), V(0.58f, 0.04f, 0.46f), couch);

            // Plate and goblet left on the table (purely visual clutter)
            Plate(t, V(0.44f, 0.58f, 0.08f));
            Goblet(t, V(0.43f, 0.6f, 0.08f));
        }

        // =================================================================
        //                              PRIMITIVES
        // =================================================================
        private GameObject Box(string n, Vector3 p, Vector3 s, Material m, bool castShadows = true,
                               bool collider = true, bool participatesInCover = true)
        {
            // With single-argument SetParent, p is a world position and s becomes the local scale
            // under _root.
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.name = n;
            g.transform.SetParent(_root);
            g.transform.position = p;
            g.transform.localScale = s;
            var r = g.GetComponent<Renderer>();
            r.sharedMaterial = m;
            if (!castShadows) r.shadowCastingMode = ShadowCastingMode.Off;
            // Only materials registered in _tiledMats get ApplyTiling, which receives the box's
            // size.
            if (_tiledMats.Contains(m)) ApplyTiling(r, s);
            if (!collider) UnityEngine.Object.Destroy(g.GetComponent<Collider>());
            // Boxes are marked static after creation so they can take part in static batching and
            // baking; one left out of the batch stays out of DeckSurfaceVisibility's cover test.
            g.isStatic = participatesInCover;
            return g;
        }

        private GameObject Cyl(string n, Vector3 p, float r, float h, Material m,
                               bool collide = true, bool castShadows = true, bool participatesInCover = true)
        {
            // Unity's cylinder primitive is 2 units tall with a diameter of 1. A y scale of h/2
            // therefore yields height h, and x/z scales of 2r yield radius r.
            var g = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            g.name = n;
            g.transform.SetParent(_root);
            g.transform.position = p;
            g.transform.localScale = new Vector3(r * 2f, h / 2f, r * 2f);
            var rend = g.GetComponent<Renderer>();
            rend.sharedMaterial = m;
            if (!castShadows) rend.shadowCastingMode = ShadowCastingMode.Off;
            if (!collide) UnityEngine.Object.Destroy(g.GetComponent<Collider>());
            g.isStatic = participatesInCover;
            return g;
        }

        private GameObject Sph(string n, Vector3 p, float r, Material m)
        {
            // The sphere primitive has a diameter of 1, so a uniform scale of 2r gives radius r.
            // Its collider is always removed and the sphere is always static, unlike Box and Cyl,
            // which make both optional.
            var g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            g.name = n;
            g.transform.SetParent(_root);
            g.transform.position = p;
            g.transform.localScale = Vector3.one * (r * 2f);
            g.GetComponent<Renderer>().sharedMaterial = m;
            UnityEngine.Object.Destroy(g.GetComponent<Collider>());
            g.isStatic = true;
            return g;
        }

        private GameObject Bulb(string n, Vector3 p, float r, Color c)
        {
            // A glowing sphere that casts no shadow, so a light placed inside it by PtLight is not
            // blocked by its own bulb.
            var g = Sph(n, p, r, Glow(c));
            g.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            return g;
        }

        private GameObject PtLight(string n, Vector3 p, float r, Color c,
                                   float intensity, float range)
        {
            // The light is added to the bulb object, so it shares the bulb's position. The
            // requested intensity is multiplied by 9.
            var g = Bulb(n, p, r, c);
            var l = g.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.intensity = intensity * 9f;
            l.range = range;
            // Any name beginning "Salon_L" turns the point light into a downward soft-shadowed
            // spot. Its intensity is fixed at 24, whatever was passed in.
            if (n.StartsWith("Salon_L"))
            {
                // Salon lights become shadow-casting downward spots
                l.type = LightType.Spot;
                // Rotating 90° about x points the spot's forward axis straight down.
                l.transform.rotation = Quaternion.Euler(90f, 0f, 0f); // downward
                l.spotAngle = 130f;
                l.innerSpotAngle = 100f;
                l.intensity = 24f;
                l.shadows = LightShadows.Soft;
                l.shadowBias = 0.04f;
                l.shadowNormalBias = 0.1f;
                // Turning usePipelineSettings off makes URP use this light's own shadowBias and
                // shadowNormalBias instead of the pipeline asset's defaults.
                UnityEngine.Rendering.Universal.LightExtensions
                    .GetUniversalAdditionalLightData(l).usePipelineSettings = false;
            }
            return g;
        }

        private void Ramp(string n, Vector3 a, Vector3 b, float width)
        {
            var ramp = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ramp.name = n;
            ramp.transform.SetParent(_root);
            // LookRotation aligns the cube's z axis with the direction from a to b, and the z
            // scale equals the distance between them, so the slab runs exactly from a to b.
            // Lifting the centre by half the 0.06 thickness puts the slab's underside on the a–b
            // line.
            ramp.transform.position = (a + b) / 2f + Vector3.up * 0.03f;
            ramp.transform.rotation = Quaternion.LookRotation(b - a);
            ramp.transform.localScale = new Vector3(
                width, 0.06f, Vector3.Distance(a, b));
            // Invisible walkway surface: only its collider is used
            ramp.GetComponent<MeshRenderer>().enabled = false;
            ramp.isStatic = true;
        }

        private void Chair(string n, Vector3 p, float yRot)
        {
            // A successful prefab placement ends the method, just as in CoffeeTable and Sofa.
            if (AtelierModels.Place("FanChair", _root, n, p, yRot) != null) return;
            var t = new GameObject(n).transform;
            t.SetParent(_root, false);
            t.position = p;
            t.rotation = Quaternion.Euler(0f, yRot, 0f);
            StagecraftMesh.Prop(t, "SeatFrame", V(0f, 0.44f, 0f), V(0.75f, 0.13f, 0.75f), darkWood);
            StagecraftMesh.Prop(t, "UpholsteredSeat", V(0f, 0.55f, 0f), V(0.69f, 0.16f, 0.69f), velvet);
            StagecraftMesh.Prop(t, "UpholsteredBack", V(0f, 0.95f, -0.32f), V(0.73f, 0.89f, 0.15f), velvet);
            // Two brass stiles frame the back at x = ±0.35. The four legs below use the same
            // corner indexing as the coffee table, at ±0.28.
            foreach (float x in new float[] { -0.35f, 0.35f }) StagecraftMesh.Prop(t, "BackStile", V(x, 0.85f, -0.34f), V(0.055f, 1.12f, 0.08f), Brass);
            for (int i = 0; i < 4; i++)
                StagecraftMesh.Prop(t, "TaperedLeg", V(i % 2 == 0 ? -0.28f : 0.28f, 0.22f, i < 2 ? -0.28f : 0.28f), V(0.055f, 0.44f, 0.055f), darkWood);
        }

        private void Sofa(string n, Vector3 p, float yRot)
        {
            // SetParent keeps world space here, so the world position and yaw assigned next are
            // the sofa's final placement.
            if (AtelierModels.Place("SalonSofa", _root, n, p, yRot) != null) return;
            var parent = new GameObject(n);
            parent.transform.SetParent(_root);
            parent.transform.position = p;
            parent.transform.rotation = Quaternion.Euler(0f, yRot, 0f);
            StagecraftMesh.Prop(parent.transform, "Plinth", V(0f, 0.25f, 0f), V(2.5f, 0.28f, 1.0f), darkWood);
            StagecraftMesh.Prop(parent.transform, "Back", V(0f, 0.69f, -0.40f), V(2.5f, 0.77f, 0.24f), couch);
            StagecraftMesh.Prop(parent.transform, "LeftArm", V(-1.18f, 0.50f, 0f), V(0.23f, 0.52f, 1.04f), couch);
            StagecraftMesh.Prop(parent.transform, "RightArm", V(1.18f, 0.50f, 0f), V(0.23f, 0.52f, 1.04f), couch);
            // Cushion x offsets are (i-1)*0.75, which gives -0.75, 0 and 0.75 across the seat.
            for (int i = 0; i < 3; i++) StagecraftMesh.Prop(parent.transform, "Cushion" + i, V((i - 1) * 0.75f, 0.50f, 0.03f), V(0.72f, 0.2f, 0.84f), couch);
            foreach (float x in new float[] { -0.76f, 0.76f })
                Detail(parent.transform, "AccentCushion", V(x, 0.79f, -0.15f), V(0.43f, 0.42f, 0.17f), velvet)
                    .transform.localRotation = Quaternion.Euler(-12f, 0f, x < 0f ? 8 : -8);
            for (int i = 0; i < 4; i++) StagecraftMesh.Prop(parent.transform, "Foot" + i, V(i % 2 == 0 ? -1f : 1f, 0.08f, i < 2 ? -0.33f : 0.33f), V(0.14f, 0.18f, 0.14f), darkWood);
        }

        // ---------------------------------------------------------- materials --
        // Flat color on the lit shader, cached per color.
        private Material Mat(Color c)
        {
            // Materials are cached by Color, so every caller asking for the same colour shares one
            // instance. Editing a returned material changes every object that uses it.
            Material m;
            if (_mats.TryGetValue(c, out m)) return m;
            m = new Material(_litShader);
            m.SetColor("_BaseColor", c);
            // The colour is written both to _BaseColor and through Material.color, so the material
            // reads the same colour whichever property the shader uses.
            m.color = c;
            m.SetFloat("_Smoothness", 0.2f); // keep highlights subtle / restrained
            _mats[c] = m;
            return m;
        }

        private Material Glow(Color c)
        {
            Material m;
            // Glow materials have a separate cache from Mat, so the same colour can exist once as
            // a flat material and once as an emissive one.
            if (_glowMats.TryGetValue(c, out m)) return m;
            // Self-illuminating: flat color + own emission
            Material asset = Resources.Load<Material>("Presentation/Materials/RuntimeEmission");
            // The RuntimeEmission asset is copied when it loads; otherwise the lit shader is used.
            // Emission is set to twice the base colour.
            m = asset != null ? new Material(asset) : new Material(_litShader);
            m.SetColor("_BaseColor", c);
            m.color = c;
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", c * 2f);
            _glowMats[c] = m;
            return m;
        }

        private void MakeTransparent(Material m)
        {
            Material template = Resources.Load<Material>("Presentation/Materials/RuntimeGlass");
            // Keywords are copied from the RuntimeGlass template when available, before the
            // transparent settings below are applied on top.
            if (template != null) m.shaderKeywords = template.shaderKeywords;
            // In URP's lit properties, _Surface 1 means transparent and _Blend 0 means alpha
            // blending. Standard SrcAlpha/OneMinusSrcAlpha blending with depth writes off follows.
            m.SetFloat("_Surface", 1f); m.SetFloat("_Blend", 0f);
            m.SetOverrideTag("RenderType", "Transparent");
            m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            m.SetInt("_ZWrite", 0);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            // With the ShadowCaster pass disabled, the surface casts no shadow. Queue 3000 is the
            // built-in Transparent queue.
            m.SetShaderPassEnabled("ShadowCaster", false);
            m.renderQueue = 3000;
        }

        // ----------------------------------- focused asset finish for dining rooms --
        private void FinishDiningRooms(string key)
        {
            // The keys are tested with independent ifs; any other key leaves the scene unchanged.
            if (key == "yacht")
            {
                // Both prefabs are checked before anything is retired, so the procedural dining
                // set stays intact when either asset is unavailable.
                if (Resources.Load<GameObject>("Atelier/BanquetTable") == null ||
                    Resources.Load<GameObject>("Atelier/DiningSideboard") == null) return;
                RetireProp("DTable"); for (int i = 1; i <= 4; i++) RetireProp("DTL" + i); RetireProp("Sideboard"); RetireProp("SB_Top");
                WorkroomProp("BanquetTable", "AureliaBanquetTable", V(0f, 0.11f, 27.5f), 0f);
                WorkroomProp("DiningSideboard", "AureliaDiningSideboard", V(-14.5f, 0.11f, 27f), 90f);
                FinishYachtDiningJoinery();
                FinishYachtDiningReliefs();
                // Re-seats the twelve chairs named DC_L0..5 and DC_R0..5 at x = ±2.04, with z = 24
                // + i·1.4. For example, i=5 gives z 31, so the rows span 24 to 31 along the
                // banquet table. Chairs not found under _root are skipped.
                for (int i = 0; i < 6; i++) foreach (string side in new[] { "L", "R" })
                {
                    var seat = _root.Find("DC_" + side + i); if (seat != null) seat.position = V(side == "L" ? -2.04f : 2.04f, 0.11f, 24f + i * 1.4f);
                }
                for (int i = 0; i < 6; i++) RetireProp("DCh" + i); RetireProp("Dining_L"); RetireProp("Dining_LBulb");
                // Two chandeliers are placed at z 24.4 and 30.6. A chandelier that fails to place
                // gets no fill light.
                foreach (float z in new[] { 24.4f, 30.6f })
                {
                    var chandelier = WorkroomProp("CasedOpalChandelier", "AureliaDiningChandelier",
                        V(0f, 4.89f, z), 0f);
                    if (chandelier == null) continue;
                    // The spot is parented with local coordinates to the chandelier, 1.05 below
                    // it, aimed straight down. It has no shadows, so it only pools warm light on
                    // the table.
                    var fill = new GameObject("DiningChandelierPool").AddComponent<Light>();
                    fill.transform.SetParent(chandelier, false);
                    fill.transform.localPosition = V(0f, -1.05f, 0f);
                    fill.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                    fill.type = LightType.Spot; fill.color = new Color(1f, 0.91f, 0.78f);
                    fill.intensity = 6.0f; fill.range = 8.0f; fill.spotAngle = 115f;
                    fill.innerSpotAngle = 90f; fill.shadows = LightShadows.None;
                }
            }
            if (key == "sleeper_train")
            {
                if (Resources.Load<GameObject>("Atelier/CarriageDiningTable") == null)
                {
                    return;
                }
                // Only direct children of _root are visited, and deactivated objects stay in the
                // hierarchy.
                foreach (Transform c in _root)
                {
                    if (c.name.StartsWith("DiningTable_", StringComparison.Ordinal) ||
                        c.name.StartsWith("DiningTableLeg_", StringComparison.Ordinal)) c.gameObject.SetActive(false);
                    if (c.name == "DiningCarChair")
                    {
                        // A chair is assigned to the west table (z -34.2) when x<0, otherwise to
                        // the east table (z -34.4). It is then placed 1.13 on whichever side it
                        // already was. Example: a chair at (-1.5, y, -35) has tableZ -34.2 and is
                        // moved to (-1.5, 0.13, -35.33).
                        Vector3 original = c.position; float tableZ = original.x < 0f ? -34.2f : -34.4f;
                        c.position = V(original.x, 0.13f, tableZ + (original.z < tableZ ? -1.13f : 1.13f));
                    }
                }
                WorkroomProp("CarriageDiningTable", "NachtsternDiningWest", V(-1.7f, 0.13f, -34.2f), 0f);
                WorkroomProp("CarriageDiningTable", "NachtsternDiningEast", V(2.0f, 0.13f, -34.4f), 0f);
            }
        }

        private void FinishYachtDiningReliefs()
        {
            // Four shell panels and one compass panel are placed. Three face one way at z 20.085
            // (yaw 0) and two face the opposite wall at z 33.915 (yaw 180).
            if (Resources.Load<GameObject>("Atelier/AureliaShellPanel") == null ||
                Resources.Load<GameObject>("Atelier/AureliaCompassPanel") == null) return;
            int panelIndex = 0;
            var targets = new[] {
                new { name="AureliaShellPanel", p=V(-14f,1.80f,20.085f), y=0f },
                new { name="AureliaCompassPanel", p=V(-10f,1.80f,20.085f), y=0f },
                new { name="AureliaShellPanel", p=V(-6f,1.80f,20.085f), y=0f },
                new { name="AureliaShellPanel", p=V(-14f,1.80f,33.915f), y=180f },
                new { name="AureliaShellPanel", p=V(-6f,1.80f,33.915f), y=180f } };
            foreach (var target in targets)
            {
                // Each target rescans the whole hierarchy under _root. GetComponentsInChildren
                // returns only active objects by default, so mouldings hidden by an earlier target
                // are skipped.
                foreach (var deco in _root.GetComponentsInChildren<Transform>())
                {
                    if (deco.name != "RaisedPictureMoulding") continue;
                    // Undoing the target's yaw expresses each moulding in the panel's frame. The
                    // moulding is hidden if it lies within 1.82 m sideways, within 8 cm of the
                    // wall plane, and from 5 cm below to 2.6 m above the panel origin.
                    Vector3 local = Quaternion.Inverse(Quaternion.Euler(0f, target.y, 0f)) *
                        (deco.position - target.p);
                    if (Mathf.Abs(local.x) < 1.82f && Mathf.Abs(local.z) < 0.08f &&
                        local.y > -0.05f && local.y < 2.6f) deco.gameObject.SetActive(false);
                }
                // The post-increment numbers the reliefs 0 to 4 in target order.
                WorkroomProp(target.name, "AureliaDiningRelief_" + panelIndex++,
                    target.p, target.y);
            }
            // A wall light sits above the compass panel at x -10. Its Light child is re-aimed
            // mostly downward and slightly back toward the wall, with no shadows.
            var yachtLight = AtelierModels.Place("ScienceWallLight", _root, "AureliaCompassPictureLight",
                V(-10f, 4.40f, 20.10f), 0f, "Enamel", new Color(0.24f, 0.18f, 0.11f));
            if (yachtLight != null)
            { var light=yachtLight.GetComponentInChildren<Light>(); light.transform.localPosition=V(0f,0.065f,0.47f); light.transform.localRotation=Quaternion.LookRotation(V(0f,-1f,-0.12f)); light.color=new Color(1f,0.92f,0.78f);
              light.intensity=5.0f; light.range=3.8f; light.spotAngle=100f; light.innerSpotAngle=75f; light.shadows=LightShadows.None; }
        }

        private void FinishYachtDiningJoinery()
        {
            // Three serveries at z 24, 28 and 32 replace the galley wall pieces; all three share
            // the name AureliaServeryBay.
            if (Resources.Load<GameObject>("Atelier/ServeryBay") != null)
            {
                RetireProp("Gal_Wall_Lo"); RetireProp("Gal_Wall_Hi");
                foreach (float z in new[] { 24f, 28f, 32f })
                    WorkroomProp("ServeryBay", "AureliaServeryBay", V(7f, 0.11f, z), -90f);
            }
            if (Resources.Load<GameObject>("Atelier/MaritimeRelief") != null)
            {
                var div = _root.Find("Div_DC_Seg0_ArchitecturalRelief-1");
                // Only direct children of that divider are checked. Mouldings whose world x lies
                // between -11.95 and -8.05 are hidden to clear space for the relief centred at x
                // -10.
                if (div != null) foreach (Transform deco in div)
                    if (deco.name == "RaisedPictureMoulding" && Mathf.Abs(deco.position.x + 10f) < 1.95f)
                        deco.gameObject.SetActive(false);
                WorkroomProp("MaritimeRelief", "AureliaMaritimeRelief", V(-10f, 1.8f, 33.85f), 180f);
                var light = AtelierModels.Place("ScienceWallLight", _root,
                    "AureliaReliefPictureLight", V(-10f, 4.27f, 33.85f), 180f, "Enamel", new Color(0.24f, 0.18f, 0.11f));
                if (light != null)
                { var l=light.GetComponentInChildren<Light>(); l.transform.localPosition=V(0f,0.065f,0.47f); l.transform.localRotation=Quaternion.LookRotation(V(0f,-1f,-0.12f)); l.color=new Color(1f,0.92f,0.78f);
                  l.intensity=5.0f; l.range=3.8f; l.spotAngle=100f; l.innerSpotAngle=75f; l.shadows=LightShadows.None; }
            }
            // From here down, pieces are added whether or not the two asset checks above passed.
            WorkroomProp("SilverTeaService", "AureliaSideboardTeaService", V(-14.5f, 1.095f, 27f), 90f);
            BorderedRug(V(0f, 0.135f, 27.5f), 7.6f, 11.6f, Mat(new Color(0.14f, 0.22f, 0.22f)));
            foreach (float x in new[] { -15.85f, -11f, -7f, 7f })
                Detail(_root, "DiningCeilingRib", V(x, 4.84f, 27f), V(0.13f, 0.12f, SUN), darkWood);
            foreach (float z in new[] { 20.12f, 27f, 33.88f })
                Detail(_root, "DiningCeilingCrossrail", V(-4.5f, 4.84f, z), V(23f, 0.12f, 0.13f), darkWood);
        }
    }
}
