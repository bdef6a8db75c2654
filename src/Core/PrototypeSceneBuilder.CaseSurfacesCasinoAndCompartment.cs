/*
 * Finishes a built case scene under _root by changing the surfaces and props chosen by the case
 * key. Large flat floor slabs get a procedurally painted tiled texture, which is generated once
 * per key and cached in _caseFloors. Some keys get extra props, such as trunks, lamps, palms, side
 * tables, a fountain or a sagging canvas awning. The casino, compartment-four and
 * conductor-station passes first load the "Atelier/" resources they need and leave the scene
 * untouched if any of them is missing. Otherwise they hide or retire the old geometry and place
 * the model replacements through WorkroomProp and AtelierModels.Place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Returns the shared floor material for a case key, building its texture and material on
        /// the first request and reusing them after that.
        /// </summary>
        private Material CaseFloor(string key)
        {
            // The extra null test catches a cached material that Unity has destroyed, and rebuilds
            // it instead of returning a dead reference.
            if (_caseFloors.TryGetValue(key, out var cached) && cached != null) return cached;
            var tex = new Texture2D(512, 512, TextureFormat.RGB24, true)
                { name = "Floor_" + key, wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Trilinear, anisoLevel = 8 };
            var px = new Color[512 * 512];
            // Only these two keys get the lighter marble palette, the vein streaks and the higher
            // smoothness; every other key gets the darker slate palette.
            bool marble = key == "venetian_palazzo" || key == "art_deco_theatre";
            bool sand = key == "desert_excavation";
            for (int y = 0; y < 512; y++)
            for (int x = 0; x < 512; x++)
            {
                // u and v run from 0 up to just under 1, so every noise and sine term below tiles
                // across the texture's own span.
                float u = x / 512f, v = y / 512f;
                // Fine Perlin grain brightens each pixel by at most 1.8%.
                float grain = Mathf.PerlinNoise(u * 34f, v * 34f) * 0.018f;
                var a = marble ? new Color(0.62f, 0.61f, 0.54f) : new Color(0.32f, 0.39f, 0.4f);
                var b = marble ? new Color(0.56f, 0.57f, 0.52f) : new Color(0.3f, 0.36f, 0.37f);
                // For sand both checker colours are the same, so the floor shows one flat colour
                // with grain only.
                if (sand) { a = new Color(0.6f, 0.43f, 0.27f); b = a; }
                // Picks the colour from a 2×2 checker of 256-pixel squares. For example, x = 300,
                // y = 10 gives 1 + 0 = 1, which is odd, so colour b is used.
                Color tile = ((x / 256 + y / 256) % 2 == 0) ? a : b;
                // Raising the absolute value of a noise-warped sine to the 24th power leaves it
                // near zero except in thin bands. These bands become veins that darken marble by
                // up to 2.5%.
                float streak = Mathf.Pow(Mathf.Abs(Mathf.Sin(u * 8f + v * 12f + Mathf.PerlinNoise(u * 5f, v * 5f) * 8f)), 24f) * 0.025f;
                tile *= 1f + grain - (marble ? streak : 0f);
                // Darkens the one-pixel rows and columns at 0 and 256 by 18% to draw the seams;
                // sand has no seams.
                if (!sand) { if (x % 256 < 1 || y % 256 < 1) tile *= 0.82f; }  // grout / plank ends
                px[y * 512 + x] = tile;
            }
            tex.SetPixels(px);
            // Rebuilds the mipmaps for trilinear filtering, then makes the texture non-readable,
            // so its pixels can no longer be changed from script after this call.
            tex.Apply(true, true);
            var mat = new Material(_litShader) { name = "CaseFloor_" + key, enableInstancing = true };
            mat.SetColor("_BaseColor", Color.white);
            mat.SetTexture("_BaseMap", tex);
            mat.SetFloat("_Smoothness", marble ? 0.3f : 0.12f);
            // Stores the material under the key, so later floors for the same case share one
            // material and texture.
            _caseFloors[key] = mat;
            return mat;
        }

        /// <summary>
        /// Changes every qualifying floor renderer, swaps the palazzo courtyard columns, then adds
        /// the props for the key. The yacht is skipped entirely.
        /// </summary>
        private void FinishCaseSurfaces(string key)
        {
            if (key == "yacht") return;
            foreach (var renderer in _root.GetComponentsInChildren<MeshRenderer>())
            {
                string name = renderer.name;
                var scale = renderer.transform.localScale;
                // A floor slab is any renderer that is thinner than 0.5 and wider than 3 on both x
                // and z, and whose name contains "Floor" or is "DesertGround".
                if (scale.y < 0.5f && scale.x > 3f && scale.z > 3f &&
                    (name.Contains("Floor") || name == "DesertGround"))
                {
                    // Sleeper-train floors keep their existing materials. The continue also skips
                    // the column check for that renderer.
                    if (key == "sleeper_train") continue;
                    // The && parts bind tighter than the ||, so inlays, pits and basements are
                    // skipped for every key. The theatre retextures only LobbyFloor and
                    // PropVaultFloor, and the observatory leaves out its map-room and clean-room
                    // floors.
                    if (name.Contains("Inlay") || name.Contains("Pit") || name.Contains("Basement") ||
                        key == "art_deco_theatre" && name != "LobbyFloor" && name != "PropVaultFloor" ||
                        key == "alpine_observatory" && (name == "MapRoomFloor" || name == "CleanRoomWingFloor")) continue;
                    renderer.sharedMaterial = CaseFloor(key);
                    // A per-renderer property block lets each floor set its own tiling while all
                    // floors still share one material.
                    var block = new MaterialPropertyBlock();
                    if (key == "alpine_observatory")
                    {
                        // The mesh is cloned before its UVs are rewritten, so other renderers that
                        // use the original shared mesh stay unchanged.
                        var owned = renderer.GetComponent<MeshFilter>().sharedMesh =
                            Object.Instantiate(renderer.GetComponent<MeshFilter>().sharedMesh);
                        owned.name = "WorldAlignedObservatoryFloor";
                        var outlet = owned.vertices;
                        var uv = new Vector2[outlet.Length];
                        for (int i = 0; i < outlet.Length; i++)
                        {
                            // UVs come from world x and z divided by 3, so the pattern repeats
                            // every 3 world units and stays continuous across neighbouring floor
                            // pieces.
                            var world = renderer.transform.TransformPoint(outlet[i]);
                            uv[i] = new Vector2(world.x / 3f, world.z / 3f);
                        }
                        owned.uv = uv;
                        // The clone is recorded on a GeneratedEpisodeMesh component attached to
                        // the floor's GameObject.
                        renderer.gameObject.AddComponent<GeneratedEpisodeMesh>().OwnedMesh = owned;
                        // The tiling is reset to identity here because the world-space UVs already
                        // carry the scale.
                        block.SetVector("_BaseMap_ST", new Vector4(1f, 1f, 0f, 0f));
                    }
                    else
                    {
                        // The tiling follows the slab's scale at one repeat per 3 units. A slab
                        // scaled 12 by 9 gets 4 by 3 repeats, so each checker square spans 1.5
                        // units.
                        block.SetVector("_BaseMap_ST", new Vector4(scale.x / 3f, scale.z / 3f, 0f, 0f));
                    }
                    renderer.SetPropertyBlock(block);
                }
                // Procedural turned column shafts replace the courtyard column boxes.
                if (key == "venetian_palazzo" && name.StartsWith("CourtyardColumn"))
                {
                    // Radius is half the x scale and height is twice the y scale. A scale of (0.6,
                    // 2, 0.6) gives radius 0.3 and a profile from −2 to +2.
                    float radius = scale.x * 0.5f, height = scale.y * 2f;
                    var column = renderer.transform;
                    // The original box is only hidden, not destroyed, so it stays in the
                    // hierarchy.
                    renderer.enabled = false;
                    // The mesh key string is built from the radius and the height. The profile
                    // runs from a wide plinth (1.4 × radius) through a shaft that narrows to 0.72
                    // × radius, then out to a capital at 1.34 × radius. Its end points at 0.002
                    // close the base and the top near the axis.
                    StagecraftMesh.Turned(_root, "CarvedStoneColumn", column.position,
                        $"palazzo-column-{radius}-{height}", new[]
                    {
                        new Vector2(0.002f, -height * .5f), new Vector2(radius*1.4f, -height*.5f),
                        new Vector2(radius*1.4f, -height*.5f+.18f), new Vector2(radius*1.16f, -height*.5f+.24f),
                        new Vector2(radius*1.16f, -height*.5f+.37f), new Vector2(radius*.86f, -height*.5f+.52f),
                        new Vector2(radius*.72f, height*.5f-.48f), new Vector2(radius*1.18f, height*.5f-.34f),
                        new Vector2(radius*1.34f, height*.5f-.12f), new Vector2(radius*1.34f, height*.5f),
                        new Vector2(.002f, height*.5f)
                    }, Mat(new Color(.68f,.65f,.55f)), 48).transform.rotation = column.rotation;
                }
            }
            // The observatory returns after its own props, so none of the branches below run for
            // it.
            if (key == "alpine_observatory")
            {
                foreach (float x in new[] { -12f, 12f })
                {
                    Trunk(V(x, 0, -44), new Color(.16f, .30f, .29f));
                    // The left lamp takes the trunk's x of −12, while the right one is moved in to
                    // x = 3.
                    FloorLamp(V(x < 0f ? x : 3f, 0, -56));
                }
                Painting("Caelum_ObservatoryPortrait", V(-7f, 2.8f, -42.18f), 180, new Color(.31f, .40f, .52f), 1f);
                Painting("Caelum_RailwayPortrait", V(7f, 2.8f, -42.18f), 180, new Color(.41f, .40f, .52f), 1f);
                return;
            }
            if (key == "art_deco_theatre")
            {
                foreach (float x in new[] { -10f, 10f })
                {
                    Palm(V(x, 0, -46));
                    FloorLamp(V(x, 0, INT_STERN));
                }
            }
            else if (key == "desert_excavation")
            {
                // Stacked travel trunks, and a tensioned canvas awning replaces the station roof.
                foreach (var trunkStack in new[] { V(-10f,0,-47), V(11f,0,-46), V(-13f,0,-33) })
                {
                    Trunk(trunkStack, new Color(.32f,.34f,.22f));
                    Trunk(trunkStack + V(.18f,.72f,.1f), new Color(.42f,.28f,.17f));
                }
                // Transform.Find matches a direct child name or a path under _root. If the roof is
                // not found, the awning is still added.
                var station = _root.Find("DonorStationRoof");
                // Only the renderer is disabled, so any collider on the roof stays active under
                // the awning.
                if (station != null) station.GetComponent<Renderer>().enabled = false;
                // The awning is 17 wide and 10 deep, centred 4.42 up at z = −43.
                CampAwning(V(0f,4.42f,-43f), 17f, 10f);
            }
            else if (key == "sleeper_train")
            {
                // Steps of 18 from −61 give eight tables, at z = −61, −43, −25, −7, 11, 29, 47 and
                // 65; the next step, 83, is not below 72.
                for (float z = -61.0f; z < 72.0f; z += 18.0f)
                {
                    var station = new GameObject("CarriageSideTable").transform;
                    station.SetParent(_root, false);
                    station.position = V(-5.6f, 0, z);
                    Detail(station, "WalnutTop", V(0,.85f,0), V(1.2f,.12f,1), darkWood);
                    Detail(station, "ConsoleBase", V(0,.42f,0), V(.85f,.84f,.65f), darkWood);
                    Vase(station, V(0,.91f,0));
                }
            }
            else if (key == "venetian_palazzo")
            {
                foreach (var p in new[] { V(-10,0,-25), V(10,0,-25), V(-10,0,10), V(10,0,10) }) Palm(p);
                foreach (var x in new[] { -8.0f, 8.0f }) FloorLamp(V(x, 0, -28));
                PalazzoFountain();
            }
        }

        /// <summary>
        /// Places the travel-trunk model when AtelierModels.Place returns an object. Otherwise it
        /// builds a trunk from primitive parts in the given colour.
        /// </summary>
        private void Trunk(Vector3 p, Color color)
        {
            if (AtelierModels.Place("TravelTrunk", _root, "TravelTrunk", p, 0,
                    "Leather", color) != null) return;
            var trunk = new GameObject("TravelTrunk").transform;
            trunk.SetParent(_root, false); trunk.position = p;
            var leather = Mat(color);
            StagecraftMesh.Prop(trunk, "LeatherCase", V(0,.35f,0), V(1.5f,.7f,.85f), leather);
            Detail(trunk, "Lid", V(0,.65f,0), V(1.51f,.1f,.86f), leather);
            // Brass hardware: two straps, each with a lid strap and a buckle.
            foreach (float z in new[] { -.48f, .48f })
            {
                // The loop value z is used as the x offset, so the straps and buckles sit at x =
                // ±0.48 on the front face near z = −0.45.
                Detail(trunk, "LeatherStrap", V(z,.35f,-.435f), V(.075f,.7f,.025f), Brass);
                Detail(trunk, "LidStrap", V(z,.712f,0), V(.075f,.025f,.86f), Brass);
                Detail(trunk, "Buckle", V(z,.51f,-.46f), V(.12f,.13f,.035f), Brass);
            }
            Detail(trunk, "Handle", V(0,.36f,-.49f), V(.34f,.07f,.06f), darkWood);
        }

        /// <summary>
        /// Hides the existing courtyard figure's renderer and puts a turned stone tier at the
        /// courtyard centre, 0.78 up.
        /// </summary>
        private void PalazzoFountain()
        {
            var well = new GameObject("CourtyardFountainFinish").transform;
            well.SetParent(_root, false);
            well.position = V(0, .78f, 0);
            var figure = _root.Find("CourtyardFigure");
            if (figure != null) figure.GetComponent<Renderer>().enabled = false;
            var stone = Mat(new Color(.68f,.65f,.55f));
            // The profile rises from a narrow stem (0.44 to 0.34) to a bowl rim at radius 0.9,
            // then narrows to a spout tip at 2.11.
            StagecraftMesh.Turned(well, "CarvedFountainTier", Vector3.zero, "fountain-tier", new[] {
                new Vector2(.002f,.25f), new Vector2(.44f,.25f), new Vector2(.34f,1.35f), new Vector2(.8f,1.44f),
                new Vector2(.9f,1.58f), new Vector2(.8f,1.67f), new Vector2(.19f,1.7f), new Vector2(.15f,2.05f),
                new Vector2(.002f,2.11f)
            }, stone, 48);
        }

        /// <summary>
        /// Builds a double-sided sagging canvas sheet of width × depth centred on the given
        /// position, and shares its mesh by a key built from the size.
        /// </summary>
        private void CampAwning(Vector3 position, float width, float depth)
        {
            var vertices = new List<Vector3>(); var uv = new List<Vector2>(); var triangles = new List<int>();
            const int samples = 24;
            // Lays out a 25 × 25 vertex grid, that is samples + 1 on each side, in rows indexed by
            // j.
            for (int j = 0; j <= samples; j++) for (int i = 0; i <= samples; i++)
            {
                float u = i / (float)samples, v = j / (float)samples;
                // The canvas sags between its fixed edges, deepest in the middle.
                float y = -.62f * Mathf.Sin(u * Mathf.PI) * Mathf.Sin(v * Mathf.PI);
                vertices.Add(V((u - .5f) * width, y, (v - .5f) * depth));
                uv.Add(new Vector2(u, v));
                // The last column and row add vertices but start no quads, because a quad needs
                // the vertex to its right and the row above.
                if (i == samples || j == samples) continue;
                // The 25 here is the row stride and must equal samples + 1. Each quad then uses
                // start, start + 25, start + 1 and start + 26.
                int start = j * 25 + i;
                triangles.AddRange(new[] { start, start + 25, start + 1, start + 1, start + 25, start + 26 });
            }
            var mesh = new Mesh()
            {
                name = "TensionedCanvas"
            }; mesh.SetVertices(vertices); mesh.SetUVs(0, uv); mesh.SetTriangles(triangles, 0);
            // The normals are computed while the mesh holds only the front face, so they are the
            // upward shading normals.
            mesh.RecalculateNormals(); int vertexCount = vertices.Count;
            var normals = mesh.normals; var backside = new List<Vector3>(normals);
            // A second copy of every vertex and UV is added for the underside.
            vertices.AddRange(vertices.ToArray()); uv.AddRange(uv.ToArray());
            foreach (var normal in normals) backside.Add(-normal);
            var front = triangles.ToArray();
            for (int i = 0; i < front.Length; i += 3)
                triangles.AddRange(new[] { front[i]+vertexCount, front[i+2]+vertexCount, front[i+1]+vertexCount });
            mesh.SetVertices(vertices); mesh.SetUVs(0, uv); mesh.SetTriangles(triangles, 0);
            // The explicit list sets the front normals and then the negated copies, so both sides
            // are lit as seen from their own side.
            mesh.SetNormals(backside); mesh.RecalculateBounds(); mesh = StagecraftMesh.Share($"camp-awning-{width}-{depth}", mesh);
            var namedAwning = new GameObject("CampCanvasAwning", typeof(MeshFilter), typeof(MeshRenderer));
            namedAwning.transform.SetParent(_root, false); namedAwning.transform.position = position;
            namedAwning.GetComponent<MeshFilter>().sharedMesh = mesh;
            namedAwning.GetComponent<MeshRenderer>().sharedMaterial = Mat(new Color(.60f,.48f,.31f));
            namedAwning.isStatic = true;
        }

        /// <summary>
        /// Rebuilds the yacht casino with Atelier models. It does nothing unless all four required
        /// models load.
        /// </summary>
        private void FinishCasino(string key)
        {
            if (key != "yacht") return;
            string[] assetNames = { "RouletteTable", "OctagonalCardTable", "MechanicalSlotCabinet", "GamingService" };
            foreach (var assetName in assetNames)
                if (Resources.Load<GameObject>($"Atelier/{assetName}") == null) return;
            foreach (var propName in new[] { "Roulette_Base", "Roulette_Felt", "Roulette_Dome", "Casino_Carpet" })
                RetireProp(propName);
            WorkroomProp("RouletteTable", "AureliaRouletteTable", V(3.8f, .13f, 39.4f));
            WorkroomProp("GamingService", "AureliaRouletteChips", V(4.9f, 1.14f, 39.15f));
            for (int i = 0; i < 2; i++)
            {
                // Two card tables sit at z = 37 and z = 41, both at x = −8.
                float z = 37f + i * 4f;
                RetireProp($"CardT{i}"); RetireProp($"CardTB{i}");
                WorkroomProp("OctagonalCardTable", $"AureliaCardTable_{i}", V(-8f, .13f, z));
                WorkroomProp("GamingService", $"AureliaCardService_{i}", V(-8f, .947f, z), i == 0 ? 0 : 180);
                var west = _root.Find($"CaCh{i}_W");
                // The west chair goes 1.48 west of its table. The east chair goes 1.48 toward the
                // room's middle, to z = 35.52 for the first table and z = 42.48 for the second.
                if (west != null) west.position = V(-8f-1.48f, .13f, z);
                var east = _root.Find($"CaCh{i}_E");
                if (east != null) east.position = V(-8f, .13f, z + (i == 0 ? -1.48f : 1.48f));
            }
            for (int i = 0; i < 4; i++)
            {
                RetireProp($"Slot_{i}"); RetireProp($"SlotScr_{i}");
                var cabinet = WorkroomProp("MechanicalSlotCabinet", $"AureliaSlotCabinet_{i}",
                    V(6 + i * 2.6f, .11f, 34.52f));
                var plate = new GameObject("CabinetNameplate").AddComponent<TextMeshPro>();
                plate.transform.SetParent(cabinet, false); plate.transform.localPosition = V(0,1.85f,.386f);
                // The nameplate is a child of the cabinet, turned 180° about y in the cabinet's
                // local space.
                plate.transform.localRotation = Quaternion.Euler(0,180,0);
                plate.rectTransform.sizeDelta = new Vector2(.7f,.12f); plate.text = "AURELIA";
                plate.fontSize = .6f; plate.characterSpacing = 2f; plate.alignment = TextAlignmentOptions.Center;
                plate.color = new Color(.13f,.19f,.17f);
            }
            // A bordered carpet under a ceiling grid of ribs and crossrails.
            BorderedRug(V(0f, .125f, 39f), 28f, 9.5f, Mat(new Color(.105f,.18f,.16f)));
            // Four ribs run along z and three crossrails run along x, all at the same height of
            // 4.84, forming the ceiling grid.
            foreach (float x in new[] { -15.85f, -4f, 4f, 15.85f })
                Detail(_root, "CasinoCeilingRib", V(x, 4.84f, 39), V(.13f,.12f,10), darkWood);
            foreach (float z in new[] { 34.12f, 39f, 43.88f })
                Detail(_root, "CasinoCeilingCrossrail", V(0,4.84f,z), V(32,.12f,.13f), darkWood);
            // The second pendant hangs over the roulette table.
            var lamp = _root.Find("Casino_L2"); if (lamp != null) lamp.position = V(3.8f,4.4f,39.4f);
            foreach (var lampName in new[] { "Casino_L1", "Casino_L2" })
            {
                var transform = _root.Find(lampName);
                var light = transform == null ? null : transform.GetComponent<Light>();
                // Both pendants, when found, get the same intensity and range, including the one
                // just moved.
                if (light != null) { light.intensity = 22f; light.range = 8.5f; }
            }
            foreach (var (p,y) in new[] { (V(6,3.15f,34.17f),0f), (V(SUN,3.15f,34.17f),0f), (V(-10,3.15f,34.17f),0f), (V(-10,3.15f,43.83f),180f) })
            {
                var sconce = AtelierModels.Place("ScienceWallLight", _root, "CasinoTaskLight", p, y,
                    "Enamel", new Color(.24f,.18f,.11f));
                // A sconce that fails to place is skipped, and no light is added in its place.
                if (sconce == null) continue;
                var light = sconce.GetComponentInChildren<Light>(); light.transform.localPosition = V(0,.065f,.47f);
                // Each light is aimed down and slightly forward from the wall, without shadows.
                light.transform.localRotation = Quaternion.LookRotation(V(0,-1,.32f));
                light.color = new Color(1.0f,.92f,.78f); light.intensity = LD_H; light.range = LD_H;
                light.spotAngle = 110f; light.innerSpotAngle = 80f; light.shadows = LightShadows.None;
            }
            // The fortune relief replaces the moulding panel and gets its own picture light.
            if (Resources.Load<GameObject>("Atelier/FortuneRelief") != null)
            {
                var flatMoulding = _root.Find("Div_CB_SegEnd_ArchitecturalRelief-1");
                if (flatMoulding != null)
                    foreach (Transform child in flatMoulding)
                        if (child.name == "RaisedPictureMoulding" && Mathf.Abs(child.position.x-10f) < 1.95f)
                            child.gameObject.SetActive(false);
                WorkroomProp("FortuneRelief", "AureliaFortuneRelief", V(10,1.95f,43.85f), 180);
                var spot = AtelierModels.Place("ScienceWallLight", _root, "CasinoReliefPictureLight",
                    V(10,4.27f,43.85f), 180, "Enamel", new Color(.24f,.18f,.11f));
                if (spot != null)
                {
                    var light = spot.GetComponentInChildren<Light>(); light.transform.localPosition = V(0,.065f,.47f);
                    // The picture light is tilted slightly back toward the wall so that it falls
                    // on the relief below.
                    light.transform.localRotation = Quaternion.LookRotation(V(0,-1,-.12f));
                    light.color = new Color(1.0f,.92f,.78f); light.intensity = 5f; light.range = 3.8f;
                    light.spotAngle = 100f; light.innerSpotAngle = 75f; light.shadows = LightShadows.None;
                }
            }
        }

        /// <summary>
        /// Replaces the sleeper-train compartment-four fixtures with Atelier models. It returns
        /// without changes if any of the four models is missing.
        /// </summary>
        private void FinishCompartmentFour(string key)
        {
            if (key != "sleeper_train") return;
            foreach (var name in new[] { "CarriageGelResidue", "CarriageWashstand",
                "CarriagePullChainLamp", "CarriageCredentialHatch" })
                if (Resources.Load<GameObject>($"Atelier/{name}") == null) return;
            foreach (var retired in new[] { "CompartmentFourWashstand", "CompartmentFourWashbasin",
                "ReadingLampStem", "ReadingLampShade", "ReadingLampPullChain",
                "CarFourServiceHatch", "CarFourCredentialReadout", "GroundFaultBridge" })
            {
                var node = _root.Find(retired);
                if (node == null) continue;
                // Retired nodes are hidden and their colliders turned off. They stay in the
                // hierarchy but no longer render or take physics or raycast hits.
                HideRenderers(node);
                foreach (var collider in node.GetComponentsInChildren<Collider>())
                    collider.enabled = false;
            }
            // Only direct children of _root are checked here, and the ones whose names have the
            // given prefixes are deactivated.
            foreach (Transform child in _root)
                if (child.name.StartsWith("CarFourServiceHatch_") ||
                    child.name.StartsWith("CompartmentFourWashstand_"))
                    child.gameObject.SetActive(false);
            var gelTrace = _root.Find("SalineGelTrace");
            if (gelTrace != null)
            {
                gelTrace.GetComponent<Renderer>().enabled = false;
                // The replacement residue is placed at the old trace's world position after the
                // old renderer is disabled.
                WorkroomProp("CarriageGelResidue", "ConradGelResidue", gelTrace.position);
            }
            var bed = _root.Find("ConradBed/TailoredSleeperBed");
            if (bed != null) bed.localPosition = V(0,.125f,0);
            WorkroomProp("CarriageWashstand", "ConradFittedWashstand", V(-5.5f,.125f,22), 90);
            var lamp = WorkroomProp("CarriagePullChainLamp", "ConradPullChainLamp", V(-2.7f,.125f,20));
            // The reading light is attached to the placed lamp model at a local height of 2.33.
            SleeperTaskLight(lamp, "ConradReadingLight", V(0,2.33f,0), 1f, 4.3f, 125);
            var hatch = WorkroomProp("CarriageCredentialHatch", "ConradCredentialHatch",
                V(2.18f,.35f,13.8f), -90);
            // The returned label's colour is set after creation.
            RecordsLabel(hatch, "CompartmentServiceLegend", "CAR 04 / SERVICE",
                V(0, 2.46f, .158f), .74f, .067f, .18f).color = new Color(.10f,.21f,.22f);
        }

        /// <summary>
        /// Replaces the conductor's desk, scanner and display with the ticket station and club
        /// chair models. It returns first unless the key is the sleeper train and both models load.
        /// </summary>
        private void FinishConductorStation(string key)
        {
            if (key != "sleeper_train" ||
                Resources.Load<GameObject>("Atelier/CarriageTicketStation") == null ||
                Resources.Load<GameObject>("Atelier/ClubChair") == null) return;
            foreach (var retired in new[] { "ConductorTicketDesk", "TicketScanner", "TicketReplayDisplay" })
            {
                var node = _root.Find(retired);
                if (node == null) continue;
                HideRenderers(node);
                foreach (var collider in node.GetComponentsInChildren<Collider>()) collider.enabled = false;
            }
            RetireProp("ConductorChair");
            WorkroomProp("ClubChair", "NachtsternConductorChair", V(.65f,.1f,-15.05f));
            var station = WorkroomProp("CarriageTicketStation", "NachtsternTicketStation",
                V(.65f,.1f,-12.8f), 180);
            RecordsLabel(station, "TicketMachineTitle", "TICKET LOG",
                V(-.23f,1.473f,.291f), .44f, .034f, .115f);
            RecordsLabel(station, "TicketReplayStatus", "LOG / READY",
                V(-.23f,1.354f,.312f), .40f, .087f, .14f).color = new Color(.64f,.88f,.77f);
            string[] drawerLabel = { "STOCK", "RECORDS", "SPARES" };
            for (int i = 0; i < 3; i++)
                RecordsLabel(station, $"TicketDrawer_{i}", drawerLabel[i], V(-1.18f,.277f+i*.22f,.635f),
                    .186f,.03f,.105f).color = new Color(.10f,.21f,.22f);
            // A small task light on the station points straight down, without shadows.
            var taskLight = new GameObject("ConductorDeskLight");
            taskLight.transform.SetParent(station, false);
            taskLight.transform.localPosition = V(-1.34f,1.606f,-.05f);
            // Rotating 90° about x turns the spot's forward axis straight down, relative to the
            // station.
            taskLight.transform.localRotation = Quaternion.Euler(90,0,0);
            var light = taskLight.AddComponent<Light>();
            light.type = LightType.Spot; light.color = new Color(1.0f,.92f,.76f);
            light.intensity = .35f; light.range = 1.9f; light.spotAngle = 100f;
            light.innerSpotAngle = 70f; light.shadows = LightShadows.None;
        }
    }
}
