/*
 * Builds the yacht's main deck out of generated materials and placed primitives, and refits the
 * conservator study with imported models. Awake resolves a lit shader, fills the shared material
 * fields through CreateMaterials, and then calls SetupGameManager and PrepareEnvironment. The room
 * builders reuse those fields, so they must run after CreateMaterials. Wood, carpet and tile
 * materials get 256-pixel grayscale textures. ApplyTiling sets per-renderer repeat counts from an
 * object's size through one shared static property block. FinishConservatorStudy changes the study
 * only when all three of its prefabs load from Resources, and otherwise leaves the study
 * unchanged.
 */
using MurderMystery.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Swaps the study's primitive desk, rack and lamp for the Atelier prefabs, then adds spot
        /// lights and a lamp cable. The required-prefab check runs before anything is hidden, so a
        /// missing prefab leaves the placeholder furniture fully intact.
        /// </summary>
        void FinishConservatorStudy(Transform root)
        {
            string[] required = { "ConservatorRecessDesk", "ConservatorSupplyRack", "SurveyDeskLamp" };
            foreach (string name in required)
                if (Resources.Load<GameObject>("Atelier/" + name) == null) return;

            // Only direct children of root are visited. The worktop and leg only have their
            // renderers turned off, so the objects stay active and keep any colliders they carry;
            // the tray, mat and lamp are deactivated entirely.
            foreach (Transform child in root)
            {
                if (child.name == "RecessWorktop" || child.name == "RecessTableLeg")
                    child.GetComponent<Renderer>().enabled = false;
                if (child.name == "FeltTray" || child.name == "WorkMat" ||
                    child.name == "TaskLamp")
                    child.gameObject.SetActive(false);
            }

            AtelierModels.Place("ConservatorRecessDesk", root, "ConservatorFittedDesk",
                V(0.2f, 0.025f, 2.87f));
            // Adds a box collider under root with no renderer, filling a 0.76 by 0.55 by 0.62
            // volume centred at (1.85, 0.555, 2.87) in root space.
            GameObject drawerCollision = new GameObject("ConservatorDrawerCollision");
            drawerCollision.transform.SetParent(root, false);
            drawerCollision.transform.localPosition = V(1.85f, 0.555f, 2.87f);
            drawerCollision.AddComponent<BoxCollider>().size = new Vector3(0.76f, 0.55f,
                0.62f);

            Transform rack = AtelierModels.Place("ConservatorSupplyRack", root,
                "ConservatorWallRack", V(0.2f, 1.92f, 3.39f));
            // One emissive copy is made on the first Atelier_Opal slot found and then shared by
            // every matching slot on every renderer in the rack, inactive ones included. The
            // rack's source material is not edited.
            Material glowingShelf = null;
            foreach (Renderer r in rack.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials returns an array, so the slots are changed in that array and it
                // is written back afterwards; changing elements alone would not reach the
                // renderer.
                Material[] materials = r.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                    if (materials[i].name == "Atelier_Opal")
                    {
                        if (glowingShelf == null)
                        {
                            glowingShelf = new Material(materials[i])
                            {
                                name = "ConservatorShelfOpal"
                            };
                            glowingShelf.SetColor("_EmissionColor", new Color(0.95f, 0.87f, 0.69f) * 0.25f);
                        }
                        materials[i] = glowingShelf;
                    }
                r.sharedMaterials = materials;
            }
            // Two shelf pools aim down and toward the room. For x = -0.9 the direction is (0, 1.02
            // - 1.88, 2.8 - 3.16) = (0, -0.86, -0.36).
            foreach (float x in new[] { -0.9f, 1.3f })
                ConservatorLight(root, "ConservatorShelfPool", V(x, 1.88f, 3.16f),
                    V(x, 1.02f, 2.8f), 1f, 2.5f, 105);
            // Three rack pools sit just under the top and tilt back toward the wall: (0, -0.615,
            // +0.3).
            foreach (float x in new[] { -1.3f, 0.05f, 1.55f })
                ConservatorLight(root, "ConservatorRackPool", V(x, 3.095f, 2.93f),
                    V(x, 2.48f, 3.23f), 0.28f, 2.1f, 105);

            // The task light is parented to the lamp model, so its position and target are in the
            // lamp's local space and it points straight down, (0, -0.425, 0).
            Transform lamp = AtelierModels.Place("SurveyDeskLamp", root,
                "ConservatorBankerLamp", V(-1.55f, 1.02f, 2.93f));
            ConservatorLight(lamp, "ConservatorTaskPool", V(0f, 0.425f, -0.06f),
                V(0f, 0f, -0.06f), 0.32f, 2.3f, 110);

            // The cable pieces join end to end in lamp space. LeadExtension runs along x from 0.30
            // to 0.40, LeadToWall runs along z from 0.29 to 0.48 at x 0.4, and LeadDrop hangs at z
            // 0.48 from y 0.013 down to -0.25.
            Material lead = Mat(new Color(0.045f, 0.055f, 0.052f));
            Material socket = Mat(new Color(0.22f, 0.36f, 0.29f));
            Detail(lamp, "LeadExtension", V(0.35f, 0.013f, 0.29f),
                new Vector3(0.10f, 0.016f, 0.016f), lead);
            Detail(lamp, "LeadToWall", V(0.4f, 0.013f, 0.385f),
                new Vector3(0.016f, 0.016f, 0.19f), lead);
            Detail(lamp, "LeadDrop", V(0.4f, -0.1185f, 0.48f),
                new Vector3(0.016f, 0.263f, 0.016f), lead);
            // The plug's 0.04 depth spans z 3.378 to 3.418, so it overlaps the outlet's face,
            // which spans 3.41 to 3.45.
            Detail(root, "ConservatorOutlet", V(-1.15f, 0.8f, 3.43f),
                new Vector3(0.12f, 0.15f, 0.04f), socket);
            Detail(root, "ConservatorPlug", V(-1.15f, 0.79f, 3.398f),
                new Vector3(0.055f, 0.075f, 0.04f), lead);
        }

        /// <summary>
        /// Creates a warm shadowless spot light under parent. Position and target are both in the
        /// parent's local space, because the rotation is applied as localRotation built from target
        /// minus position.
        /// </summary>
        void ConservatorLight(Transform parent, string name, Vector3 position,
            Vector3 target, float intensity, float range, float angle)
        {
            GameObject lightObject = new GameObject(name);
            lightObject.transform.SetParent(parent, false);
            lightObject.transform.localPosition = position;
            lightObject.transform.localRotation = Quaternion.LookRotation(target - position);
            Light lamp = lightObject.AddComponent<Light>();
            lamp.type = LightType.Spot;
            lamp.color = new Color(1f, 0.92f, 0.78f);
            lamp.intensity = intensity;
            lamp.range = range;
            lamp.spotAngle = angle;
            // The inner cone is fixed at 65 degrees regardless of the outer angle passed in; every
            // caller here passes 105 or 110.
            lamp.innerSpotAngle = 65f;
            lamp.shadows = LightShadows.None;
        }

        void Awake()
        {
            // The URP Lit shader is tried first, with the built-in Standard shader as fallback
            // when URP Lit is not found.
            _litShader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            CreateMaterials();
            SetupGameManager();
            PrepareEnvironment("yacht");
        }

        /// <summary>
        /// Fills the shared material fields used by every room builder. Glass and the pool material
        /// carry alpha below 1 and are switched to transparent rendering.
        /// </summary>
        void CreateMaterials()
        {
            hull = Mat(new Color(0.92f, 0.9f, 0.86f));
            floor = Mat(new Color(0.42f, 0.26f, 0.14f));
            accent = Mat(new Color(0.12f, 0.16f, 0.28f));

            glass = Mat(new Color(0.6f, 0.8f, 0.9f, 0.25f));
            MakeTransparent(glass);

            carpet = Mat(new Color(0.27f, 0.07f, 0.095f));
            wood = Mat(new Color(0.32f, 0.2f, 0.1f));
            couch = Mat(new Color(0.92f, 0.89f, 0.83f));
            chrome = Mat(new Color(0.78f, 0.78f, 0.8f));
            chrome.SetFloat("_Metallic", 0.8f);
            chrome.SetFloat("_Smoothness", 0.7f);
            darkWood = Mat(new Color(0.22f, 0.13f, 0.07f));
            marble = Mat(new Color(0.88f, 0.86f, 0.82f));
            marble.SetFloat("_Smoothness", 0.6f);
            tile = Mat(new Color(0.75f, 0.75f, 0.73f));
            velvet = Mat(new Color(0.35f, 0.05f, 0.08f));
            teak = Mat(new Color(0.55f, 0.38f, 0.22f));

            poolMat = Mat(new Color(0.2f, 0.55f, 0.7f, 0.6f));
            MakeTransparent(poolMat);

            // One plank texture is shared by floor, teak, dark wood and wood, and one carpet
            // texture by carpet and velvet, so all of them tile the same pattern.
            Texture2D plank = MakePlankTexture();
            MakePanelTexture();
            Texture2D carpetTex = MakeCarpetTexture();
            Texture2D tileTex = MakeTileTexture();

            AssignTexture(floor, plank);
            AssignTexture(teak, plank);
            AssignTexture(darkWood, plank);
            AssignTexture(wood, plank);
            AssignTexture(carpet, carpetTex);
            AssignTexture(velvet, carpetTex);
            AssignTexture(tile, tileTex);
        }

        /// <summary>
        /// Sets the texture under both _BaseMap and the material's main texture, so either shader
        /// found in Awake can show it. Only materials passed through here get a texture and a
        /// _tiledMats entry; hull, glass, chrome, marble and the rest stay plain.
        /// </summary>
        void AssignTexture(Material m, Texture2D tex)
        {
            m.SetTexture("_BaseMap", tex);
            m.mainTexture = tex;
            _tiledMats.Add(m);
        }

        /// <summary>
        /// Eight horizontal planks, each 32 pixels tall. Base brightness steps with (plank * 73) %
        /// 7: plank 0 gives 0.82, plank 1 gives 0.88 and plank 2 gives 0.94. Perlin noise along x
        /// then darkens it by up to about 0.12.
        /// </summary>
        static Texture2D MakePlankTexture()
        {
            return MakeTexture((x, y) =>
            {
                int plank = y / 32;
                float shade = 0.82f + ((plank * 73) % 7) * 0.02f;
                shade -= Mathf.PerlinNoise(x * 0.07f, plank * 7.31f) * 0.12f;
                // The first two rows of each plank are dimmed to 62% as the seam between boards.
                if (y % 32 < 2) shade *= 0.62f;
                // End joints repeat every 128 pixels, shifted 83 pixels per plank. Plank 0 gets
                // joints at x 0 and 128, while plank 1 gets them at x 45 and 173.
                if ((x + plank * 83) % 128 < 2) shade *= 0.7f;
                return shade;
            });
        }

        /// <summary>
        /// Vertical seams every 64 pixels are dimmed to 82%. The horizontal seam uses y % 256,
        /// which inside a 256-pixel texture darkens only rows 0 to 2.
        /// </summary>
        static Texture2D MakePanelTexture()
        {
            return MakeTexture((x, y) =>
            {
                float shade = 0.94f - Mathf.PerlinNoise(x * 0.02f, y * 0.02f) * 0.06f;
                if (x % 64 < 2) shade *= 0.82f;
                if (y % 256 < 3) shade *= 0.85f;
                return shade;
            });
        }

        /// <summary>
        /// Fine noise keeps the carpet between about 0.82 and full brightness, with no seams.
        /// </summary>
        static Texture2D MakeCarpetTexture()
        {
            return MakeTexture((x, y) =>
            {
                float noise = Mathf.PerlinNoise(x * 0.35f, y * 0.35f);
                return 0.82f + noise * 0.18f;
            });
        }

        /// <summary>
        /// A checkerboard of 64-pixel squares alternates between 0.95 and 0.87. For example, x 70
        /// and y 10 give 1 + 0 = 1, which is odd, so 0.87. The two-pixel grout lines override both
        /// values with 0.68.
        /// </summary>
        static Texture2D MakeTileTexture()
        {
            return MakeTexture((x, y) =>
            {
                bool alt = ((x / 64) + (y / 64)) % 2 == 0;
                float shade = alt ? 0.95f : 0.87f;
                if (x % 64 < 2 || y % 64 < 2) shade = 0.68f;
                return shade;
            });
        }

        /// <summary>
        /// Builds a 256-square grayscale texture from value(x, y), with one shade written to all
        /// three channels. Pixels are stored row by row at y * size + x, the order SetPixels
        /// expects.
        /// </summary>
        static Texture2D MakeTexture(System.Func<int, int, float> value)
        {
            const int size = 256;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGB24, true);
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float shade = value(x, y);
                    pixels[y * size + x] = new Color(shade, shade, shade);
                }
            tex.SetPixels(pixels);
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            // Apply(true) uploads the pixels and rebuilds the mip chain. Repeat wrapping lets a
            // tiling scale above 1 repeat the pattern instead of stretching its edge.
            tex.Apply(true);
            return tex;
        }

        /// <summary>
        /// Scales a renderer's _BaseMap tiling to its box size at one repeat per 2 units, never
        /// below 0.5. A renderer's property block takes the block's values when it is set, so one
        /// cleared static block can be reused. For example, (26, 0.2, 95) gives major 95 and minor
        /// 26, because 0.2 is smaller, so the tiling is (47.5, 13).
        /// </summary>
        static void ApplyTiling(Renderer r, Vector3 s)
        {
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            float major = Mathf.Max(s.x, s.z);
            // Minor is the height when the height is at least the smaller horizontal side, as on
            // walls; otherwise it is that side, as on floors.
            float minor = s.y >= Mathf.Min(s.x, s.z) ? s.y : Mathf.Min(s.x, s.z);
            _mpb.Clear();
            _mpb.SetVector("_BaseMap_ST", new Vector4(
                Mathf.Max(0.5f, major / 2f), Mathf.Max(0.5f, minor / 2f), 0f, 0f));
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// The west floor covers x -16 to 10 and z -40 to 55. On the east strip, the bow piece
        /// spans z 14 to 55 and the stern piece z -40 to 4, leaving z 4 to 14 uncovered.
        /// </summary>
        void BuildMainDeckShell()
        {
            Box("MD_Floor_W", new Vector3(-3, 0, 7.5f), new Vector3(26, 0.2f, 95), floor);
            Box("MD_Floor_E_Bow", new Vector3(DN_X, 0, 34.5f), new Vector3(6, 0.2f, 41), floor);
            Box("MD_Floor_E_Stern", new Vector3(DN_X, 0, -18f), new Vector3(6, 0.2f, 44), floor);

            BuildWindowWall(-16f, "MD_Wall_P");
            BuildWindowWall(BEAM, "MD_Wall_S");
            WallZ("MD_Stern", INT_STERN, -16, BEAM, 0, WALL_H, 4f, 3.3f, new float[] { 0f }, 0.2f);
            WallZ("MD_Bow", BOW_Z, -16, BEAM, 0, WALL_H, 2.5f, 3.3f, new float[] { -9f, 9f }, 0.2f);
            Box("MD_PanoWin", new Vector3(0, 2.2f, 54.88f), new Vector3(14, 2.2f, 0.04f), glass, false);
            // Makes 22 window panes per side, from z -34 to 50 in steps of 4, set 0.12 inside the
            // side walls.
            for (int i = 0; i < 22; i++)
            {
                float z = -34f + i * 4f;
                Box($"Win_P_{i}", new Vector3(-15.88f, 2.5f, z), new Vector3(0.02f, 2f, 2.2f), glass, false);
                Box($"Win_S_{i}", new Vector3(15.88f, 2.5f, z), new Vector3(0.02f, 2f, 2.2f), glass, false);
            }

            // The ceiling west pieces cover x -16 to -11, plus x -11 to -7 over z 1 to 55 and z
            // -40 to -11. This leaves x -11 to -7 open between z -11 and 1.
            Box("MD_Ceil_E", new Vector3(LD_H, 5, 7.5f), new Vector3(23, 0.2f, 95), hull, true);
            Box("MD_Ceil_W", new Vector3(-13.5f, 5, 7.5f), new Vector3(5, 0.2f, 95), hull, true);
            Box("MD_Ceil_MidBow", new Vector3(-9, 5, 28f), new Vector3(4, 0.2f, 54), hull, true);
            Box("MD_Ceil_MidStern", new Vector3(-9, 5, -25.5f), new Vector3(4, 0.2f, 29), hull, true);
            // The hull bands run from y 5.5 to 6.9, above the ceiling at 5.
            Box("MD_Band_P", new Vector3(-16, 6.2f, 7.5f), new Vector3(0.2f, 1.4f, 95), hull, true);
            Box("MD_Band_S", new Vector3(BEAM, 6.2f, 7.5f), new Vector3(0.2f, 1.4f, 95), hull, true);
            Box("MD_Band_Bow", new Vector3(0, 6.2f, BOW_Z), new Vector3(32.2f, 1.4f, 0.2f), hull, true);
            Box("MD_Band_Stern", new Vector3(0, 6.2f, INT_STERN), new Vector3(32.2f, 1.4f, 0.2f), hull, true);
        }

        /// <summary>
        /// Two seating groups mirror each other about z 10. Each group has side sofas at x ±5, a
        /// back sofa and a central coffee table; the backs sit at z 3 and 17, facing in.
        /// </summary>
        void BuildGrandSalon()
        {
            Box("Salon_Carpet", new Vector3(0, 0.11f, 10), new Vector3(18, 0.02f, 16), carpet);

            Sofa("Salon_SofaL", new Vector3(-5, 0, 6), 90);
            Sofa("Salon_SofaR", new Vector3(5, 0, 6), -90);
            Sofa("Salon_SofaBack", new Vector3(0, 0, 3), 0);
            CoffeeTable("Salon_CT", new Vector3(0, 0, 6));

            Sofa("Salon_Sofa2L", new Vector3(-5, 0, 14), 90);
            Sofa("Salon_Sofa2R", new Vector3(5, 0, 14), -90);
            Sofa("Salon_Sofa2Back", new Vector3(0, 0, 17), 180);
            CoffeeTable("Salon_CT2", new Vector3(0, 0, 14));

            Box("Salon_Arm1", new Vector3(8, 0.35f, 8), new Vector3(1, 0.06f, 1), velvet);
            Box("Salon_Arm1B", new Vector3(8.45f, 0.65f, 8), new Vector3(0.1f, 0.55f, 1), velvet);
            Box("Salon_Arm2", new Vector3(8, 0.35f, 12), new Vector3(1, 0.06f, 1), velvet);
            Box("Salon_Arm2B", new Vector3(8.45f, 0.65f, 12), new Vector3(0.1f, 0.55f, 1), velvet);

            Box("Fireplace", new Vector3(-15.5f, 1.1f, 10), new Vector3(1, 2.2f, 3), darkWood);
            Box("Fire_Glow", new Vector3(-15.2f, 0.8f, 10), new Vector3(0.5f, 1.0f, 1.6f), Glow(new Color(1, 0.45f, 0.1f)));
            PtLight("Fire_Light", new Vector3(-14.8f, 1, 10), 0.05f, new Color(1, 0.5f, 0.15f), 1.2f, 7);

            // The divider at z 0 covers x -16 to -11, -7 to -4 and 4 to 16. A lintel spans x -4.1
            // to 4.1 from y 3.3 to 5.5, so the wall is open at x -11 to -7 and x -4 to 4 below
            // 3.3.
            Box("Div_SB_W", new Vector3(-13.5f, 2.75f, 0), new Vector3(5, WALL_H, 0.15f), hull);
            Box("Div_SB_L", new Vector3(-5.5f, 2.75f, 0), new Vector3(3, WALL_H, 0.15f), hull);
            Box("Div_SB_R", new Vector3(10, 2.75f, 0), new Vector3(12, WALL_H, 0.15f), hull);
            Box("Div_SB_Top", new Vector3(0, 4.4f, 0), new Vector3(8.2f, 2.2f, 0.15f), hull);

            WallZ("Div_SD", 20, -16, BEAM, 0, WALL_H, 8f, 3.3f, new float[] { 0f }, 0.15f);

            BuildSalonFinish();
        }

        void BuildDiningRoom()
        {
            Box("Dining_Floor", new Vector3(-4.5f, 0.105f, 27), new Vector3(23, 0.01f, SUN), darkWood);

            Box("DTable", new Vector3(0, 0.78f, 27.5f), new Vector3(4, 0.08f, 10), darkWood);
            Box("DTL1", new Vector3(-1.5f, 0.4f, 23.5f), new Vector3(0.15f, 0.7f, 0.15f), wood);
            Box("DTL2", new Vector3(1.5f, 0.4f, 23.5f), new Vector3(0.15f, 0.7f, 0.15f), wood);
            Box("DTL3", new Vector3(-1.5f, 0.4f, 31.5f), new Vector3(0.15f, 0.7f, 0.15f), wood);
            Box("DTL4", new Vector3(1.5f, 0.4f, 31.5f), new Vector3(0.15f, 0.7f, 0.15f), wood);

            // Six chairs per side sit at z 23 to 32 in steps of 1.8, facing the table.
            for (int i = 0; i < 6; i++)
            {
                float z = 23f + i * 1.8f;
                Chair($"DC_L{i}", new Vector3(-4, 0, z), 90);
                Chair($"DC_R{i}", new Vector3(4, 0, z), -90);
            }

            Box("Sideboard", new Vector3(-14.5f, 0.5f, 27), new Vector3(2, 0.9f, 6), darkWood);
            Box("SB_Top", new Vector3(-14.5f, 0.96f, 27), new Vector3(2.1f, 0.04f, 6.1f), marble);

            // Six bulbs sit on a circle of radius 0.4 around (0, 27.5), 60 degrees apart. For
            // example, i = 1 is placed at (0.2, 4.3, 27.846).
            for (int i = 0; i < 6; i++)
            {
                float a = i * 60f * Mathf.Deg2Rad;
                Bulb($"DCh{i}", new Vector3(Mathf.Cos(a) * 0.4f, 4.3f, Mathf.Sin(a) * 0.4f + 27.5f), 0.05f, new Color(1, 0.9f, 0.75f));
            }
        }

        void BuildGalley()
        {
            Box("Galley_Floor", new Vector3(11.5f, 0.105f, 27), new Vector3(9, 0.01f, SUN), tile);
            // The wall at x 7 is built as a low and a high piece, leaving it open between y 1.1
            // and 3.3 along its length.
            Box("Gal_Wall_Lo", new Vector3(7, 0.55f, 28), new Vector3(0.15f, 1.1f, SS_X), hull);
            Box("Gal_Wall_Hi", new Vector3(7, 4.4f, 28), new Vector3(0.15f, 2.2f, SS_X), hull);

            Box("Gal_Counter", new Vector3(15, 0.9f, 27), new Vector3(2, 0.04f, 10), marble);
            Box("Gal_CBase", new Vector3(15, 0.45f, 27), new Vector3(2, 0.85f, 10), hull);
            Box("Gal_Island", new Vector3(10.5f, 0.9f, 27), new Vector3(3, 0.04f, 3), marble);
            Box("Gal_IBase", new Vector3(10.5f, 0.45f, 27), new Vector3(3, 0.85f, 3), darkWood);

            // Each stove call creates its own material, so the two stoves do not share one.
            Box("Stove1", new Vector3(15, 0.92f, 22.5f), new Vector3(1.5f, 0.06f, 1.5f), Mat(new Color(0.2f, 0.2f, 0.22f)));
            Box("Stove2", new Vector3(15, 0.92f, 31.5f), new Vector3(1.5f, 0.06f, 1.5f), Mat(new Color(0.2f, 0.2f, 0.22f)));
            Box("Fridge", new Vector3(13.5f, 1.1f, 33.2f), new Vector3(1.5f, 2.2f, 1), chrome);
        }

        void BuildBar()
        {
            Box("BarTop", new Vector3(9, 1.1f, -13), new Vector3(6, 0.08f, 2.5f), darkWood);
            Box("BarFront", new Vector3(6.05f, 0.55f, -13), new Vector3(0.1f, 1.0f, 2.5f), accent);
            Box("BarFoot", new Vector3(6.05f, 0.18f, -13), new Vector3(0.06f, 0.04f, 2.3f), chrome);
            Box("BackBar", new Vector3(15.2f, 1.5f, -13), new Vector3(1.6f, 2.5f, 6), darkWood);
            for (int i = 0; i < 3; i++)
                Box($"BShelf{i}", new Vector3(15.2f, 1.6f + i * 0.6f, -13), new Vector3(1.4f, 0.03f, WALL_H), darkWood);

            // Five stools sit at z -16 to -10 in steps of 1.5, each with a velvet seat on a chrome
            // leg.
            for (int i = 0; i < 5; i++)
            {
                float z = -16f + i * 1.5f;
                Cyl($"Stool_{i}", new Vector3(5, 0.72f, z), 0.17f, 0.03f, velvet);
                Cyl($"StoolLeg_{i}", new Vector3(5, 0.4f, z), 0.04f, 0.6f, chrome);
            }

            Cyl("DanceFloor", new Vector3(0, 0.108f, -13), 4, 0.012f, marble, false);

            Sofa("BarSofa1", new Vector3(-4, 0, -6), 90);
            Sofa("BarSofa2", new Vector3(-4, 0, -20), 90);
            CoffeeTable("BarCT1", new Vector3(-2, 0, -6));
            CoffeeTable("BarCT2", new Vector3(-2, 0, -20));

            Material blk = Mat(new Color(0.05f, 0.05f, 0.08f));
            Box("Piano", new Vector3(-13, 0.75f, -20), new Vector3(2.5f, 0.06f, 3), blk);
            Box("PianoL1", new Vector3(-13.8f, 0.38f, -21), new Vector3(0.08f, 0.7f, 0.08f), blk);
            Box("PianoL2", new Vector3(-12.2f, 0.38f, -21), new Vector3(0.08f, 0.7f, 0.08f), blk);
            Box("PianoL3", new Vector3(-13, 0.38f, -18.8f), new Vector3(0.08f, 0.7f, 0.08f), blk);
        }

        /// <summary>
        /// The library and smoking room mirror each other about x 0. Each has a wall at x ±2.5 from
        /// the stern to z -26 and a wall at z -26 out to the hull.
        /// </summary>
        void BuildLibrary()
        {
            WallX("Lib_Wall", -2.5f, INT_STERN, -26f, 0, WALL_H, 4f, 3.3f, new float[] { -33f }, 0.15f);
            Box("Lib_BarWall", new Vector3(-9.25f, 2.75f, -26), new Vector3(13.5f, WALL_H, 0.15f), hull);

            // Three bookcases stand at z -37.5, -33.5 and -29.5, each with four boards from y 0.8
            // to 2.9.
            for (int i = 0; i < 3; i++)
            {
                float z = -37.5f + i * 4f;
                Box($"BkShelf_{i}", new Vector3(-15, 1.8f, z), new Vector3(2, 3.2f, 3), darkWood);
                for (int j = 0; j < 4; j++)
                    Box($"BkS_{i}_{j}", new Vector3(-15, 0.8f + j * 0.7f, z), new Vector3(1.8f, 0.03f, 2.8f), darkWood);
            }

            Box("BkShelf_Stern", new Vector3(-9, 1.8f, -39), new Vector3(6, 3.2f, 2), darkWood);
            for (int j = 0; j < 4; j++)
                Box($"BkSS_{j}", new Vector3(-9, 0.8f + j * 0.7f, -39), new Vector3(5.8f, 0.03f, 1.8f), darkWood);

            Box("Lib_Desk", new Vector3(-8, 0.78f, -33), new Vector3(2.5f, 0.06f, 1.5f), darkWood);
            Box("Lib_DeskL1", new Vector3(-9, 0.4f, -33), new Vector3(0.5f, 0.7f, 1.4f), darkWood);
            Box("Lib_DeskL2", new Vector3(-7, 0.4f, -33), new Vector3(0.5f, 0.7f, 1.4f), darkWood);
            PtLight("Lib_Lamp", new Vector3(-8, 1.1f, -33.5f), 0.06f, new Color(1, 0.9f, 0.7f), 0.8f, 6);

            Box("Lib_Arm1", new Vector3(-5, 0.35f, -29), new Vector3(1, 0.06f, 1), velvet);
            Box("Lib_Arm1B", new Vector3(-5, 0.65f, -28.55f), new Vector3(1, 0.55f, 0.1f), velvet);
            Box("Lib_Arm2", new Vector3(-11, 0.35f, -29), new Vector3(1, 0.06f, 1), velvet);
            Box("Lib_Arm2B", new Vector3(-11, 0.65f, -28.55f), new Vector3(1, 0.55f, 0.1f), velvet);

            Sph("Globe", new Vector3(-4.5f, 1.1f, -37), 0.35f, Mat(new Color(0.3f, 0.45f, 0.55f)));
            Cyl("GlobeStd", new Vector3(-4.5f, 0.5f, -37), 0.04f, 0.45f, chrome);

            Box("Lib_Rug", new Vector3(-9, 0.115f, -33), new Vector3(10, 0.01f, 10), Mat(new Color(0.4f, 0.15f, 0.1f)));
        }

        void BuildSmokingRoom()
        {
            WallX("Smk_Wall", 2.5f, INT_STERN, -26f, 0, WALL_H, 4f, 3.3f, new float[] { -33f }, 0.15f);
            Box("Smk_BarWall", new Vector3(9.25f, 2.75f, -26), new Vector3(13.5f, WALL_H, 0.15f), hull);

            // The sofas face each other across the coffee table at z -32.
            Sofa("Smk_Sofa1", new Vector3(8, 0, LD_STERN), 0);
            Sofa("Smk_Sofa2", new Vector3(8, 0, -29), 180);
            CoffeeTable("Smk_CT", new Vector3(8, 0, -32));

            Material felt = Mat(new Color(0.08f, 0.3f, 0.12f));
            Box("CardTable", new Vector3(12.5f, 0.78f, -31), new Vector3(2, 0.06f, 2), felt);
            Box("CardTBase", new Vector3(12.5f, 0.4f, -31), new Vector3(0.15f, 0.7f, 0.15f), darkWood);
            // Chairs stand on three sides of the card table, with the fourth side toward the hull
            // left open.
            Chair("CCh0", new Vector3(12.5f, 0, -29), 180);
            Chair("CCh1", new Vector3(14.5f, 0, -31), -90);
            Chair("CCh2", new Vector3(12.5f, 0, -33), 0);

            Box("DisplayCase1", new Vector3(6, 1.0f, -39), new Vector3(1.5f, 1.8f, 1), glass, false);
            Box("DisplayBase1", new Vector3(6, 0.1f, -39), new Vector3(1.6f, 0.2f, 1.1f), darkWood);
            Box("DisplayCase2", new Vector3(10, 1.0f, -39), new Vector3(1.5f, 1.8f, 1), glass, false);
            Box("DisplayBase2", new Vector3(10, 0.1f, -39), new Vector3(1.6f, 0.2f, 1.1f), darkWood);

            Box("Humidor", new Vector3(15.4f, 1.0f, -33), new Vector3(1.2f, 2.0f, 3), darkWood);
            Box("Smk_Rug", new Vector3(9, 0.115f, -32), new Vector3(10, 0.01f, 10), Mat(new Color(0.12f, 0.08f, 0.22f)));
        }

        /// <summary>
        /// The casino sits between the dividers at z 34 and 44. Its 9.6-deep carpet, centred at 39,
        /// spans z 34.2 to 43.8.
        /// </summary>
        void BuildCasino()
        {
            WallZ("Div_DC", 34, -16, BEAM, 0, WALL_H, 8f, 3.3f, new float[] { 0f }, 0.15f);
            WallZ("Div_CB", 44, -16, BEAM, 0, WALL_H, 8f, 3.3f, new float[] { 0f }, 0.15f);
            Box("Casino_Carpet", new Vector3(0, 0.11f, 39), new Vector3(28, 0.02f, 9.6f), Mat(new Color(0.08f, 0.2f, 0.1f)));

            Box("Roulette_Base", new Vector3(0, 0.45f, 39), new Vector3(2.5f, 0.9f, 2.5f), accent);
            Cyl("Roulette_Felt", new Vector3(0, 0.94f, 39), 1.8f, 0.08f, Mat(new Color(0.08f, 0.3f, 0.12f)), false);
            Sph("Roulette_Dome", new Vector3(0, 1.15f, 39), 0.3f, chrome);

            Material felt = Mat(new Color(0.08f, 0.3f, 0.12f));
            // Card tables stand at z 37 and 41. Each has a west chair and a second chair on the
            // side away from the other table: z 35 facing 0, or z 43 facing 180.
            for (int i = 0; i < 2; i++)
            {
                float z = 37f + i * 4;
                Box($"CardT{i}", new Vector3(-8, 0.78f, z), new Vector3(2, 0.06f, 2), felt);
                Box($"CardTB{i}", new Vector3(-8, 0.4f, z), new Vector3(0.15f, 0.7f, 0.15f), darkWood);
                Chair($"CaCh{i}_W", new Vector3(-10, 0, z), 90);
                Chair($"CaCh{i}_E", new Vector3(-8, 0, i == 0 ? z - 2 : z + 2), i == 0 ? 0 : 180);
            }

            // Four slot machines sit against the starboard hull at z 36 to 42, with glowing
            // screens on their inboard face at x 14.6.
            for (int i = 0; i < 4; i++)
            {
                float z = 36f + i * 2f;
                Box($"Slot_{i}", new Vector3(15.1f, 0.9f, z), new Vector3(0.9f, 1.8f, 0.7f), Mat(new Color(0.15f, 0.1f, 0.25f)));
                Box($"SlotScr_{i}", new Vector3(14.6f, 1.3f, z), new Vector3(0.06f, 0.5f, 0.5f), Glow(new Color(1f, 0.8f, 0.2f)));
            }
        }

        /// <summary>
        /// A U-shaped couch wraps the coffee table at z 50. Its back piece is at z 53, its side
        /// pieces are at x ±4.5, and each backrest sits on the outer edge.
        /// </summary>
        void BuildBowLounge()
        {
            Box("BowL_Rug", new Vector3(0, 0.11f, 50), new Vector3(BEAM, 0.02f, 8), carpet);
            Box("BowC_C", new Vector3(0, 0.35f, 53), new Vector3(8, 0.30f, 1.5f), couch);
            Box("BowCB_C", new Vector3(0, 0.65f, 53.65f), new Vector3(8, 0.35f, 0.15f), couch);
            Box("BowC_L", new Vector3(-4.5f, 0.35f, 51), new Vector3(1.5f, 0.30f, 4), couch);
            Box("BowCB_L", new Vector3(-5.15f, 0.65f, 51), new Vector3(0.15f, 0.35f, 4), couch);
            Box("BowC_R", new Vector3(4.5f, 0.35f, 51), new Vector3(1.5f, 0.30f, 4), couch);
            Box("BowCB_R", new Vector3(5.15f, 0.65f, 51), new Vector3(0.15f, 0.35f, 4), couch);
            CoffeeTable("BowTbl", new Vector3(0, 0, 50));

            Material blk = Mat(new Color(0.05f, 0.05f, 0.08f));
            Box("BowPiano", new Vector3(-11, 0.75f, 48), new Vector3(2.5f, 0.06f, 3), blk);
            Box("BowPianoL1", new Vector3(-11.8f, 0.38f, 47), new Vector3(0.08f, 0.7f, 0.08f), blk);
            Box("BowPianoL2", new Vector3(-10.2f, 0.38f, 47), new Vector3(0.08f, 0.7f, 0.08f), blk);
            Box("BowPianoL3", new Vector3(-11, 0.38f, 49.2f), new Vector3(0.08f, 0.7f, 0.08f), blk);

            Cyl("Telescope_Post", new Vector3(9, 1.1f, 52), 0.05f, 1.0f, chrome);
            Sph("Telescope_Head", new Vector3(9, 1.75f, 52), 0.12f, chrome);

            // The armchair backs sit on the stern side at z 45.55, so both chairs face toward the
            // bow.
            Box("BowArm1", new Vector3(-3, 0.35f, 46), new Vector3(1, 0.06f, 1), velvet);
            Box("BowArm1B", new Vector3(-3, 0.65f, 45.55f), new Vector3(1, 0.55f, 0.1f), velvet);
            Box("BowArm2", new Vector3(3, 0.35f, 46), new Vector3(1, 0.06f, 1), velvet);
            Box("BowArm2B", new Vector3(3, 0.65f, 45.55f), new Vector3(1, 0.55f, 0.1f), velvet);
        }
    }
}
