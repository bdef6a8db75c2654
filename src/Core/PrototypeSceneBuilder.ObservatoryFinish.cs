/*
 * Finishing passes for the alpine observatory scene: they hide or deactivate placeholder geometry
 * already under _root and put Atelier models (loaded from Resources), trim strips, glass, text
 * labels and lights in its place. Most passes check that the Atelier prefabs they need exist and
 * return early if one is missing. The observatory passes also return early unless the key is
 * "alpine_observatory". The cornice pass works differently: it reads the finished walls, merges
 * touching wall segments into runs, and lays one continuous moulding along each run. Label and
 * light creation go through the shared RecordsLabel and RecordsPictureLight helpers at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        void FinishPorterStore(Transform root, Transform moving)
        {
            // All three prefabs must load; if any is missing the method returns before anything is
            // hidden, so the placeholder store stays intact.
            foreach (var assetName in new[] { "CarriagePorterSlidingPanel", "CarriagePorterFixedPanel", "ConservatorRecessDesk" })
                if (Resources.Load<GameObject>("Atelier/" + assetName) == null) return;
            // The moving part keeps its transform, but only its renderers are hidden, so the
            // sliding model placed under it at its origin inherits its motion.
            HideRenderers(moving);
            AtelierModels.Place("CarriagePorterSlidingPanel", moving, "PorterSlidingFace", Vector3.zero, 180f);
            var fixedFace = AtelierModels.Place("CarriagePorterFixedPanel", root, "PorterFixedFace", V(1.57f, 0f, -0.44f), 180f);
            var badge = RecordsLabel(fixedFace, "PorterServiceLabel", "PORTER / 09",
                V(0f, 2.83f, 0.207f), 0.66f, 0.16f, 0.42f);
            badge.color = new Color(0.10f, 0.21f, 0.22f);
            // Uses the first model's walnut material for every retinted and added piece so they
            // match it. If no material named "Atelier_Walnut" is found, darkWood is kept; if
            // several match, the last one wins.
            var panelMaterial = darkWood;
            foreach (var mesh in fixedFace.GetComponentsInChildren<Renderer>())
                foreach (var material in mesh.sharedMaterials)
                    if (material.name == "Atelier_Walnut") panelMaterial = material;
            foreach (Transform child in root)
            {
                // Some placeholder parts only have their renderers hidden and stay active, while
                // others are deactivated outright.
                if (child.name == "CabinetFixedPanel" || child.name == "NookSide" || child.name == "NookBack"
                    || child.name == "RecessWorktop" || child.name == "RecessTableLeg")
                    HideRenderers(child);
                if (child.name.StartsWith("FixedPanelFlute") || child.name == "FeltTray" || child.name == "WorkMat")
                    child.gameObject.SetActive(false);
                if (child.name == "CabinetLeftPier" || child.name == "CabinetCrown" || child.name == "NookCeiling")
                    child.GetComponent<Renderer>().sharedMaterial = panelMaterial;
            }
            // Each pass of this loop mirrors one side: side -1 puts panels at x = -3.15 and -1.6,
            // and side +1 puts them at x = +3.15 and +1.6. The yaw of the side panel flips with
            // the side (-90° or +90°).
            foreach (float side in new[] { -1f, 1f })
            {
                var sidePanel = AtelierModels.Place("CarriagePorterFixedPanel", root, "PorterSidePanel_" + side,
                    V(side * 3.15f, 0f, 1.75f), side * 90f);
                sidePanel.localScale = V(1.1881188f, 1.0294118f, 1f);
                var rearPanel = AtelierModels.Place("CarriagePorterFixedPanel", root, "PorterRearPanel_" + side,
                    V(side * 1.6f, 0f, 3.55f), 0f);
                rearPanel.localScale = V(1.0561056f, 1.0294118f, 1f);
                foreach (var panel in new[] { sidePanel, rearPanel })
                {
                    var label = RecordsLabel(panel, "PorterCarriageBadge", "NACHTSTERN",
                        V(0f, 2.83f, 0.207f), 0.66f, 0.16f, 0.37f);
                    label.color = new Color(0.10f, 0.21f, 0.22f);
                }
                // The corner return is 3.5 tall and centred at y = 1.75, so it stands from the
                // floor to 3.5 at each side's x.
                Detail(root, "PorterCornerReturn_" + side, V(side * 3.15f, 1.75f, -0.235f),
                    V(0.22f, 3.5f, 0.37f), panelMaterial);
            }
            // The stile sits at the fixed face's z (-0.44), just left of the centre line, where
            // the sliding and fixed panels meet.
            Detail(root, "PorterOverlapStile", V(-0.005f, 1.70f, -0.44f), V(0.16f, 3.4f, 0.22f), panelMaterial);
            AtelierModels.Place("ConservatorRecessDesk", root, "PorterFittedWorktop", V(0.20f, 0.025f, 2.87f));
        }
        /// <summary>
        /// Accepts only opaque, axis-aligned solid wall pieces that sit directly under _root and
        /// are visible. It rejects any material whose URP "_Surface" is above 0.5 (transparent) and
        /// any transform not within 0.01° of identity rotation. It also requires height scale above
        /// 0.4, with one horizontal scale at most 0.51 (the thickness) and the other above 0.51
        /// (the length). For example, scale (4, 3, 0.3) passes as a wall running along X, while
        /// (0.4, 3, 0.4) fails as a post.
        /// </summary>
        bool ObservatoryCorniceWall(MeshRenderer renderer)
        {
            var wall = renderer.transform;
            if (wall.parent != _root || !renderer.enabled || !wall.gameObject.activeInHierarchy) return false;
            if (!wall.name.Contains("_Segment_") && !wall.name.Contains("_Header_")) return false;
            if (wall.name.Contains("Glass") || wall.name.Contains("Window")) return false;
            if (Array.Exists(renderer.sharedMaterials, material => material != null
                && material.HasProperty("_Surface") && material.GetFloat("_Surface") > 0.5f)) return false;
            var scale = wall.localScale;
            return Quaternion.Angle(wall.rotation, Quaternion.identity) < 0.01f
                && scale.y > 0.4f && ((scale.x <= 0.51f && scale.z > 0.51f) || (scale.z <= 0.51f && scale.x > 0.51f));
        }
        void FinishObservatoryCornices()
        {
            // Each wall becomes a 1D interval along its long axis. For example, a wall centred at
            // x = 2 with x scale 4 gives Start 0 and End 4, with Axis set to its z position.
            var walls = _root.GetComponentsInChildren<MeshRenderer>().Where(ObservatoryCorniceWall)
                .Select(r =>
                {
                    var center = r.transform.position;
                    var size = r.transform.localScale;
                    bool horizontal = size.z <= 0.51f;
                    // With this clip, a wall centred at y = 3 with y scale 6 gets Top = 5.2 rather
                    // than 6.
                    float top = Mathf.Min(center.y + size.y * 0.5f, 5.2f); // clip solid parapets at the roof line
                    return (AlongX: horizontal, Axis: horizontal ? center.z : center.x, Top: top,
                        Depth: horizontal ? size.z : size.x,
                        Start: (horizontal ? center.x : center.z) - (horizontal ? size.x : size.z) * 0.5f,
                        End: (horizontal ? center.x : center.z) + (horizontal ? size.x : size.z) * 0.5f);
                })
                .GroupBy(w => (w.AlongX, Mathf.RoundToInt(w.Axis * 1000f), Mathf.RoundToInt(w.Top * 1000f),
                    Mathf.RoundToInt(w.Depth * 1000f)));
            var root = SetRoot("CaelumContinuousCornices", Vector3.zero);
            foreach (var wallRun in walls)
            {
                // All members of a group share the rounded line, top and depth, so the first one
                // supplies them for every run in the group.
                var wall = wallRun.First();
                float start = 0f, end = 0f; bool open = false;
                // Sweeps the sorted intervals and merges any that overlap or have gaps up to 0.02.
                // For example, [0,2], [2.01,4] and [4.5,6] give runs [0,4] and [4.5,6].
                foreach (var segment in wallRun.OrderBy(w => w.Start))
                {
                    if (open && segment.Start > end + 0.02f)
                    {
                        CorniceRun(root, wall.AlongX, wall.Axis, wall.Top, wall.Depth, start, end);
                        open = false;
                    }
                    if (!open)
                    {
                        start = segment.Start; end = segment.End; open = true;
                    }
                    else end = Mathf.Max(end, segment.End);
                }
                // Emits the run still open after the last segment; an empty group never opens one.
                if (open) CorniceRun(root, wall.AlongX, wall.Axis, wall.Top, wall.Depth, start, end);
            }
        }
        /// <summary>
        /// Puts a moulding on both faces of the wall, centred on the run and sized to its full
        /// length. The cornice (0.16 thick) is centred 0.105 beyond the wall face, so it spans from
        /// face + 0.025 to face + 0.185. The brass inlay is 0.17 deep, centred 0.11 out, and sits
        /// just below the cornice, from top - 0.3225 to top - 0.2975.
        /// </summary>
        void CorniceRun(Transform root, bool alongX, float axis, float top, float depth, float start, float end)
        {
            foreach (float side in new[] { -1f, 1f })
            {
                float face = axis + side * (depth * 0.5f + 0.105f);
                float middle = (start + end) * 0.5f;
                float length = end - start;
                Detail(root, "ContinuousCornice", alongX ? V(middle, top - 0.20f, face)
                        : V(face, top - 0.20f, middle),
                    alongX ? V(length, 0.16f, 0.16f) : V(0.16f, 0.16f, length), couch);
                face = axis + side * (depth * 0.5f + 0.11f);
                Detail(root, "ContinuousCorniceInlay", alongX ? V(middle, top - 0.31f, face)
                        : V(face, top - 0.31f, middle),
                    alongX ? V(length, 0.025f, 0.17f) : V(0.17f, 0.025f, length), Brass);
            }
        }
        void BuildDomeTunnelCanopy(Material material)
        {
            // Inner edge of the canopy: a circle of radius 13.28 (13.28² = 176.3584) centred at x
            // = 0, z = 29, the same z where the dome enclosure is placed. At z = 19.85 this gives
            // x ≈ -9.62, and at z = 26.15 it gives x ≈ -12.97.
            Vector3 Edge(float z, float y) => V(-Mathf.Sqrt(176.3584f - (z - 29f) * (z - 29f)), y, z);
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            // Every quad gets four fresh vertices, so RecalculateNormals yields flat per-face
            // normals instead of smoothing across edges.
            void Quad(Vector3 a, Vector3 p, Vector3 q, Vector3 r)
            {
                int i = vertices.Count;
                vertices.AddRange(new[] { a, p, q, r });
                indices.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            for (int i = 0; i < 16; i++)
            {
                // The slices run from z = 19.85 and advance 6.3 / 16 per slice, with x spanning
                // from the fixed edge at −21.15 to the circular edge.
                float firstZ = 19.85f + 6.3f * i / 16f, secondZ = 19.85f + 6.3f * (i + 1) / 16f;
                // Each slice is a solid slab from y = 3.4 to 3.6. That matches the resized tunnel
                // ceiling (centre 3.5, thickness 0.2), which ends at z = 19.85, where the canopy
                // starts.
                var bottomA = V(-21.15f, 3.4f, firstZ); var bottomB = Edge(firstZ, 3.4f);
                var bottomC = Edge(secondZ, 3.4f); var bottomD = V(-21.15f, 3.4f, secondZ);
                var lift = Vector3.up * 0.20f;
                // The top quad lists its corners in reverse order from the bottom one, so the two
                // faces point opposite ways.
                Quad(bottomA, bottomB, bottomC, bottomD); Quad(bottomA + lift, bottomD + lift, bottomC + lift, bottomB + lift);
                Quad(bottomA, bottomD, bottomD + lift, bottomA + lift);
                Quad(bottomB, bottomB + lift, bottomC + lift, bottomC);
                // The end caps are added only on the first and last slices; inner slices share
                // faces with their neighbours and need none.
                if (i == 0) Quad(bottomA, bottomA + lift, bottomB + lift, bottomB);
                if (i == 15) Quad(bottomD, bottomC, bottomC + lift, bottomD + lift);
            }
            var mesh = new Mesh { name = "DomeTunnelFittedRoof" };
            mesh.SetVertices(vertices); mesh.SetTriangles(indices, 0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            var roofObject = SetRoot("DomeTunnelTurnRoof", Vector3.zero).gameObject;
            roofObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            roofObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            // The same mesh also serves as the collider, so the roof blocks movement with the
            // exact fitted shape.
            roofObject.AddComponent<MeshCollider>().sharedMesh = mesh;
        }
        void FinishObservatoryDome(string key)
        {
            if (key != "alpine_observatory") return;
            if (Resources.Load<GameObject>("Atelier/CaelumDomeDrum") == null) return;
            // The placeholder dome walls are deactivated, not destroyed, before the drum prefab
            // replaces them.
            foreach (Transform child in _root)
                if (child.name.StartsWith("DomeWall_")) child.gameObject.SetActive(false);
            var enamel = Mat(new Color(0.64f, 0.69f, 0.66f));
            var darkEnamel = Mat(new Color(0.22f, 0.43f, 0.42f));
            var tunnelCeiling = _root.Find("CalibrationTunnelCeiling");
            if (tunnelCeiling != null)
            {
                // The new size spans x -21.15 to -14.85 and z 5 to 19.85, ending exactly where the
                // curved canopy begins.
                tunnelCeiling.localPosition = V(-18.0f, 3.5f, 12.425f);
                tunnelCeiling.localScale = V(6.3f, 0.2f, 14.85f);
            }
            BuildDomeTunnelCanopy(enamel);
            // The return spans x -21.15 to -13.2, starting at the same -21.15 edge as the canopy
            // and ceiling.
            Box("DomeTunnelNorthReturn", V(-17.175f, 1.75f, 26.0f), V(7.95f, 3.3f, 0.3f), enamel, true);
            var turnJoinery = SetRoot("DomeTunnelReturnJoinery", V(-17.175f, 0.1f, 25.82f), 0f);
            Detail(turnJoinery, "EnamelDado", V(0, 0.63f, 0), V(7.95f, 1.26f, 0.08f), darkEnamel);
            Detail(turnJoinery, "BrassDadoRule", V(0, 1.25f, -0.05f), V(7.95f, 0.04f, 0.025f), Brass);
            Detail(turnJoinery, "CreamCornice", V(0, 3.18f, -0.025f), V(7.95f, 0.16f, 0.12f), enamel);
            var enclosure = WorkroomProp("CaelumDomeDrum", "CaelumDomeEnclosure", V(0.0f, 0.1f, 29.0f));
            var clearGlass = Mat(new Color(0.43f, 0.66f, 0.71f, 0.15f));
            MakeTransparent(clearGlass); clearGlass.SetFloat("_Smoothness", 0.68f);
            // Includes inactive children. The material array is copied, edited and assigned back,
            // because editing the array returned by sharedMaterials does not change the renderer.
            foreach (var mesh in enclosure.GetComponentsInChildren<MeshRenderer>(true))
            {
                var materials = mesh.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                    if (materials[i] != null && materials[i].name.Contains("OpticalGlass")) materials[i] = clearGlass;
                mesh.sharedMaterials = materials;
            }
        }
        void FinishObservatoryGallery(string key)
        {
            if (key != "alpine_observatory") return;
            // Both bay prefabs must load. The three sub-passes below reuse them and the glass
            // material made here, so none of them run if a prefab is missing.
            foreach (var assetName in new[] { "CaelumGalleryWindowBay", "CaelumGalleryRoofBay" })
                if (Resources.Load<GameObject>("Atelier/" + assetName) == null) return;
            var clearGlass = Mat(new Color(0.43f, 0.66f, 0.71f, 0.13f));
            MakeTransparent(clearGlass); clearGlass.SetFloat("_Smoothness", 0.68f);
            FinishControlRoomNorth(clearGlass);
            FinishGeneratorLink(clearGlass);
            FinishWeatherBridge(clearGlass);
            for (int bay = 0; bay < 3; bay++)
            {
                // Three bays of 3.6667 each are centred at z ≈ -40.17, -36.5 and -32.83, filling z
                // -42 to -31.
                float z = -42f + 3.6666667f * (bay + 0.5f);
                foreach (int side in new[] { -1, 1 })
                {
                    var wall = WorkroomProp("CaelumGalleryWindowBay", "CaelumArrivalWindow_" + side + "_" + bay,
                        V(side * 2.9f, 0.1f, z), side == -1 ? 90 : -90);
                    // The glass casts no shadows, so the window bays do not block light.
                    Detail(wall, "ArrivalGalleryGlass", V(0, 3.015f, 0f), V(3.31f, 3.64f, 0.012f), clearGlass)
                        .GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                }
                WorkroomProp("CaelumGalleryRoofBay", "CaelumArrivalRoof_" + bay, V(0f, 5.24f, z));
                var light = SetRoot("CaelumArrivalCeilingLight_" + bay, V(0f, 5.08f, z));
                Detail(light, "EnamelMount", Vector3.zero, V(1.15f, 0.15f, 0.42f), Mat(new Color(0.18f, 0.32f, 0.31f)));
                Detail(light, "OpalLens", V(0f, -0.085f, 0f), V(0.99f, 0.04f, 0.31f), Glow(new Color(0.72f, 0.69f, 0.54f)));
                var lightObject = new GameObject("ArrivalGalleryPool");
                lightObject.transform.SetParent(light, false);
                lightObject.transform.localPosition = V(0f, -0.12f, 0f);
                // Euler(90, 0, 0) turns the spot's forward axis straight down onto the gallery
                // floor.
                lightObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                var spot = lightObject.AddComponent<Light>();
                spot.type = LightType.Spot; spot.color = new Color(1f, 0.94f, 0.83f); spot.intensity = 5f;
                spot.range = 7f; spot.spotAngle = 110f; spot.innerSpotAngle = 80f; spot.shadows = LightShadows.None;
            }
        }
        void FinishControlRoomNorth(Material glass)
        {
            var enamel = Mat(new Color(0.64f, 0.69f, 0.66f));
            var creamEnamel = Mat(new Color(0.74f, 0.76f, 0.7f));
            for (int bay = 0; bay < 3; bay++)
            {
                var wall = WorkroomProp("CaelumGalleryWindowBay", "CaelumControlNorthWindow_" + bay,
                    V(5f + 3.3333333f * (bay + 0.5f), 0.1f, BEAM), 180f);
                wall.localScale = V(0.90909094f, 1.0524272f, 1f);
                Detail(wall, "InsulatedUpperPanel", V(0f, 2.46f, 0f), V(3.31f, 2.56f, 0.16f), enamel);
                Detail(wall, "ClerestorySill", V(0f, 3.74f, 0f), V(3.34f, 0.1f, 0.32f), creamEnamel);
                Detail(wall, "ControlNorthGlass", V(0f, 4.29f, 0f), V(3.31f, 1.1f, 0.012f), glass)
                    .GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
            }
            var joinery = SetRoot("CaelumControlNorthJoinery", Vector3.zero);
            var darkEnamel = Mat(new Color(0.18f, 0.32f, 0.31f));
            var warmEnamel = Mat(new Color(0.74f, 0.76f, 0.7f));
            Detail(joinery, "CeilingJunction", V(10f, 5.49f, 15.91f), V(10.12f, 0.24f, 0.38f), warmEnamel);
            Detail(joinery, "CorniceBrassRule", V(10f, 5.335f, 15.745f), V(9.96f, 0.028f, 0.045f), Brass);
            foreach (float x in new[] { 5f, 15f })
                Detail(joinery, "CornerReturn", V(x, 2.79f, 15.91f), V(0.22f, 5.38f, 0.42f), darkEnamel);
        }
        void FinishGeneratorLink(Material glass)
        {
            for (int bay = 0; bay < 4; bay++)
            {
                // Four bays of 4 are centred at x = -29, -25, -21 and -17, spanning -31 to -15.
                // The scale 1.0909 equals 4 / 3.6667.
                float x = -31f + 4f * (bay + 0.5f);
                foreach (int side in new[] { -1, 1 })
                {
                    var wall = WorkroomProp("CaelumGalleryWindowBay", "CaelumGeneratorWindow_" + side + "_" + bay,
                        V(x, 0.1f, -23f + side * 2.9f), side == -1 ? 0 : 180);
                    wall.localScale = V(1.0909091f, 1f, 1f);
                    Detail(wall, "GeneratorGalleryGlass", V(0, 3.015f, 0f), V(3.31f, 3.64f, 0.012f), glass)
                        .GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                }
                // This gallery runs along X, so the roof bay is turned 90° and stretched along its
                // own z axis. The light mount and lens below swap their x and z sizes for the same
                // reason.
                WorkroomProp("CaelumGalleryRoofBay", "CaelumGeneratorRoof_" + bay, V(x, 5.24f, -23f), 90f)
                    .localScale = V(1f, 1f, 1.0909091f);
                var light = SetRoot("CaelumGeneratorCeilingLight_" + bay, V(x, 5.08f, -23f));
                Detail(light, "EnamelMount", Vector3.zero, V(0.42f, 0.15f, 1.15f), Mat(new Color(0.18f, 0.32f, 0.31f)));
                Detail(light, "OpalLens", V(0f, -0.085f, 0f), V(0.31f, 0.04f, 0.99f), Glow(new Color(0.72f, 0.69f, 0.54f)));
                var lightObject = new GameObject("GeneratorGalleryPool");
                lightObject.transform.SetParent(light, false);
                lightObject.transform.localPosition = V(0f, -0.12f, 0f);
                lightObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                var spot = lightObject.AddComponent<Light>();
                spot.type = LightType.Spot; spot.color = new Color(1f, 0.94f, 0.83f); spot.intensity = 5f;
                spot.range = 7f; spot.spotAngle = 110f; spot.innerSpotAngle = 80f; spot.shadows = LightShadows.None;
            }
        }
        void FinishObservatoryRecords(string key)
        {
            if (key != "alpine_observatory") return;
            // The archive light is retinted before the prefab check, so this change applies even
            // when the return below skips the rest.
            var archiveLight = _root.Find("ArchivePractical")?.GetComponent<Light>();
            if (archiveLight != null) { archiveLight.color = new Color(0.90f, 0.94f, 1f); archiveLight.intensity = 8f; }
            foreach (var name in new[] { "CaelumRecordsPanel", "CaelumPlateCollectionPanel", "CaelumPlateCase" })
                if (Resources.Load<GameObject>("Atelier/" + name) == null) return;

            var firstShelf = _root.Find("PlateArchiveShelf_1");
            if (firstShelf != null) firstShelf.SetPositionAndRotation(V(18.1f, 0f, 7.32f), Quaternion.identity);
            var otherShelf = _root.Find("PlateArchiveShelf_2");
            if (otherShelf != null) otherShelf.SetPositionAndRotation(V(31.2f, 0f, 11.4f), Quaternion.Euler(0f, -90f, 0f));
            var records = WorkroomProp("CaelumRecordsPanel", "CaelumRecordsDisplay", V(28f, 1.8f, 6.68f), 180f);
            RecordsLabel(records, "RecordsTitle", "OBSERVATORY RECORDS", V(0f, 1.64f, 0.116f), 2.75f, 0.24f, 0.95f);
            var recordLabels = new[] { "CHARTERS", "CORRESPONDENCE", "REGISTERS" };
            for (int i = 0; i < recordLabels.Length; i++)
                RecordsLabel(records, "RecordCategory_" + i, recordLabels[i], V(-0.97f + i * 0.97f, 0.19f, 0.122f), 0.75f, 0.12f, 0.32f);
            var plates = WorkroomProp("CaelumPlateCollectionPanel", "CaelumPlateCollection", V(28.5f, 1.8f, 7.32f));
            RecordsLabel(plates, "PlateTitle", "PHOTOGRAPHIC PLATES", V(0f, 1.64f, 0.116f), 3.1f, 0.24f, 1.05f);
            var plateLabels = new[] { "STAR FIELDS", "SPECTRA", "LUNAR STUDIES" };
            for (int i = 0; i < plateLabels.Length; i++)
                RecordsLabel(plates, "PlateSubject_" + i, plateLabels[i], V(-1.07f + i * 1.07f, 0.24f, 0.122f), 0.89f, 0.13f, 0.40f);
            RecordsPictureLight("RecordsDisplay", V(28f, 4.05f, 6.68f), 180f);
            var benchFixture = _root.Find("CaelumTaskFixture_PlateBench");
            if (benchFixture != null)
            {
                benchFixture.position = V(28.5f, 4.10f, 7.32f);
                var benchLight = benchFixture.GetComponentInChildren<Light>();
                benchLight.transform.localRotation = Quaternion.LookRotation(V(0f, -1f, -0.14f));
                benchLight.intensity = 6f; benchLight.range = 5f; benchLight.spotAngle = 95f;
                benchLight.innerSpotAngle = 65f; benchLight.shadows = LightShadows.None;
            }
            for (int shelf = 0; shelf < 4; shelf++)
            {
                // Shelves that do not exist are skipped. The fixture and its lights are only added
                // when Place returns a transform.
                var shelfRoot = _root.Find("PlateArchiveShelf_" + shelf);
                if (shelfRoot == null) continue;
                var fixture = AtelierModels.Place("CaelumArchivePictureLight", shelfRoot,
                    "CaelumArchiveFixture_" + shelf, V(0f, 3.57f, 0.35f));
                if (fixture != null)
                    foreach (float offset in new[] { -0.7f, 0.7f })
                    {
                        // Two spots are set 0.7 either side of the fixture centre and aimed almost
                        // straight down onto the shelf face.
                        var bar = new GameObject("CaelumArchiveShelfLight_" + shelf).AddComponent<Light>();
                        bar.transform.SetParent(fixture, false);
                        bar.transform.localPosition = V(offset, 0.255f, 0.65f);
                        bar.transform.localRotation = Quaternion.LookRotation(V(0f, -1f, -0.05f));
                        bar.type = LightType.Spot; bar.color = new Color(1f, 0.94f, 0.83f); bar.intensity = 0.4f;
                        bar.range = 3.9f; bar.spotAngle = 130f; bar.innerSpotAngle = 105f;
                        bar.shadows = LightShadows.None;
                    }
                // The results are copied to an array with ToArray before the objects are
                // deactivated.
                foreach (var old in shelfRoot.GetComponentsInChildren<Transform>().Where(t =>
                    t.name == "PhotographicPlateBox" || t.name == "ArchiveLabel").ToArray())
                    old.gameObject.SetActive(false);
                // The bank letter comes from the shelf index: shelf 0 gives "A", shelf 1 gives
                // "B", and so on.
                string bank = ((char)('A' + shelf)).ToString();
                RecordsLabel(shelfRoot, "CatalogueBank_" + bank, bank, V(0f, 3.49f, 0.889f), 0.35f, 0.065f, 0.36f);
                for (int tier = 0; tier < 4; tier++)
                    for (int slot = 0; slot < 4; slot++)
                    {
                        // The code combines the bank letter with a 1 to 16 index across a 4×4
                        // grid, padded to two digits. For example, shelf 1, tier 2, slot 3 gives
                        // "B" + (8 + 3 + 1) = "B12". Cases step 0.8 across and 0.85 up.
                        string code = bank + (tier * 4 + slot + 1).ToString("00");
                        var cell = AtelierModels.Place("CaelumPlateCase", shelfRoot, "CaelumPlateCase_" + code,
                            V(-1.22f + slot * 0.8f, 0.36f + tier * 0.85f, 0.36f));
                        RecordsLabel(cell, "CatalogueCode", code, V(0f, 0.278f, 0.363f), 0.285f, 0.08f, 0.24f).color =
                            new Color(0.12f, 0.20f, 0.20f);
                    }
            }
        }
        /// <summary>
        /// Creates a single-line TextMeshPro label under the parent, turned 180° about Y and
        /// centred in a width × height box. Its default text colour is cream; callers that want
        /// another colour set it on the returned label.
        /// </summary>
        TMPro.TextMeshPro RecordsLabel(Transform parent, string name, string value,
            Vector3 position, float width, float height, float size)
        {
            var label = new GameObject(name).AddComponent<TMPro.TextMeshPro>();
            label.transform.SetParent(parent, false);
            label.transform.localPosition = position;
            label.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            label.rectTransform.sizeDelta = new Vector2(width, height);
            label.text = value;
            label.fontSize = size;
            label.alignment = TMPro.TextAlignmentOptions.Center;
            label.color = new Color(0.94f, 0.89f, 0.75f);
            label.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            return label;
        }
        /// <summary>
        /// Finds the fixture by the name "CaelumTaskFixture_" + name directly under _root. If
        /// nothing by that name exists, the shadow change is skipped.
        /// </summary>
        void RecordsPictureLight(string name, Vector3 position, float yaw)
        {
            ScienceTaskLight(name, position, yaw, 2.7f, true);
            var fixtureRoot = _root.Find("CaelumTaskFixture_" + name);
            if (fixtureRoot != null)
                fixtureRoot.GetComponentInChildren<Light>().shadows = LightShadows.None;
        }
    }
}
