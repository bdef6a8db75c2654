/*
 * Dresses the generated venues with finishing detail: collision guards for palazzo stairs and
 * rails, cropped gallery artwork, salon panelling, prepared presentation furniture for the theatre
 * and the palazzo, a fully fitted excavation clinic, instrument faces for thin display panels, and
 * finished yacht cabins and decks. Most methods work on the shared `_root` hierarchy, looking up
 * props by name, retiring them and placing replacements through the shared helpers. The
 * venue-specific methods take a venue key and return unless it matches. The methods that use
 * prepared props also return before changing anything if any of their `Atelier/` resources fails
 * to load, so the generic props stay in place. Gallery materials are cached per identity colour in
 * `_galleryMaterials`.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Adds invisible box guards along the edges of a landing, one per consecutive pair of
        /// `path` points given in the landing's local space. A path with fewer than two points adds
        /// no guards.
        /// </summary>
        private void PlacePalazzoLanding(string asset, string name, Vector3 position, float side, Vector3[] path)
        {
            // A negative `side` creates the landing prop from `asset`. Any other side reuses the
            // child of `_root` already called `name`, so `asset` is ignored in that case.
            Transform landing = side < 0 ? WorkroomProp(asset, name, position, 0f) : _root.Find(name);
            for (int segment = 0; segment < path.Length - 1; segment++)
            {
                Vector3 from = path[segment], to = path[segment + 1], delta = to - from;
                var guard = new GameObject("EdgeGuard_" + side + "_" + segment);
                guard.transform.SetParent(landing, false);
                // Each guard sits at the segment midpoint, raised by half its 1.28 height so its
                // base rests at path level.
                guard.transform.localPosition = (from + to) * 0.5f + Vector3.up * 0.64f;
                // Points the guard's local Z along the segment, so the box length below runs with
                // the edge.
                guard.transform.localRotation = Quaternion.LookRotation(delta);
                // The extra 0.2 lets neighbouring guards overlap by 0.1 at each corner. For
                // example, a segment from (0,0,0) to (0,0,4) gets a guard centred at (0,0.64,2)
                // with size 0.34×1.28×4.2.
                guard.AddComponent<BoxCollider>().size = V(0.34f, 1.28f, delta.magnitude + 0.2f);
            }
        }

        /// <summary>
        /// Adds four post-like colliders to the balustrade prop, one at each side (x ±1.98) at both
        /// ends. The far pair sits `length + 0.3` along local Z and is lifted by `rise`, so the
        /// guards follow the slope of the stair.
        /// </summary>
        private void PlacePalazzoBalustrade(string asset, string name, Vector3 position, float length, float rise, float yaw = 0f)
        {
            Transform rail = WorkroomProp(asset, name, position, yaw);
            foreach (float across in new[] { -1.98f, 1.98f })
                foreach (bool sloping in new[] { false, true })
                {
                    var guard = rail.gameObject.AddComponent<BoxCollider>();
                    // The near pair sits 0.3 behind the rail's origin at base height. The 0.64
                    // raises each 1.28-high box so its bottom is on the walking surface.
                    guard.center = V(across, (sloping ? rise : 0f) + 0.64f, sloping ? length + 0.3f : -0.3f);
                    guard.size = V(0.34f, 1.28f, 0.34f);
                }
        }

        /// <summary>
        /// Returns one artwork material per identity colour. A repeated colour gets the cached
        /// material back, so its image never changes after the first request.
        /// </summary>
        private Material GalleryMaterial(Color identity)
        {
            Material painting;
            if (_galleryMaterials.TryGetValue(identity, out painting)) return painting;
            string[] names = { "yacht", "excavation", "observatory", "palazzo", "theatre", "train" };
            // The image is chosen by how many materials are already cached, so the seventh
            // distinct colour cycles back to the first name.
            var image = Resources.Load<Texture2D>("Presentation/" + names[_galleryMaterials.Count % names.Length]);
            painting = new Material(_litShader) { name = "GalleryArtwork", color = Color.white };
            painting.SetColor("_BaseColor", Color.white);
            painting.SetTexture("_BaseMap", image);
            painting.SetFloat("_Smoothness", 0.1f);
            // Horizontal scale is 1.3636364 divided by the image's width/height ratio, with
            // 1.7777778 assumed when the texture is missing. For a 1920×1080 image: 1.3636364 /
            // 1.7777778 ≈ 0.767.
            float authoredPhotograph = 1.3636364f / (image == null ? 1.7777778f : (float)image.width / image.height);
            painting.SetTextureScale("_BaseMap", new Vector2(authoredPhotograph, 1f));
            // Centres the cropped window. With scale 0.767 the offset is (1 − 0.767) × 0.5 ≈
            // 0.117, so the middle 76.7% of the width is sampled.
            painting.SetTextureOffset("_BaseMap", new Vector2((1f - authoredPhotograph) * 0.5f, 0f));
            _galleryMaterials[identity] = painting;
            return painting;
        }

        /// <summary>Wainscot, chair rail, panel stiles, an arch surround and a bordered central
        /// rug for the formal performance hall.</summary>
        private void BuildSalonFinish()
        {
            var walnut = Mat(new Color(0.075f, 0.14f, 0.17f));
            var mahogany = Mat(new Color(0.54f, 0.39f, 0.19f));
            // Only the mahogany trim gets this metallic sheen. Walnut keeps the defaults from
            // `Mat`.
            mahogany.SetFloat("_Metallic", 0.62f);
            mahogany.SetFloat("_Smoothness", 0.35f);
            // Two wainscot runs, each 11.75 wide, centred at x −10 and x 10 against the wall near
            // z 19.7. They leave the centre clear for the arch built below.
            foreach (float side in new float[] { -10f, 10f })
            {
                Box("Salon_Wainscot", V(side, 0.78f, 19.78f), V(11.75f, 1.36f, 0.1f), walnut, true);
                Box("Salon_ChairRail", V(side, 1.49f, 19.69f), V(11.75f, 0.065f, 0.14f), mahogany, true);
                Box("Salon_Skirting", V(side, 0.19f, 19.68f), V(11.75f, 0.14f, 0.14f), darkWood, true);
                // Five stiles per run, 2.3 apart at offsets −4.6 to 4.6 from the run's centre.
                for (int stile = 0; stile < 5; stile++)
                    Box("Salon_PanelStile", V(side + (stile - 2) * 2.3f, 0.82f, 19.7f), V(0.05f, 1.2f, 0.04f), mahogany, true);
            }
            // The piers at x ±4.18 and the 8.58-wide crown above them frame the central opening
            // between the two wainscot runs.
            foreach (float x in new float[] { -4.18f, 4.18f })
                Box("Salon_ArchPier", V(x, 1.72f, 19.64f), V(0.22f, 3.22f, 0.18f), darkWood, true);
            Box("Salon_ArchCrown", V(0f, 3.42f, 19.64f), V(8.58f, 0.18f, 0.22f), mahogany, true);
            // The border is 0.11 larger than the field on every side, and the field sits 0.007
            // higher, so a mahogany strip shows around the carpet without the two surfaces
            // fighting for depth.
            Box("Salon_RugBorder", V(0f, 0.126f, 10f), V(17.5f, 0.008f, 15.5f), mahogany, false);
            Box("Salon_RugField", V(0f, 0.133f, 10f), V(17.28f, 0.008f, 15.28f), carpet, false);
        }

        /// <summary>Swaps generic venue props for the prepared reception, auction and programme furniture.</summary>
        private void FinishPresentationFurniture(string key)
        {
            // All four prepared assets must load. If any is missing the method returns before
            // retiring anything, so a venue never loses its generic props without getting
            // replacements.
            string[] prepared = { "ReceptionCounter", "AuctionLectern", "ProgramStand", "CollectionDisplay" };
            foreach (string asset in prepared)
                if (Resources.Load<GameObject>("Atelier/" + asset) == null) return;

            // Any key other than the two handled here leaves the scene unchanged.
            if (key == "art_deco_theatre")
            {
                RetireProp("LobbyCustomsDesk");
                WorkroomProp("ReceptionCounter", "LyricReception", V(15f, 0.13f, -49f), 0f);
                PresentationStand("LyricPrograms", V(12.3f, 0.13f, STERN_Z), 0f, "THE LYRIC\n\nPROGRAMMES");
                PresentationStand("LyricHouseNotice", V(-5.2f, 0.13f, -39.4f), 180f, "THE LYRIC\n\nAUDITORIUM");
                PtLight("LyricReceptionPool", V(15f, 5.8f, -47.8f), 0.03f, new Color(1f, 0.88f, 0.7f), 2.2f, 8f);
            }
            else if (key == "venetian_palazzo")
            {
                RetireProp("AuctionRostrum");
                RetireProp("AuctioneersTools");
                WorkroomProp("AuctionLectern", "BellandiAuctionLectern", V(-25f, 0.13f, -16.5f), 180f);
                // The old audience chairs are deactivated rather than retired. Only active ones
                // are found, because `GetComponentsInChildren` skips inactive objects by default.
                foreach (Transform chair in _root.GetComponentsInChildren<Transform>())
                    if (chair.name == "AuctionAudienceChair") chair.gameObject.SetActive(false);
                // Eight new chairs in two rows of four. The columns skip x −25, leaving an aisle
                // in line with the lectern.
                foreach (float z in new float[] { -22f, -25f })
                    foreach (float x in new float[] { -29f, -27f, -23f, -21f })
                        WorkroomProp("FanChair", "BellandiAudienceChair", V(x, 0.13f, z), 0f);
                for (int display = 0; display < 4; display++)
                {
                    RetireProp("BallroomLotPlinth_" + display);
                    // Integer division places the displays in pairs: 0 at (−20,−1) yaw −90, 1 at
                    // (−29,−1) yaw 90, 2 at (−20,8), 3 at (−29,8). Each pair faces the other
                    // across x. Captions read COLLECTION 01 to 04.
                    var pedestal = WorkroomProp("CollectionDisplay", "BellandiCollection_" + display, V(-20 - (display % 2 * 9), 0.13f, -1 + (display / 2 * 9)), display % 2 == 0 ? -90 : 90);
                    PresentationLabel(pedestal, V(0f, 0.81f, 0.519f), new Vector2(0.35f, 0.1f),
                        "COLLECTION 0" + (display + 1), 0.4f);
                }
                PresentationStand("BellandiAuctionProgram", V(-31.5f, 0.13f, -17.2f), 180f, "BELLANDI\n\nAUCTION SALON");
                PtLight("BellandiLecternPool", V(-25f, 5.4f, -18f), 0.03f, new Color(1f, 0.87f, 0.7f), 2.3f, 8f);
                var collectionLight = _root.Find("BallroomPracticalB");
                // The existing practical is moved over the z 8 row of displays and retuned. The
                // new pool on the next line covers the z −1 row.
                if (collectionLight != null) { collectionLight.position = V(-24.5f, 5.4f, 8f); var spot = collectionLight.GetComponent<Light>(); spot.intensity = 20f; spot.range = 9f; spot.color = new Color(1f, 0.9f, 0.76f); }
                PtLight("BellandiCollectionPool", V(-24.5f, 5.4f, -1f), 0.03f, new Color(1f, 0.9f, 0.76f), 2.2f, 9f);
            }
        }

        /// <summary>
        /// Places a programme stand and prints `text` on its face, 1.2 up and just in front of the
        /// stand's local +Z surface.
        /// </summary>
        private void PresentationStand(string name, Vector3 position, float yaw, string text)
        {
            Transform stand = WorkroomProp("ProgramStand", name, position, yaw);
            PresentationLabel(stand, V(0f, 1.2f, 0.0865f), new Vector2(0.6f, 0.34f), text, 0.6f);
        }

        /// <summary>
        /// Creates a fixed-size TextMeshPro caption under `parent`. Auto-sizing is switched off, so
        /// `fontSize` is used as given.
        /// </summary>
        private void PresentationLabel(Transform parent, Vector3 localPosition, Vector2 size, string text, float fontSize)
        {
            var label = new GameObject("PrintedCaption").AddComponent<TextMeshPro>();
            label.transform.SetParent(parent, false);
            label.transform.localPosition = localPosition;
            // Turned 180° about Y so the text reads from the parent's +Z side, where callers place
            // it using positive local Z offsets.
            label.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            label.rectTransform.sizeDelta = size;
            label.text = text;
            label.fontSize = fontSize;
            label.alignment = TextAlignmentOptions.Center;
            label.color = new Color(0.12f, 0.19f, 0.17f);
            label.enableAutoSizing = false;
        }

        /// <summary>Bespoke ward furniture, white service bay and a wall-mounted specimen/report rail.</summary>
        private void FinishRemainsClinic(string key)
        {
            // Only the desert excavation has a clinic. The asset check that follows works like the
            // one in `FinishPresentationFurniture`.
            if (key != "desert_excavation") return;
            string[] prepared = { "OsteologyWorktable", "SpecimenDrawerCabinet", "FieldStereoMicroscope", "MessCanvasBay" };
            foreach (string asset in prepared)
                if (Resources.Load<GameObject>("Atelier/" + asset) == null) return;
            RetireProp("RemainsExamTable_Clinical");

            // Longitudinal clinic ward: one exam bench with a stereo microscope at its head
            // and a specimen cabinet at the south end.
            RetireProp("ClinicRoof");
            var bench = WorkroomProp("OsteologyWorktable", "ClinicExaminationBench", V(8f, 0.09f, -23.8f), 180f);
            // The microscope's position is given in bench space, converted to world space, and
            // then parented with world pose kept, so it moves with the bench afterwards.
            WorkroomProp("FieldStereoMicroscope", "ClinicStereoMicroscope", bench.TransformPoint(V(0.97f, 1.26f, -0.4f)), 180f).SetParent(bench, true);
            WorkroomProp("SpecimenDrawerCabinet", "ClinicSpecimenDrawers", V(6f, 0.09f, -32f), 90f);

            // Wall, floor joint, wainscot, cap and skirting finishes around the ward.
            var finishes = SetRoot("ClinicFinishes", Vector3.zero, 0f);
            var wall = Mat(new Color(0.65f, 0.69f, 0.64f)); var teal = Mat(new Color(0.26f, 0.39f, 0.35f));
            var canvas = Mat(new Color(0.76f, 0.73f, 0.63f)); var black = Mat(new Color(0.33f, 0.38f, 0.34f));
            var brace = Mat(new Color(0.19f, 0.27f, 0.24f));
            // Walks only the direct children of `_root`. Any `Clinic…` object whose name contains
            // a compass direction is treated as a ward wall and repainted.
            foreach (Transform child in _root)
            {
                if (!child.name.StartsWith("Clinic")) continue;
                if (child.name.Contains("West") || child.name.Contains("East") || child.name.Contains("North") || child.name.Contains("South"))
                { var r = child.GetComponent<Renderer>(); if (r != null) r.sharedMaterial = wall; }
            }
            var floor = _root.Find("RemainsClinicFloor");
            floor.GetComponent<Renderer>().sharedMaterial = Mat(new Color(0.45f, 0.49f, 0.45f));
            // A grid of three joints in each direction, centred on the 11.7 × 13.7 floor at (11,
            // −28).
            foreach (float x in new float[] { 8f, 11f, 14f }) Detail(finishes, "FloorJoint", V(x, 0.093f, -28f), V(0.012f, 0.004f, 13.7f), black);
            foreach (float z in new float[] { -32f, -28f, -24f }) Detail(finishes, "FloorJoint", V(11f, 0.093f, z), V(11.7f, 0.004f, 0.012f), black);
            // End-wall finishes at z −34.84 and z −21.16. Only these two walls get skirting.
            foreach (float z in new float[] { -34.84f, -21.16f })
            {
                Detail(finishes, "WashableWallBase", V(11f, 0.7f, z), V(11.68f, 1.2f, 0.025f), teal);
                Detail(finishes, "WallCap", V(11f, 1.32f, z), V(11.68f, 0.045f, 0.06f), brace);
                Detail(finishes, "Skirting", V(11f, 0.18f, z), V(11.68f, 0.18f, 0.07f), brace);
            }
            Detail(finishes, "WashableWallBase", V(16.84f, 0.7f, -28f), V(0.025f, 1.2f, 13.7f), teal);
            Detail(finishes, "WallCap", V(16.84f, 1.32f, -28f), V(0.06f, 0.045f, 13.7f), brace);
            // The x 5.16 wall is finished in two 4.65 runs centred at z −32.5 and −23.5, leaving a
            // gap from about −30.18 to −25.83.
            foreach (float z in new float[] { -32.5f, -23.5f }) { Detail(finishes, "WashableWallBase", V(5.16f, 0.7f, z), V(0.025f, 1.2f, 4.65f), teal); Detail(finishes, "WallCap", V(5.16f, 1.32f, z), V(0.06f, 0.045f, 4.65f), brace); }

            // The long tent's white canvas bays, hung along the ridge.
            foreach (float ridge in new float[] { -33.25f, -29.75f, -26.25f, -22.75f })
                WorkroomProp("MessCanvasBay", "ClinicCanvasBay", V(11f, 4.44f, ridge), 0).localScale = V(0.6019417f, 1f, 0.875f);

            // Eave ledgers, valances, corner posts and post shoes along both long walls.
            foreach (float x in new float[] { 5.14f, 16.86f })
            {
                // The ledgers and valances are 14.1 long, so they run slightly past the corner
                // posts at z −34.75 and −21.25.
                Detail(finishes, "EaveLedger", V(x, 4.46f, -28f), V(0.16f, 0.18f, 14.1f), teal);
                Detail(finishes, "CanvasEaveValance", V(x, 4.64f, -28f), V(0.04f, 0.22f, 14.1f), canvas);
                foreach (float z in new float[] { -34.75f, -21.25f })
                {
                    // A 4.4-high post centred at 2.27 spans roughly 0.07 to 4.47, ending just
                    // under the ledger.
                    Detail(finishes, "CornerPost", V(x, 2.27f, z), V(0.16f, 4.4f, 0.16f), teal);
                    Detail(finishes, "PostShoe", V(x, 0.16f, z), V(0.23f, 0.18f, 0.23f), brace);
                }
            }
            foreach (float wallZ in new float[] { -35.02f, -20.98f })
            {
                // Double-sided canvas triangle closing the gable from the eaves to the ridge.
                var gable = new GameObject("ClinicGable");
                gable.transform.SetParent(finishes, false);
                var mesh = new Mesh { name = "Clinic canvas end infill" };
                // The same three points appear twice: two eaves at 4.59 and a ridge apex at 5.41
                // over x 11.
                mesh.vertices = new[] { V(4.9f, 4.59f, wallZ), V(11f, 5.41f, wallZ), V(17.1f, 4.59f, wallZ), V(4.9f, 4.59f, wallZ), V(11f, 5.41f, wallZ), V(17.1f, 4.59f, wallZ) };
                // The second triangle reverses the winding, so one face is visible from each side
                // despite back-face culling.
                mesh.triangles = new[] { 0, 1, 2, 5, 4, 3 };
                // Separate vertex copies keep each face's normal separate. Shared vertices would
                // average the two opposite normals.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                gable.AddComponent<MeshFilter>().sharedMesh = mesh;
                gable.AddComponent<MeshRenderer>().sharedMaterial = canvas;
                Detail(finishes, "GableBaseRail", V(11f, 4.56f, wallZ), V(12.25f, 0.12f, 0.14f), teal);
            }

            // The camp lamp is found by its name. If present it is moved to the ward centre and
            // set to the clinic's colour at the `SUN` intensity.
            var clinicBulbHolder = _root.Find("CampLamp_11_-28");
            if (clinicBulbHolder != null)
            {
                clinicBulbHolder.position = V(11f, 3.86f, -28f);
                clinicBulbHolder.GetComponent<Light>().color = new Color(0.96f, 1f, 0.94f);
                clinicBulbHolder.GetComponent<Light>().intensity = SUN;
            }

            // The record rail: clipboards of blank forms on a backing board, lit by a small
            // overhead spot aimed down onto the paper.
            var rail = SetRoot("ClinicRecordRail", V(8f, 2.9f, -21.19f), 180f);
            // The layers stack outward in local Z. The backing ends at 0.0275, the clipboards span
            // 0.0275–0.0625, the forms 0.0625–0.0715 and the clips 0.0695–0.0945, so each layer
            // shows in front of the last.
            Detail(rail, "Backing", Vector3.zero, V(2.5f, 1.55f, 0.055f), teal);
            foreach (float x in new float[] { -0.76f, 0f, 0.76f })
            {
                Detail(rail, "Clipboard", V(x, 0f, 0.045f), V(0.64f, 1.18f, 0.035f), brace);
                Detail(rail, "BlankForm", V(x, -0.03f, 0.067f), V(0.54f, 1f, 0.009f), canvas);
                Detail(rail, "PaperClip", V(x, 0.51f, 0.082f), V(0.22f, 0.075f, 0.025f), chrome);
            }
            Detail(finishes, "RecordLightBackplate", V(8f, 3.81f, -21.18f), V(1.15f, 0.12f, 0.08f), teal);
            foreach (float x in new float[] { 7.55f, 8.45f })
                Detail(finishes, "RecordLightArm", V(x, 3.81f, -21.36f), V(0.04f, 0.04f, 0.35f), teal);
            Detail(finishes, "RecordLightHousing", V(8f, 3.79f, -21.53f), V(1.4f, 0.1f, 0.19f), teal);
            Detail(finishes, "RecordLightDiffuser", V(8f, 3.73f, -21.53f), V(1.28f, 0.018f, 0.14f), Glow(new Color(0.79f, 0.83f, 0.76f)));
            // The point light from `PtLight` has its renderer hidden and is turned into a wide
            // shadowless spot aimed at the rail's centre (8, 2.9, −21.2).
            var recordBulb = PtLight("ClinicRecordLight", V(8f, 3.69f, -21.53f), 0.02f, new Color(0.94f, 1f, 0.94f), 0.055f, 2.5f).GetComponent<Light>();
            recordBulb.GetComponent<Renderer>().enabled = false;
            recordBulb.type = LightType.Spot;
            recordBulb.transform.LookAt(V(8f, 2.9f, -21.2f));
            recordBulb.spotAngle = 100f;
            recordBulb.innerSpotAngle = 30f;
            recordBulb.shadows = LightShadows.None;

            // Suspended task fixtures over the bench, the cabinet and the ward, each hung
            // from the roof with a housing, a visible diffuser and a downward spot pool.
            foreach (Vector3 mount in new[] { V(8f, 3.6f, -23.8f), V(7f, 3.6f, -32f), V(14f, 3.6f, -31f), V(11.2f, 3.6f, -22.7f) })
            {
                var fixture = SetRoot("ClinicCeilingTaskFixture", mount, 0f);
                // The drop follows the sloping roof line: 4.61 at the eaves rising to 5.41 over x
                // 11, minus the 3.6 mount height. For x = 8: 4.61 + (1 − 3/6.2) × 0.8 − 3.6 ≈
                // 1.42.
                float drop = 4.61f + (1f - Mathf.Abs(mount.x - 11f) / 6.2f) * 0.8f - mount.y;
                // The rod is centred at half the drop, so it reaches from the housing up to the
                // roof line.
                Detail(fixture, "Suspension", V(0f, drop * 0.5f, 0f), V(0.032f, drop, 0.032f), teal);
                Detail(fixture, "Housing", Vector3.zero, V(1.4f, 0.1f, 0.25f), teal);
                Detail(fixture, "Diffuser", V(0f, -0.065f, 0f), V(1.28f, 0.025f, 0.19f), Glow(new Color(0.79f, 0.83f, 0.76f)));
                var taskBulb = PtLight("ClinicCeilingTaskLight", mount + V(0f, -0.1f, 0f), 0.03f, new Color(0.94f, 1f, 0.94f), 0.55f, 5f).GetComponent<Light>();
                taskBulb.GetComponent<Renderer>().enabled = false;
                taskBulb.type = LightType.Spot;
                // Pitching forward 90° about X points the spot straight down.
                taskBulb.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                taskBulb.spotAngle = 105f;
                taskBulb.innerSpotAngle = 75f;
                taskBulb.shadows = LightShadows.None;
            }
        }

        /// <summary>Turns the plate archive, theatre archive and manuscript shelves about so
        /// that they face into their rooms.</summary>
        private void OrientArchiveShelves()
        {
            // Sets an absolute 180° local rotation rather than adding to the current one, so
            // repeated calls give the same result and any earlier yaw is replaced.
            foreach (var shelf in _root.GetComponentsInChildren<Transform>())
            {
                if (shelf.name.StartsWith("PlateArchiveShelf_", System.StringComparison.Ordinal) ||
                    shelf.name.StartsWith("TheatreArchiveShelf_", System.StringComparison.Ordinal) ||
                    shelf.name.StartsWith("ManuscriptShelf_", System.StringComparison.Ordinal))
                    shelf.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }
        }

        /// <summary>Every thin display panel is hidden and rebuilt as an instrument: a case,
        /// a glazed lens, five readout bars and a header, with three brass controls on tall panels.</summary>
        private void RefineFunctionalDisplays()
        {
            var case_ = Mat(new Color(0.1f, 0.18f, 0.21f));
            var lens = Mat(new Color(0.1f, 0.27f, 0.3f));
            var ink = Glow(new Color(0.2f, 0.48f, 0.43f));
            // The renderer array is captured before the loop, so renderers created for the new
            // instruments are not visited again.
            foreach (var screen in _root.GetComponentsInChildren<MeshRenderer>())
            {
                string n = screen.name;
                if (!n.Contains("Telemetry") && !n.Contains("Readout") && !n.Contains("Screen") &&
                    !n.Contains("Monitor") && !n.Contains("Repeater") && !n.Contains("Projection") &&
                    !n.Contains("Switchboard") && !n.StartsWith("WH_Radar", System.StringComparison.Ordinal)) continue;
                var source = screen.transform.localScale;
                // Only panels between 0.25 and 3.8 high that are thin (at most 0.25) in at least
                // one horizontal axis are converted. Their local scale is treated as their size.
                if (source.y < 0.25f || source.y > 3.8f || Mathf.Min(source.x, source.z) > 0.25f) continue;
                screen.enabled = false;
                // A panel thinner in x than in z stands on a side wall. It is turned to −90 or 90
                // by the sign of its world x, otherwise it keeps yaw 0.
                bool sideWall = source.x < source.z;
                float width = sideWall ? source.z : source.x, height = source.y;
                var root = SetRoot(n + "_Instrument", screen.transform.position,
                    sideWall ? (screen.transform.position.x < 0 ? -90 : 90) : 0);
                Detail(root, "InstrumentBezel", Vector3.zero, V(width + 0.13f, height + 0.13f, 0.13f), case_);
                Detail(root, "InstrumentGlass", V(0, 0, -0.076f), V(width * 0.93f, height * 0.87f, 0.025f), lens);
                // Five readout bars, then a header.
                for (int i = 0; i < 5; i++)
                {
                    // `(i*3)%5` gives 0, 3, 1, 4, 2 for i = 0–4, so the bar heights are 0.14,
                    // 0.305, 0.195, 0.36 and 0.25 of the panel height. Every bar's bottom rests at
                    // −0.2 × height.
                    float bar = height * (0.14f + 0.055f * (((i * 3) % 5)));
                    Detail(root, "ReadoutBar", V(width * (-0.31f + i * 0.155f), -height * 0.2f + bar * 0.5f, -0.095f),
                        V(width * 0.07f, bar, 0.012f), ink);
                }
                Detail(root, "ReadoutHeader", V(-width * 0.1f, height * 0.29f, -0.095f), V(width * 0.62f, height * 0.045f, 0.012f), ink);
                // Only panels taller than 0.9 get the three brass controls along their lower edge.
                if (height > 0.9f)
                    for (int i = 0; i < 3; i++) Detail(root, "InstrumentControl", V(width * (-0.3f + i * 0.3f), -height * 0.48f, -0.09f), V(0.075f, 0.055f, 0.035f), Brass);
            }
        }

        private void FinishYachtSecondaryRooms()
        {
            var linen = Mat(new Color(0.22f, 0.4f, 0.43f));
            var pillow = Mat(new Color(0.83f, 0.81f, 0.72f));
            // The windows are finished first, then both superstructure sides are rebuilt with
            // openings.
            FinishYachtWindows();

            // Both superstructure sides are glazed continuously: a solid sill wall, a header
            // and piers between fifteen window bays.
            foreach (float side in new float[] { -1, 1 })
            {
                // The solid side wall is retired and replaced by a sill (7.0–8.3 high), a header
                // (10.3–12.5) and piers (8.3–10.3), which together frame openings 2.0 high.
                RetireProp(side < 0 ? "SS_Wall_P" : "SS_Wall_S");
                string label = side < 0 ? "UpperPort" : "UpperStarboard";
                float wallX = side * SS_X;
                Box(label + "SillWall", V(wallX, 7.65f, 10f), V(0.2f, 1.3f, 60f), hull, true);
                Box(label + "WindowHeader", V(wallX, 11.4f, 10f), V(0.2f, 2.2f, 60f), hull, true);
                float start = SS_AFT;
                for (int bay = 0; bay < 15; bay++)
                {
                    // Each window is 2.2 wide, centred at −18 + 4·bay. The pier fills from the
                    // previous window's edge to this one's. For example, bay 1 gets a pier from
                    // −16.9 to −15.1 and a window from −15.1 to −12.9.
                    float end = -18f + bay * 4f, pierStart = end - 1.1f;
                    Box(label + "Pier" + bay, V(wallX, 9.3f, (start + pierStart) * 0.5f), V(0.2f, 2f, pierStart - start), hull, true);
                    start = end + 1.1f;
                }
                // After bay 14 (window 36.9–39.1) one end pier closes the run up to `SS_FWD`.
                Box(label + "EndPier", V(wallX, 9.3f, (start + SS_FWD) * 0.5f), V(0.2f, 2f, SS_FWD - start), hull, true);
            }

            // Beds are matched by exact name or prefix. The linen offsets treat local +x as the
            // head end, where the pillow and headboard go.
            foreach (var bed in _root.GetComponentsInChildren<Transform>())
            {
                if (bed.name != "Cab_Bed" && !bed.name.StartsWith("PC_Bed_", System.StringComparison.Ordinal) &&
                    !bed.name.StartsWith("SC_Bed_", System.StringComparison.Ordinal) &&
                    !bed.name.StartsWith("Bunk_Lo_", System.StringComparison.Ordinal) &&
                    !bed.name.StartsWith("Bunk_Hi_", System.StringComparison.Ordinal)) continue;
                Vector3 scale = bed.localScale;
                var made = SetRoot(bed.name + "_Linen", bed.position, 0f);
                // The top surface is taken as half the bed's height above its pivot.
                float surface = scale.y * 0.5f;
                Detail(made, "QuiltedDuvet", V(-0.25f, surface + 0.055f, 0f), V(scale.x * 0.67f, 0.11f, scale.z * 0.97f), linen);
                Detail(made, "SoftPillow", V(scale.x * 0.32f, surface + 0.13f, 0f), V(0.62f, 0.24f, scale.z * 0.8f), couch);
                Detail(made, "Headboard", V(scale.x * 0.51f, 0.13f, 0f), V(0.16f, 0.73f, scale.z * 1.02f), darkWood);
                Detail(made, "DuvetCuff", V(0.4f, surface + 0.119f, 0f), V(0.17f, 0.025f, scale.z * 0.98f), pillow);
            }
            foreach (var shelf in _root.GetComponentsInChildren<Transform>())
            {
                if (!shelf.name.StartsWith("StShelf_", System.StringComparison.Ordinal)) continue;
                // A book group is offset from each `StShelf_` shelf and turned 90°. It holds four
                // rows of ten volumes, 0.7 apart from 0.84 up.
                var volumes = SetRoot(shelf.name + "_Volumes", shelf.position + V(0.98f, -1.8f, 0f), 90f);
                for (int shelfIndex = 0; shelfIndex < 4; shelfIndex++)
                    Books(volumes, V(-1.25f, 0.84f + shelfIndex * 0.7f, 0f), 10);
            }

            foreach (Vector3 p in new[] { V(-11.4f, 7f, 20f), V(11.4f, 7f, 19.2f), V(5.4f, 7f, -18f), V(-14.5f, 0f, 45.5f) })
                FloorLamp(p);
            foreach (Vector3 center in new[] { V(-7f, 7.125f, 24f), V(7f, 7.125f, 24f) })
                BorderedRug(center, 5.6f, 7.8f, linen);
            // Sconces on the forward bulkhead of the lower deck.
            foreach (float x in new[] { -5f, 5f })
                WallSconce(V(x, 2.75f, 54.62f), 0f, linen);
            // Sconces on the upper deck's forward bulkhead.
            foreach (float x in new[] { -1.8f, 1.8f })
                WallSconce(V(x, 9.7f, 29.76f), 0f, linen);
            foreach (Vector3 p in new[] { V(-10.4f, 7.1f, 3.5f), V(10.3f, 7.1f, 10.6f), V(-12.5f, 0.1f, -27.5f) })
                Palm(p);

            // Six bow chairs are retired and replaced by three sofas: one at the centre facing aft
            // and two at the sides turned to face each other.
            foreach (string label in new[] { "BowC_C", "BowC_L", "BowC_R", "BowCB_C", "BowCB_L", "BowCB_R" })
                RetireProp(label);
            Sofa("BowFinishedSofaCenter", V(0f, 0.1f, 53f), 180f);
            Sofa("BowFinishedSofaPort", V(-4f, 0.1f, 51f), 90f);
            Sofa("BowFinishedSofaStarboard", V(4f, 0.1f, 51f), -90f);
            foreach (string bench in new[] { "BowArm1", "BowArm2", "GymBench1", "GymBench2" })
                FinishUnsupportedSeat(bench);

            // A chart table ruled with meridians and parallels, and a helm column with a
            // spoked timber wheel in place of the old wheel.
            var chart = SetRoot("WheelhouseNavigation", V(-8f, 7.94f, 32.5f), 0f);
            Detail(chart, "NavigationChart", Vector3.zero, V(1.75f, 0.018f, 1.03f), pillow);
            // Five meridians 0.35 apart across the chart's width, then three parallels at z −0.32,
            // 0 and 0.32.
            for (int i = 0; i < 5; i++)
                Detail(chart, "ChartMeridian", V(-0.7f + i * 0.35f, 0.014f, 0f), V(0.014f, 0.012f, 0.98f), linen);
            for (int i = 0; i < 3; i++)
                Detail(chart, "ChartParallel", V(0f, 0.014f, -0.32f + i * 0.32f), V(1.68f, 0.012f, 0.014f), linen);
            RetireProp("WH_Wheel");
            var helm = SetRoot("WheelhouseHelm", V(0f, 7f, 37.2f), 0f);
            Detail(helm, "SteeringColumn", V(0f, 0.82f, 0.23f), V(0.18f, 1.44f, 0.22f), darkWood);
            var wheel = Anchor(helm, "HelmWheel", V(0f, 1.4f, 0f));
            // The wheel is tilted 70° about X so it leans toward the helmsman.
            wheel.localRotation = Quaternion.Euler(70f, 0f, 0f);
            Ring(wheel, "TimberWheelRim", Vector3.zero, 0.48f, 0.06f, darkWood);
            // Six 1.12-long bars through the centre, turned in 30° steps about the wheel's local
            // Y, give twelve evenly spaced spoke ends, each 0.56 from the hub.
            for (int i = 0; i < 6; i++)
                Detail(wheel, "BrassSpoke", Vector3.zero, V(0.045f, 0.045f, 1.12f), Brass).transform.localRotation = Quaternion.Euler(0f, i * 30f, 0f);
        }

    }
}
