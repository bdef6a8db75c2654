using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Builds the page from flat boxes under a "TornPage" anchor, puts the collider on the
        /// page, and puts EnvironmentInteractable and TornManifestDiscovery on the root, with the
        /// focus and approach anchors as children of the root.
        /// </summary>
        void BuildTornManifestDiscovery()
        {
            Transform root = this.SetRoot("TornManifestDiscovery", this.V(10.15f, -6.885f, -30.3f), -16f);
            Transform page = this.Anchor(root, "TornPage", Vector3.zero);
            Material paper = this.Mat(new Color(0.9f, 0.83f, 0.65f));
            Material ink = this.Mat(new Color(0.2f, 0.24f, 0.23f));
            this.Detail(page, "ManifestPaper", this.V(0f, 0.012f, 0.05f), this.V(0.66f, 0.018f, 0.74f), paper);
            for (int i = 0; i < 8; i++)
            {
                // Depth cycles through 0.13, 0.07 and 0.1 by i % 3, so the eight strips get 0.13,
                // 0.07, 0.1, 0.13, 0.07, 0.1, 0.13, 0.07 and form a ragged edge.
                float depth = i % 3 == 0 ? 0.13f : i % 3 == 1 ? 0.07f : 0.1f;
                // Eight strips 0.0825 wide span 0.66, the sheet's width; the first centre is -0.33
                // + 0.04125. Centring at -0.32 - depth/2 makes each strip start at the sheet's
                // near edge (0.05 - 0.37 = -0.32) and hang out by its depth.
                this.Detail(page, "TornEdge", this.V(-0.28875f + i * 0.0825f, 0.012f, -0.32f - depth * 0.5f), this.V(0.0825f, 0.018f, depth), paper);
            }
            this.Detail(page, "ManifestHeading", this.V(-0.05f, 0.023f, 0.3f), this.V(0.4f, 0.003f, 0.032f), ink);
            // Six ruled lines at 0.075 spacing, alternating 0.48 and 0.35 wide, from z 0.2 down to
            // -0.175.
            for (int i = 0; i < 6; i++) this.Detail(page, "CargoEntry", this.V(-0.02f, 0.023f, 0.2f - i * 0.075f), this.V(i % 2 == 0 ? 0.48f : 0.35f, 0.003f, 0.012f), ink);
            this.Detail(page, "Fold", this.V(0.06f, 0.024f, 0.02f), this.V(0.008f, 0.003f, 0.72f), this.Mat(new Color(0.77f, 0.69f, 0.53f)));
            var collider = page.gameObject.AddComponent<BoxCollider>();
            collider.center = this.V(0f, 0.012f, 0f);
            // The collider spans z ±0.43, which roughly covers the sheet (-0.32 to 0.42) and the
            // torn strips below it (down to -0.45).
            collider.size = this.V(0.66f, 0.018f, 0.86f);
            var interactable = root.gameObject.AddComponent<EnvironmentInteractable>();
            interactable.Configure("yacht/torn-manifest", "torn page", "A torn cargo manifest lies on the floor behind the engine.", this.Anchor(root, "Focus", this.V(0f, 0.1f, 0f)), this.Anchor(root, "Approach", this.V(1.35f, 1.2f, 0f)), null, default(Vector3), "Open");
            this.InteractionCue(interactable, root, this.V(0f, 0.35f, 0f));
            root.gameObject.AddComponent<TornManifestDiscovery>().Configure(interactable, page.gameObject);
            // Passing true includes inactive descendants, so the static flag is cleared on the
            // root and every object under it.
            foreach (Transform child in root.GetComponentsInChildren<Transform>(true)) child.gameObject.isStatic = false;
        }
        /// <summary>
        /// Lays four glazed bays 4.25 wide along x from SUN, each with two side walls, a roof
        /// module and a downlight. It then builds the curved vestibule roof, the cheek walls and
        /// joinery on both sides, the portal trim, and a roof collar.
        /// </summary>
        void FinishWeatherBridge(Material glass)
        {
            float z = 24f;
            Material ceilingEnamel = this.Mat(new Color(0.22f, 0.43f, 0.42f));
            Material darkReturn = this.Mat(new Color(0.64f, 0.69f, 0.66f));
            for (int bay = 0; bay < 4; bay++)
            {
                // Bay centres sit at half-bay offsets: bay 0 at SUN + 2.125, bay 3 at SUN +
                // 14.875, so the four bays fill SUN to SUN + 17.
                float bayX = SUN + 4.25f * (bay + 0.5f);
                foreach (int side in new[] { -1, 1 })
                {
                    // Walls sit 2.9 either side of z = 24. Yaw 0 or 180 turns the two walls of a
                    // bay to mirror each other.
                    var wall = this.WorkroomProp("CaelumGalleryWindowBay", "CaelumWeatherWindow_" + side + "_" + bay, this.V(bayX, 0.1f, z + side * 2.9f), side == -1 ? 0f : 180f);
                    // Widens each wall module along local x by the same factor the roof applies on
                    // local z; after the roof's 90° yaw both scale the same world axis.
                    wall.localScale = this.V(1.1590909f, 1f, 1f);
                    var pane = this.Detail(wall, "WeatherBridgeGlass", this.V(0f, 3.015f, 0f), this.V(3.31f, 3.64f, 0.012f), glass);
                    // The glass is a solid box, so shadow casting is turned off to keep it from
                    // shading the gallery.
                    pane.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                }
                var roof = this.WorkroomProp("CaelumGalleryRoofBay", "CaelumWeatherRoof_" + bay, this.V(bayX, 5.24f, z), 90f);
                roof.localScale = this.V(1f, 1f, 1.1590909f);
                // The fixture hangs at 5.08, just below the roof modules placed at 5.24.
                var fixture = this.SetRoot("CaelumWeatherCeilingLight_" + bay, this.V(bayX, 5.08f, z), 0f);
                this.Detail(fixture, "EnamelMount", Vector3.zero, this.V(0.42f, 0.15f, 1.15f), ceilingEnamel);
                this.Detail(fixture, "OpalLens", this.V(0f, -0.085f, 0f), this.V(0.31f, 0.04f, 0.99f), this.Glow(new Color(0.72f, 0.69f, 0.54f)));
                // Euler(90, 0, 0) turns the spot light's forward axis from +z to straight down.
                var pool = new GameObject("WeatherBridgePool"); pool.transform.SetParent(fixture, false); pool.transform.localPosition = this.V(0f, -0.12f, 0f); pool.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                // A wide 110° cone without shadows gives each bay a soft pool of light without the
                // cost of shadow maps.
                var light = pool.AddComponent<Light>(); light.type = LightType.Spot; light.color = new Color(1f, 0.94f, 0.83f); light.intensity = 5f; light.range = 7f; light.spotAngle = 110f; light.innerSpotAngle = 80f; light.shadows = LightShadows.None;
            }
            this.BuildWeatherVestibuleRoof(darkReturn);
            foreach (int side in new[] { -1, 1 })
            {
                float returnZ = z + side * 2.9f;
                // Solves the circle x² + (z − 29)² = 13.28² for x at the wall line. For side -1,
                // returnZ = 21.1 and dz = -7.9, so x = √(176.3584 − 62.41) ≈ 10.67. For side +1, z
                // = 26.9 gives x ≈ 13.11.
                float outerCurveX = Mathf.Sqrt(176.3584f - (returnZ - 29f) * (returnZ - 29f));
                float childX = outerCurveX - 0.12f;
                // The cheek starts 0.12 inside the curve and runs to x = 14.1. For side -1 that is
                // from about 10.55, so it is about 3.55 wide and centred near 12.33.
                float childWidth = 14.1f - childX;
                float childCentreX = (14.1f + childX) * 0.5f;
                this.Box("WeatherVestibuleCheek_" + side, this.V(childCentreX, 1.85f, returnZ), this.V(childWidth, 3.5f, 0.28f), darkReturn, true);
                // Offsetting by -side * 0.16 moves the joinery toward z = 24, onto the room-facing
                // side of each cheek.
                var joinery = this.SetRoot("WeatherVestibuleJoinery_" + side, this.V(childCentreX, 0.1f, returnZ - side * 0.16f), 0f);
                this.Detail(joinery, "EnamelDado", this.V(0f, 0.54f, 0f), this.V(childWidth, 1.08f, 0.055f), ceilingEnamel);
                this.Detail(joinery, "CreamSill", this.V(0f, 1.13f, 0f), this.V(childWidth, 0.1f, 0.15f), darkReturn);
                // The brass rule moves a further 0.08 toward the room. The root's yaw is 0, so
                // local z is world z.
                this.Detail(joinery, "BrassRule", this.V(0f, 1.195f, -side * 0.08f), this.V(childWidth, 0.028f, 0.028f), Brass);
                this.Detail(joinery, "Cornice", this.V(0f, 3.38f, 0f), this.V(childWidth, 0.12f, 0.15f), ceilingEnamel);
            }
            // Close the upper return.
            this.Box("WeatherVestibuleUpperReturn", this.V(14.04f, 4.425f, z), this.V(0.24f, 1.65f, 6.08f), ceilingEnamel, true);
            // The trim sits at x = 14.18, just past the cheek ends at 14.1 and the roof's straight
            // edge at 14.16.
            var portalTrim = this.SetRoot("WeatherVestibulePortalTrim", this.V(14.18f, 3.6f, z), 0f);
            this.Detail(portalTrim, "CreamLintel", this.V(0.025f, 0.09f, 0f), this.V(0.1f, 0.18f, 5.8f), darkReturn);
            this.Detail(portalTrim, "BrassLintelRule", this.V(0.085f, 0.19f, 0f), this.V(0.026f, 0.032f, 5.65f), Brass);
            this.Detail(portalTrim, "UpperCreamField", this.V(0.005f, 0.85f, 0f), this.V(0.035f, 1.03f, 5.35f), darkReturn);
            // Reveals centred 1.65 below the trim and 3.3 tall run from y 0.3 up to the trim at
            // 3.6, at z ±2.77.
            foreach (float side in new[] { -1f, 1f }) this.Detail(portalTrim, "SideReveal", this.V(0.025f, -1.65f, side * 2.77f), this.V(0.1f, 3.3f, 0.11f), ceilingEnamel);
            // Solid vertical collar: the external roof cannot foreshorten into a void.
            this.Box("WeatherStationRoofCollar", this.V(30.96f, 5.17f, z), this.V(0.24f, 0.22f, 6.2f), ceilingEnamel, true);
        }

        /// <summary>
        /// Builds one mesh for a 0.2 thick slab, from the curved edge to the straight line x =
        /// 14.16, across z 20.96 to 27.04 at height 3.545. The same mesh serves as the rendered
        /// mesh and the MeshCollider.
        /// </summary>
        void BuildWeatherVestibuleRoof(Material material)
        {
            float returnZ = 24f;
            float outerRadius = 13.28f;
            Vector3 Edge(float z, float y)
            {
                // Over this z range |z − 29| is at most 8.04, below the radius, so the square root
                // always stays real.
                float half = Mathf.Sqrt(outerRadius * outerRadius - (z - 29f) * (z - 29f));
                return this.V(half, y, z);
            }

            var vertices = new List<Vector3>();
            var indices = new List<int>();
            // Each quad adds four vertices of its own, so RecalculateNormals gives flat normals
            // per face and hard edges. The order a-b-c, a-c-d sets the facing, which is why the
            // top and bottom quads list their corners in opposite orders.
            void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                int first = vertices.Count;
                vertices.AddRange(new[] { a, b, c, d });
                indices.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }
            const int Segments = 20;
            const float Rise = 0.2f;
            for (int i = 0; i < Segments; i++)
            {
                // Each slice is 6.08 / 20 = 0.304 deep. Slice 0 runs from 20.96 to 21.264, and
                // slice 19 ends at 27.04.
                float z0 = returnZ - 3.04f + 6.08f * i / Segments;
                float z1 = returnZ - 3.04f + 6.08f * (i + 1) / Segments;
                Vector3 outer0 = Edge(z0, 3.545f), inner0 = this.V(14.16f, 3.545f, z0), inner1 = this.V(14.16f, 3.545f, z1), outer1 = Edge(z1, 3.545f);
                Vector3 lift = Vector3.up * Rise;
                // Per slice come the bottom, the top (lifted 0.2), the curved outer side and the
                // straight inner side. Caps close the slab only at the first and last slice.
                Quad(outer0, inner0, inner1, outer1);
                Quad(outer0 + lift, outer1 + lift, inner1 + lift, inner0 + lift);
                Quad(outer0, outer1, outer1 + lift, outer0 + lift);
                Quad(inner0, inner0 + lift, inner1 + lift, inner1);
                if (i == 0) Quad(outer0, outer0 + lift, inner0 + lift, inner0);
                if (i == Segments - 1) Quad(outer1, inner1, inner1 + lift, outer1 + lift);
            }
            var mesh = new Mesh { name = "WeatherVestibuleFittedRoof" };
            mesh.SetVertices(vertices);
            // At most 82 quads give 328 vertices, far below the 16-bit index limit.
            mesh.SetTriangles(indices, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // The root sits at zero position and zero yaw, so the vertex coordinates are used
            // directly as its local coordinates.
            var root = this.SetRoot("WeatherVestibuleRoof", Vector3.zero, 0f).gameObject;
            root.AddComponent<MeshFilter>().sharedMesh = mesh;
            root.AddComponent<MeshRenderer>().sharedMaterial = material;
            root.AddComponent<MeshCollider>().sharedMesh = mesh;
        }
        /// <summary>
        /// Acts only for "yacht" and "desert_excavation"; the desert site gets a single privacy
        /// screen. The yacht pass rebuilds the fitness surfaces, hides the old primitive pieces and
        /// places the Atelier replacements.
        /// </summary>
        void FinishWellnessRooms(string key)
        {
            if (key != "yacht" && key != "desert_excavation") return;
            // Remove the primitive shell only after every replacement is available.
            string[] required = {
                "WellnessTreadmill",
                "ExerciseBench", "DumbbellRack", "SpaTreatmentTable", "SlipperBath", "TowelCabinet", "LinenPrivacyScreen"
            };
            // One missing model ends the method before anything is hidden or placed.
            foreach (var asset in required)
                if (Resources.Load<GameObject>("Atelier/" + asset) == null) return;
            if (key == "yacht")
            {
                FinishFitnessSurfaces();
                string[] obsolete = { "Tread_0", "Tread_1", "TreadCon_0", "TreadCon_1", "FitnessTreadmill", "GymBench1", "GymBench2", "GymBench1_Support", "GymBench2_Support", "GymRack", "FreeWeightRack", "SpaTable_0", "SpaTable_1", "SpaTableB_0", "SpaTableB_1", "SpaTreatmentLinen", "SpaTub", "SpaWater", "SpaShelf" };
                // Enumerating a Transform gives only its direct children, so only immediate
                // children of _root whose names match exactly are deactivated, not destroyed.
                foreach (Transform child in this._root) if (Array.IndexOf(obsolete, child.name) >= 0) child.gameObject.SetActive(false);
                var fitnessMat = this.Mat(new Color(0.105f, 0.16f, 0.17f));
                for (int i = 0; i < 2; i++)
                {
                    // The two treadmills sit at x -5 and -7. Each floor mat is 0.001 below the
                    // model base, so it stays under the feet.
                    this.WorkroomProp("WellnessTreadmill", "AureliaTreadmill_" + i, this.V(-5 - i * 2, 7.12f, LD_H), 0f);
                    this.Detail(this._root, "ExerciseFloorMat", this.V(-5 - i * 2, 7.119f, LD_H), this.V(1.55f, 0.018f, 3.15f), fitnessMat);
                    this.WorkroomProp("ExerciseBench", "AureliaExerciseBench_" + i, this.V(-9.5f, 7.12f, 8 + i * 3), 0f);
                    this.WorkroomProp("SpaTreatmentTable", "AureliaSpaTable_" + i, this.V(7 + i * 3, 7.12f, 6f), 0f);
                }
                this.WorkroomProp("DumbbellRack", "AureliaDumbbellRack", this.V(-11.35f, 7.12f, SUN), 90f);
                this.WorkroomProp("TowelCabinet", "AureliaFitnessTowels", this.V(-4.4f, 7.12f, 17.4f), 180f);
                // Service wash niche stays beyond the final starboard cabin.
                this.WorkroomProp("SlipperBath", "AureliaSlipperBath", this.V(9f, 7.14f, 15f), 0f);
                this.WorkroomProp("TowelCabinet", "AureliaSpaTowels", this.V(11.3f, 7.12f, 4f), -90f);
                this.WorkroomProp("LinenPrivacyScreen", "AureliaSpaPrivacy", this.V(4.7f, 7.12f, 6f), 90f);
                // Wooden duckboards run from the ceiling port to the slipper bath.
                var woodWalk = this.Mat(new Color(0.33f, 0.25f, 0.17f));
                // Thirteen boards 0.29 deep on a 0.32 pitch leave 0.03 gaps and run from z 13.02
                // to 16.86.
                for (int i = 0; i < 13; i++) this.Detail(this._root, "SpaBathDuckboard", this.V(9f, 7.124f, 13.02f + i * 0.32f), this.V(3.2f, 0.026f, 0.29f), woodWalk);
                this.WorkroomProp("ClubChair", "SpaRestingChair", this.V(4.1f, 7.12f, 15.2f), 90f);
                this.WorkroomProp("PleatedLamp", "SpaReadingLamp", this.V(3.1f, 7.12f, 16.7f), 0f);
                // The glow is placed by world position after parenting, 1.78 above the lamp's base
                // position.
                var reading = new GameObject("SpaReadingGlow"); reading.transform.SetParent(this._root, false); reading.transform.position = this.V(3.1f, 8.9f, 16.7f);
                var light = reading.AddComponent<Light>(); light.type = LightType.Point; light.color = new Color(1f, 0.89f, 0.73f); light.intensity = 0.6f; light.range = LD_H; light.shadows = LightShadows.None;
                // The medical screen sits on the lower deck (y -6.89), unlike the other props here
                // at 7.12.
                this.WorkroomProp("LinenPrivacyScreen", "AureliaMedicalPrivacy", this.V(-11.4f, -6.89f, 20f), 0f);
            }
            else
            {
                this.WorkroomProp("LinenPrivacyScreen", "FieldTreatmentPrivacy", this.V(14.2f, 0.1f, -29.4f), 0f);
            }
        }
        /// <summary>
        /// Retires the old mirror and builds a framed mirror with a RoomMirror quad. It also scores
        /// the fitness floor with joints and adds a downward spot light over the equipment.
        /// </summary>
        void FinishFitnessSurfaces()
        {
            RetireProp("GymMirror");

            // Notched brass receiver: the thick fitted frame hides its adjoining
            // walls, ceilings and flooring. Its shallow brass rim is inset behind
            // the silvered plane rather than crossing that plane.
            var frame = SetRoot("FitnessMirrorFrame", V(-8.35f, 8.85f, 17.73f), 0f);
            var backing = Mat(new Color(0.17f, 0.105f, 0.065f));
            Detail(frame, "MirrorBacking", Vector3.zero, V(5.7f, 2.54f, 0.12f), backing);
            // Stile inner edges sit at ±2.7225 and rail inner edges at ±1.1225, just outside the
            // quad's extents of ±2.72 and ±1.12, so the rim frames the glass without overlapping
            // it.
            foreach (float x in new[] { -2.77f, 2.77f })
                Detail(frame, "BrassMirrorStile", V(x, 0, -.08f), V(0.095f, 2.43f, 0.1f), Brass);
            foreach (float y in new[] { -1.17f, 1.17f })
                Detail(frame, "BrassMirrorRail", V(0f, y, -.08f), V(5.6f, 0.095f, 0.1f), Brass);
            var mirrorObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
            mirrorObject.name = "FitnessSilveredMirror";
            mirrorObject.transform.SetParent(frame, false);
            // At local z -0.1 the quad sits in front of the backing, whose front face is at -0.06.
            mirrorObject.transform.localPosition = V(0, 0, -.1f);
            mirrorObject.transform.localScale = V(5.44f, 2.24f, 1f);
            // The quad's collider is removed so the mirror surface has no physics collider.
            UnityEngine.Object.Destroy(mirrorObject.GetComponent<Collider>());
            var mirror = mirrorObject.AddComponent<RoomMirror>();
            string[] glassKeys = { "SS_Ceil_W", "SS_Ceil_E", "SS_Ceil_MidBow", "SS_Ceil_MidStern", "SunD_W", "SunD_E", "SunD_MidBow", "SunD_MidStern", "Gym_Floor", "UD_Floor_W", "UD_Floor_E", "UD_Floor_MidBow", "UD_Floor_MidStern" };
            var glass = new BoxCollider[glassKeys.Length];
            // The array keeps one slot per key in order. A name not found under _root leaves a
            // null entry instead of shortening the array.
            for (int i = 0; i < glass.Length; i++) glass[i] = _root.Find(glassKeys[i])?.GetComponent<BoxCollider>();
            mirror.SetOpaqueOccluders(glass);
            // Distinguish the fitness deck from the glass spa/workroom module.
            var joint = Mat(new Color(0.15f, 0.18f, 0.19f));
            // Seven joints run along z at x -10.75 to -3.25, on a 1.25 pitch, at 7.114, just above
            // the floor level used for props.
            for (int i = 1; i < 8; i++) Detail(_root, "FitnessFloorJoint", V(-12f + i * 1.25f, 7.114f, 10f), V(0.016f, 0.004f, 15.75f), joint);
            // Twelve cross joints run along x, at z 3.25 to 17.0.
            for (int i = 1; i < 13; i++) Detail(_root, "FitnessFloorJoint", V(-7f, 7.114f, 2f + i * 1.25f), V(9.75f, 0.004f, 0.016f), joint);
            // Front fill for readable silhouettes without a global workout wash.
            var wash = new GameObject("FitnessEquipmentWash"); wash.transform.SetParent(_root, false); wash.transform.position = V(-8.5f, 11.5f, 8.5f); wash.transform.rotation = Quaternion.Euler(90, 0, 0);
            var washLight = wash.AddComponent<Light>(); washLight.type = LightType.Spot; washLight.color = new Color(.88f, .94f, 1f); washLight.intensity = 3.2f; washLight.range = 8f; washLight.spotAngle = 110f; washLight.innerSpotAngle = 80f; washLight.shadows = LightShadows.Soft; washLight.shadowBias = .025f; washLight.shadowNormalBias = .06f;
        }
        /// <summary>
        /// Uses the same all-or-nothing model check, then handles each key in its own block. Each
        /// block retires primitive pieces by name and places Atelier modules at fixed positions.
        /// </summary>
        void FinishWorkrooms(string key)
        {
            string[] required = { "GalleyRange", "GalleySink", "GalleyPrepBench", "ColdCabinet", "TreatmentCouch", "ClinicalTrolley", "ClinicalCabinet", "ExaminationLamp" };
            foreach (var asset in required) if (Resources.Load<GameObject>("Atelier/" + asset) == null) return;
            if (key == "yacht")
            {
                foreach (var name in new[] { "Gal_Counter", "Gal_CBase", "Gal_Island", "Gal_IBase", "Stove1", "Stove2", "Fridge", "GalleyAppliances", "GalleyColdStorage", "GalleyPreparation" }) RetireProp(name);
                string[] modules = { "GalleyRange", "GalleyPrepBench", "GalleySink", "GalleyRange" };
                // Four modules (range, prep bench, sink and a second range) face -90° on a 2.5
                // pitch, at z 23.3, 25.8, 28.3 and 30.8.
                for (int i = 0; i < modules.Length; i++) WorkroomProp(modules[i], "AureliaGalleyModule_" + i, V(15f, 0.12f, 23.3f + i * 2.5f), -90f);
                WorkroomProp("GalleyPrepBench", "AureliaPastryIsland", V(10.5f, 0.12f, 27f), 0f);
                // Starboard service bay, fully clear of the 2.7 m sleeping aisle.
                WorkroomProp("ColdCabinet", "AureliaColdCabinet", V(13.5f, 0.12f, 33.2f), 180f);
                foreach (var name in new[] { "Med_Bed", "Med_BBase", "InfirmaryDetails", "Med_Cab", "InfirmarySupplies", "Med_Desk", "Med_DeskL" }) RetireProp(name);
                WorkroomProp("TreatmentCouch", "AureliaTreatmentCouch", V(-12f, -6.89f, BEAM), 0f);
                WorkroomProp("ClinicalCabinet", "AureliaClinicalCabinet", V(-4.5f, -6.89f, 20f), 180f);
                WorkroomProp("ClinicalTrolley", "AureliaClinicalTrolley", V(-12.6f, -6.89f, 18.3f), 0f);
                WorkroomProp("GalleySink", "AureliaClinicalWashstation", V(-8f, -6.89f, 12.2f), 0f);
                WorkroomLamp("AureliaExaminationLamp", V(-14.2f, -6.89f, 15.8f), 0f);
            }
            if (key == "sleeper_train")
            {
                // Remove the interlocking shell cabinets; keep only real modules.
                foreach (var name in new[] { "KitchenCenterIsland", "KitchenWestRange", "KitchenEastPass", "DiningCarCooker", "DiningCarPreparation", "KitchenServiceWindow" }) RetireProp(name);
                // The transom has two brass rails 0.24 apart and three mullions at x -1.54, 0 and
                // 1.54.
                var pass = SetRoot("RailwayServiceTransom", V(3.5f, 3.64f, -38.05f), 0f);
                foreach (var y in new[] { -0.12f, 0.12f }) Detail(pass, "TransomRail", V(0, y, 0), V(3.12f, 0.045f, 0.09f), Brass);
                foreach (var x in new[] { -1.54f, 0f, 1.54f }) Detail(pass, "TransomMullion", V(x, 0, 0), V(0.04f, 0.24f, 0.09f), Brass);
                // West range/prep bay is left of the closed portal, inside the
                // glazed dining-deck hall and entirely south of its hinge.
                WorkroomProp("GalleyRange", "RailwayRange", V(-5.95f, 0.1f, -42.25f), 90f);
                WorkroomProp("GalleyPrepBench", "RailwayWestPrep", V(-5.95f, 0.1f, -39.75f), 90f);
                // Internal pantry island: 2.1 m wide with 1.7 m flanking aisles.
                WorkroomProp("GalleyPrepBench", "RailwayIslandPrep", V(-0.2f, 0.1f, -42.5f), 90f);
                WorkroomProp("GalleySink", "RailwayIslandSink", V(-0.2f, 0.1f, INT_STERN), 90f);
                // East service pass/cold bay is right of the portal and shares
                // the same clear cab-side pass exposure as the west module.
                WorkroomProp("GalleyPrepBench", "RailwayServicePass", V(5.95f, 0.1f, -42.25f), -90f);
                WorkroomProp("ColdCabinet", "RailwayColdCabinet", V(5.95f, 0.1f, INT_STERN), -90f);
            }
            if (key == "desert_excavation")
            {
                // Each table found under _root gives up its world position and yaw before
                // RetireProp runs. The couch takes its place 0.1 higher; a table that is missing
                // is skipped.
                foreach (var existing in new[] { "ClinicTreatmentTable", "RemainsExamTable" })
                {
                    var retired = _root.Find(existing);
                    if (retired == null) continue;
                    Vector3 p = retired.position; float y = retired.eulerAngles.y; RetireProp(existing);
                    WorkroomProp("TreatmentCouch", existing + "_Clinical", p + V(0, 0.1f, 0), y);
                }
                // The clinical table is aligned with the 13 m welfare tent.
                WorkroomProp("ClinicalTrolley", "FieldClinicalTrolley", V(SUN, 0.1f, -33.1f), 0f);
                WorkroomProp("ClinicalCabinet", "FieldClinicalCabinet", V(15.8f, 0.1f, -21.7f), 180f);
                WorkroomProp("GalleySink", "FieldClinicalWashstation", V(11.2f, 0.1f, -21.9f), 180f);
                WorkroomLamp("FieldExaminationLamp", V(11.8f, 0.1f, -31f), 0f);
                // Mess hall: range/station and cold storage against the outer
                // walls, leaving the centre clear of the serving line and exit.
                WorkroomProp("GalleyRange", "FieldMessRange", V(-40.9f, 0.1f, -32.8f), 90f);
                WorkroomProp("GalleySink", "FieldMessWashstation", V(-40.9f, 0.1f, -30.3f), 90f);
                WorkroomProp("ColdCabinet", "FieldMessColdCabinet", V(-40.9f, 0.1f, -27.9f), 90f);
            }
        }
        /// <summary>
        /// Hands placement to AtelierModels.Place under _root and returns its Transform.
        /// WorkroomLamp treats a null result as "not placed".
        /// </summary>
        Transform WorkroomProp(string asset, string name, Vector3 position, float yaw = 0f)
        {
            return AtelierModels.Place(asset, _root, name, position, yaw);
        }
        void WorkroomLamp(string name, Vector3 position, float yaw = 0f)
        {
            // If the lamp was not placed, no light is added.
            var lamp = this.WorkroomProp("ExaminationLamp", name, position, yaw);
            if (lamp == null) return;
            // The model owns the luminaire. This is only a clinical task pool.
            var object_ = new GameObject("ClinicalTaskLight");
            object_.transform.SetParent(lamp, false);
            // The light sits 0.72 out and 1.77 up in the lamp's local frame and is rotated to aim
            // straight down.
            object_.transform.localPosition = new Vector3(.72f, 1.77f, 0f); object_.transform.localRotation = Quaternion.Euler(90, 0, 0);
            // The very low intensity and 2.7 m range keep it a small pool on the couch area.
            var light = object_.AddComponent<Light>(); light.type = LightType.Spot; light.color = new Color(1f, .94f, .83f); light.intensity = .045f; light.range = 2.7f; light.spotAngle = 100f; light.innerSpotAngle = 28f; light.shadows = LightShadows.None;
        }

        readonly Dictionary<string, Material> _caseFloors = new Dictionary<string, Material>();
        /// <summary>
        /// Keyed by Color, so only colours that are exactly equal share an entry.
        /// </summary>
        readonly Dictionary<Color, Material> _mats = new Dictionary<Color, Material>();
        readonly Dictionary<Color, Material> _glowMats = new Dictionary<Color, Material>();
        readonly HashSet<Material> _tiledMats = new HashSet<Material>();
        readonly List<Vector3> _environmentNpcSpawns = new List<Vector3>();
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        string _activeEnvironmentKey = string.Empty;
        readonly Dictionary<Color, Material> _galleryMaterials = new Dictionary<Color, Material>();
    }
}
