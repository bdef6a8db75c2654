/*
 * Finishes each themed environment after its base geometry already sits under _root. The work is a
 * snow boundary, alpine mountains, wall relief, per-room bounce lights, an archive trailer refit
 * and model swaps for the telescope, chairs, pianos, theatre seats and yacht shelves. Most steps
 * first check that their "Atelier/" prefabs load through Resources and return with the primitives
 * untouched if any is missing. Replaced pieces are found by exact child names under _root, then
 * hidden, deactivated or stripped of colliders, so those names must match the ones the builders
 * gave them. The environment key string picks which branch runs.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    // Builds the whole prototype at scene start so the project can be set up as
    // one scene in Unity.
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Shared materials for the partial class; this part reads only chrome (task fixtures) and
        /// darkWood (yacht cabinets).
        /// </summary>
        Material hull, floor, accent, glass, carpet, wood, couch, chrome, darkWood;
        Material marble, tile, velvet, teak, poolMat;

        const float MAIN = 0f;
        const float UPPER = 7f;
        const float LOWER = -7f;
        /// <summary>
        /// SUN (14) also caps the range of room bounce lights, and WALL_H (5.5) sets the archive
        /// task-light range.
        /// </summary>
        const float SUN = 14f;
        const float CEIL_H = 5f;
        const float WALL_H = 5.5f;
        const float BEAM = 16f;
        const float BOW_Z = 55f;
        const float FORE_Z = 62f;
        /// <summary>
        /// STERN_Z (-48) is also used as an X coordinate in the archive trailer layout, not only as
        /// a Z limit.
        /// </summary>
        const float STERN_Z = -48f;
        const float INT_STERN = -40f;
        const float SS_X = 12f;
        const float SS_AFT = -20f;
        const float SS_FWD = 40f;
        const float STAIR_W = 4f;
        const float UP1_X = -9f;
        const float UP2_X = 9f;
        const float DN_X = 13f;
        const float LD_STERN = -35f;
        const float LD_BOW = 35f;
        const float LD_H = 4.5f;

        /// <summary>
        /// Parent of everything built; every Find and child scan in this part searches only here.
        /// </summary>
        Transform _root;
        Shader _litShader;
        static MaterialPropertyBlock _mpb;
        GameObject _playerCharacter;
        Vector3 _playerSpawn;
        int _spawnSlotCount;

        /// <summary>
        /// Places four 8 m thick, 10 m tall walls enclosing x -84..84 and z -83..75. Then 21
        /// flattened spheres (11 x 4 x 11) are laid along each wall, 84 in all.
        /// </summary>
        void BuildAlpineSnowBoundary(Material snow)
        {
            Box("CaelumSnowBoundaryWest", V(-80, 3, -4), V(8, 10, 158), snow, true);
            Box("CaelumSnowBoundaryEast", V(80, 3, -4), V(8, 10, 158), snow, true);
            Box("CaelumSnowBoundarySouth", V(0, 3, -79), V(168, 10, 8), snow, true);
            Box("CaelumSnowBoundaryNorth", V(0, 3, 71), V(168, 10, 8), snow, true);
            for (int band = 0; band <= 20; band++)
            {
                // Band 0 gives along -80 and zAlong -79, band 20 gives 80 and 71, so the drifts
                // run corner to corner of each wall at 8 m and 7.5 m steps.
                float along = -80f + band * 8f; float zAlong = -79f + band * 7.5f;
                // Drift heights cycle 7.8, 8.25, 8.7 every three bands so the crest line is
                // uneven.
                float y = 7.8f + (band % 3) * .45f;
                foreach (string side in new[] { "West", "East", "South", "North" })
                {
                    Vector3 c = side == "West" ? V(-80, y, zAlong) : side == "East" ? V(80, y, zAlong) : side == "South" ? V(along, y, -79) : V(along, y, 71);
                    Transform drift = Sph("CaelumBoundaryDrift" + side + "_" + band, c, 1f, snow).transform;
                    drift.localScale = V(11f, 4f, 11f);
                }
            }
            }
        /// <summary>
        /// Runs only for the alpine key and swaps the primitive snowfield and mountains for the
        /// imported landscape.
        /// </summary>
        void FinishAlpineLandscape(string key)
        {
            if (key != "alpine_observatory") return;
            // Mountains are exterior masses only: the old snowfield and mountain
            // pieces are switched off before the imported landscape is placed.
            foreach (string model in new[] { "CaelumAlpineMassifA", "CaelumAlpineMassifB", "CaelumSnowApron" })
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            Transform oldField = _root.Find("CaelumSnowfield");
            // The snowfield object stays active and findable; only its renderer and collider are
            // turned off.
            if (oldField != null) { oldField.GetComponent<Renderer>().enabled = false; oldField.GetComponent<Collider>().enabled = false; }
            foreach (Transform child in _root)
                if (child.name.StartsWith("CaelumMountain_")) child.gameObject.SetActive(false);
            WorkroomProp("CaelumSnowApron", "CaelumLandscapeSnow", V(0, -.05f, 0), 0f);
            // Two rings of 12 massifs, 30° apart, with the outer ring turned 15° so its peaks fill
            // the gaps of the inner one; even i uses model A, odd i model B.
            for (int ring = 0; ring < 2; ring++)
                for (int i = 0; i < 12; i++)
                {
                    float a = i * 30f + ring * 15f; float rad = a * Mathf.Deg2Rad;
                    // Inner ring sits 104, 109 or 114 m out and outer ring 165, 171 or 177 m. For
                    // example ring 0, i 1 gives angle 30 and 109 m, so x = 54.5 and z = -2 + 94.4
                    // = 92.4.
                    float dist = ring == 0 ? 104 + (i % 3) * 5 : 165 + (i % 3) * 6;
                    Transform peak = WorkroomProp(i % 2 == 0 ? "CaelumAlpineMassifA" : "CaelumAlpineMassifB",
                        "CaelumLandscapeMassif_" + ring + "_" + i, V(Mathf.Sin(rad) * dist, -.18f, -2 + Mathf.Cos(rad) * dist), a);
                    float scale = ring == 0 ? 1f + (i % 3) * .04f : 1.65f + (i % 3) * .07f;
                    // Scale is 1, 1.04 or 1.08 on the inner ring and 1.65 to 1.79 outside; height
                    // is further scaled by .90, .97, 1.04 or 1.11 via i % 4.
                    peak.localScale = V(scale, scale * (.90f + (i % 4) * .07f), scale);
                }
        }
        /// <summary>
        /// Finds wall-shaped boxes directly under _root and adds thin relief pieces to both faces.
        /// The relief is science panels, canvas seams or picture mouldings depending on the key,
        /// and bounce lights are added at the end.
        /// </summary>
        void FinishArchitecturalDetail(string key)
        {
            bool archive = key == "desert_excavation";
            Material detailMaterial = Mat(
                key == "alpine_observatory" ? new Color(.53f, .63f, .63f) :
                key == "art_deco_theatre" ? new Color(.53f, .34f, .27f) :
                key == "sleeper_train" ? new Color(.50f, .36f, .22f) :
                key == "venetian_palazzo" ? new Color(.77f, .70f, .55f) : new Color(.68f, .65f, .55f));
            Material carriageGlass = Mat(new Color(.40f, .34f, .24f));
            foreach (MeshRenderer renderer in _root.GetComponentsInChildren<MeshRenderer>())
            {
                Transform item = renderer.transform;
                if (item.parent != _root || !renderer.enabled || !item.gameObject.activeInHierarchy) continue;
                // A material with _Surface above .5 is URP Lit's transparent surface type, so
                // glazed objects are skipped along with name-matched openings, rails and ice.
                bool glazed = System.Array.Exists(renderer.sharedMaterials,
                    m => m != null && m.HasProperty("_Surface") && m.GetFloat("_Surface") > .5f);
                string nm = item.name;
                if (glazed || nm.Contains("Glass") || nm.Contains("Window") || nm.Contains("Curtain") ||
                    nm.Contains("Rail") || nm.Contains("Hatch") || nm.Contains("Door") || nm.Contains("Ice")) continue;
                Vector3 scale = item.localScale;
                // A wall is at most .51 thick on one horizontal axis and longer than 2.4 on the
                // other; its height must be 3.5 to 10.
                bool alongX = scale.z <= .51f && scale.x > 2.4f;
                bool alongZ = scale.x <= .51f && scale.z > 2.4f;
                if (scale.y < 3.5f || scale.y > 10f || !(alongX || alongZ)) continue;
                float bottom = item.position.y - scale.y * .5f;
                // Only walls whose base lies within .22 of floor levels 0, 7, -7, -6 or -3.2
                // qualify.
                if (Mathf.Abs(bottom) > .22f && Mathf.Abs(bottom - 7f) > .22f && Mathf.Abs(bottom + 7f) > .22f &&
                    Mathf.Abs(bottom + 6f) > .22f && Mathf.Abs(bottom + 3.2f) > .22f) continue;
                float length = alongX ? scale.x : scale.z; float thickness = alongX ? scale.z : scale.x;
                if (length > 100f) continue;
                bool scienceWall = key == "alpine_observatory" && ScienceTechnicalWall(nm);
                if (scienceWall) renderer.sharedMaterial = Mat(new Color(.64f, .69f, .66f));
                // Bays are spaced near 3.8 m (3.3 in the archive), at least one. For example a 12
                // m wall gives 12/3.8 = 3.16, so 3 bays with a 4 m advance.
                int bays = Mathf.Max(1, Mathf.RoundToInt(length / (archive ? 3.3f : 3.8f)));
                float advance = length / bays;
                // Runs once per face: side -1 and side +1.
                for (int side = -1; side <= 1; side += 2)
                {
                    Transform relief = SetRoot(nm + "_ArchitecturalRelief" + side, item.position, 0f);
                    // Walls along Z get a 90° yaw so the relief's local X always runs along the
                    // wall length.
                    relief.rotation = item.rotation * (alongX ? Quaternion.identity : Quaternion.Euler(0f, 90f, 0f));
                    // Offsets the relief half the thickness plus .065 outward, so it stands just
                    // proud of that face.
                    float d = side * (thickness * .5f + .065f);
                    // Heights are computed from the wall centre, so front is the wall's base.
                    float front = -scale.y * .5f;
                    if (scienceWall)
                    {
                        Material joint = Mat(new Color(.38f, .48f, .46f));
                        // Joints go only at the inner bay boundaries, giving bays - 1 joints, with
                        // the service rail at LD_H above the base.
                        for (int bay = 1; bay < bays; bay++)
                            Detail(relief, "SciencePanelJoint", V(-length * .5f + advance * bay, front + 3.0f, d),
                                V(.045f, 2.95f, .025f), joint);
                        Detail(relief, "ScienceServiceRail", V(0, front + LD_H, d), V(length, .065f, .055f), detailMaterial);
                    }
                    else if (archive)
                    {
                        // Hems sit .2 inside the bottom and top edges; each bay centre gets a pair
                        // of seams .065 apart.
                        foreach (float h in new[] { front + .20f, scale.y * .5f - .20f })
                            Detail(relief, "CanvasBoundHem", V(0, h, d), V(length, .075f, .035f), carriageGlass);
                        for (int bay = 0; bay < bays; bay++)
                        {
                            float local = -length * .5f + advance * (bay + .5f);
                            Detail(relief, "CanvasDoubleSeam", V(local, 0, d), V(.048f, scale.y - .4f, .028f), carriageGlass);
                            Detail(relief, "CanvasDoubleSeam", V(local + .065f, 0, d), V(.018f, scale.y - .4f, .028f), detailMaterial);
                        }
                    }
                    else
                    {
                        // These four palazzo divide segments get one heavier frame on a single
                        // face instead of the double thin frame.
                        bool singleHeavyMoulding = key == "venetian_palazzo" &&
                            ((nm == "EastWingDivide_Segment_1" || nm == "EastWingDivide_Segment_2") && side == -1 ||
                             (nm == "WestWingDivide_Segment_1" || nm == "WestWingDivide_Segment_2") && side == 1);
                        float lineW = singleHeavyMoulding ? .085f : .035f;
                        float lineT = singleHeavyMoulding ? .060f : .038f;
                        float lowerY = front + 1.80f;
                        // Panels span from 1.8 above the base up to the lower of top - .6 or base
                        // + 4.35. A 5.5 m wall gives -0.95 to 1.6.
                        float upperY = Mathf.Min(scale.y * .5f - .6f, front + 4.35f);
                        // If the panel would be under .6 tall this face is skipped, though its
                        // empty relief root has already been created.
                        if (upperY - lowerY < .6f) continue;
                        for (int bay = 0; bay < bays; bay++)
                        {
                            float barY = -length * .5f + advance * (bay + .5f);
                            // Each panel is the bay width less .46; the second frame is inset .085
                            // on every edge.
                            float depth = advance - .46f;
                            foreach (float outer in (singleHeavyMoulding ? new[] { 0f } : new[] { 0f, .085f }))
                            {
                                foreach (float outerY in new[] { lowerY + outer, upperY - outer })
                                    Detail(relief, "RaisedPictureMoulding", V(barY, outerY, d),
                                        V(depth - 2 * outer, lineW, lineT), detailMaterial);
                                foreach (float edge in new[] { -depth * .5f + outer, depth * .5f - outer })
                                    Detail(relief, "RaisedPictureMoulding", V(barY + edge, (upperY + lowerY) * .5f, d),
                                        V(lineW, upperY - lowerY - 2 * outer, lineT), detailMaterial);
                            }
                            if (key == "art_deco_theatre")   // restrained radial crown
                                for (int i = -2; i <= 2; i++)
                                    Detail(relief, "DecoCrownRay", V(barY, upperY - .28f, d + side * .03f), V(.035f, .30f, .035f), Brass)
                                        .transform.localRotation = Quaternion.Euler(0, 0, i * 18f);
                            if (key == "venetian_palazzo")   // no trabeation: slender faceted pilasters
                            {
                                // A pilaster sits .16 in from each bay's left edge, and the last
                                // bay adds one at the right end, giving bays + 1 pilasters.
                                float x = -length * .5f + advance * bay + .16f;
                                Detail(relief, "PalazzoPilaster", V(x, front + 2.45f, d), V(.23f, 4.35f, .12f), detailMaterial);
                                Detail(relief, "PilasterCapital", V(x, front + 4.58f, d + side * .035f), V(.36f, .15f, .20f), detailMaterial);
                                if (bay == bays - 1)
                                {
                                    x = length * .5f - .16f;
                                    Detail(relief, "PalazzoPilaster", V(x, front + 2.45f, d), V(.23f, 4.35f, .12f), detailMaterial);
                                    Detail(relief, "PilasterCapital", V(x, front + 4.58f, d + side * .035f), V(.36f, .15f, .20f), detailMaterial);
                                }
                            }
                        }
                    }
                }
            }
            AddRoomReflectedLight(key);
        }
        /// <summary>
        /// Adds one shadowless point light per catalogued room of the environment, 1.65 above the
        /// room bounds centre, except the three named open spaces.
        /// </summary>
        void AddRoomReflectedLight(string key)
        {
            foreach (EnvironmentRoomCatalog.Room r in EnvironmentRoomCatalog.ForEnvironment(key))
            {
                // Exposed decks and open spaces get no bounce light.
                if (r.Name == "Sun deck" || r.Name == "Survey route" || r.Name == "Courtyard")
                    continue;
                Bounds b = r.Bounds;
                GameObject g = new GameObject("ReflectedRoomLight_" + r.Name);
                g.transform.SetParent(_root, false);
                g.transform.localPosition = new Vector3(b.center.x, b.center.y + 1.65f, b.center.z);
                Light light = g.AddComponent<Light>();
                light.type = LightType.Point;
                // Alpine rooms get a cool tint; every other environment a warm one.
                light.color = key == "alpine_observatory" ? new Color(.73f, .86f, 1f) : new Color(1f, .89f, .73f);
                light.intensity = .65f;
                // Range is two thirds of the smaller horizontal size, clamped to 4 to 14. A 10 x
                // 20 room gives 6.6, a 5 x 5 room 4, and a 30 x 40 room 14.
                light.range = Mathf.Clamp(Mathf.Min(b.size.x, b.size.z) * .66f, 4f, SUN);
                light.shadows = LightShadows.None;
            }
        }
        /// <summary>
        /// Refits the desert camp's archive trailer with functional furniture, steel finishes, wall
        /// panelling, a ceiling grid and task lights.
        /// </summary>
        void FinishArchiveTrailer(string key)
        {
            if (key != "desert_excavation") return;
            // All five fixture prefabs must load before anything is retired.
            foreach (string fixture in new[] { "ArchivalFlatFiles", "ArchiveBoxShelving", "DocumentCaptureDesk", "ArchiveTransferCart", "ServiceCeilingCassette" })
                if (Resources.Load<GameObject>("Atelier/" + fixture) == null) return;
            // Remove only the fabric assemblies. Their fixed posts and masts would
            // otherwise pass through/behind the new functional camp furniture.
            RetireProp("ArchiveScanner");
            RetireProp("ArchiveCases");
            foreach (Transform child in _root)
                if (child.name == "CampCanvasAwning" && Vector2.Distance(new Vector2(child.position.x, child.position.z),
                    new Vector2(-51, -5)) < .1f)
                    child.gameObject.SetActive(false);
            WorkroomProp("DocumentCaptureDesk", "ArchiveDocumentCapture", V(STERN_Z, .09f, -8), 0f);
            WorkroomProp("ArchiveBoxShelving", "ArchiveShelvingSouth", V(-58.25f, .09f, -7.9f), 90f);
            WorkroomProp("ArchiveBoxShelving", "ArchiveShelvingNorth", V(-58.25f, .09f, -.9f), 90f);
            WorkroomProp("ArchivalFlatFiles", "ArchiveFlatFilesSouth", V(-53, .09f, -10.8f), 0f);
            WorkroomProp("ArchivalFlatFiles", "ArchiveFlatFilesNorth", V(-53, .09f, .85f), 180f);
            WorkroomProp("ArchiveTransferCart", "ArchiveTransferCart", V(-46.4f, .09f, -.2f),
                180f);
            Transform finish = SetRoot("ArchiveFinishes", Vector3.zero, 0);
            Material steel = Mat(new Color(.65f,.66f,.60f)), panel = Mat(new Color(.35f,.41f,.33f)), dark = Mat(new Color(.19f,.23f,.21f)), seam = Mat(new Color(.36f,.38f,.35f));
            // Any Archive-prefixed child with a compass word in its name, such as trailer wall
            // pieces, is recoloured to the same steel.
            foreach (Transform child in _root)
                if (child.name.StartsWith("Archive") && (child.name.Contains("West") || child.name.Contains("East") ||
                    child.name.Contains("North") || child.name.Contains("South")))
                {
                    Renderer r = child.GetComponent<Renderer>();
                    if (r != null) r.sharedMaterial = steel;
                }
            // ArchiveRoof and ArchiveTrailerFloor must already exist under _root, since Find's
            // result is used directly; the roof renderer is switched on here.
            Renderer roof = _root.Find("ArchiveRoof").GetComponent<Renderer>();
            roof.enabled = true; roof.sharedMaterial = steel;
            _root.Find("ArchiveTrailerFloor").GetComponent<Renderer>().sharedMaterial =
                Mat(new Color(.46f,.47f,.42f));
            // Thin recessed seams make each floor/wall bay read as a replaceable
            // service-cabin module.
            foreach (float x in new[] { -57f, -54f, -51f, STERN_Z, -45f })
                Detail(finish, "FloorJoint", V(x, .093f, -5f), V(.012f, .004f, 13.7f), seam);
            foreach (float z in new[] { -9f, -5f, -1f })
                Detail(finish, "FloorJoint", V(-51f, .093f, z), V(15.7f, .004f, .012f), seam);
            foreach (float z in new[] { -11.84f, 1.84f })
            {
                Detail(finish, "LowerWall", V(-51, .7f, z), V(15.72f, 1.2f, .025f), panel);
                Detail(finish, "WallCap", V(-51, 1.32f, z), V(15.72f, .045f, .06f), dark);
                Detail(finish, "Skirting", V(-51, .18f, z), V(15.72f, .18f, .075f), dark);
            }
            Detail(finish, "LowerWall", V(-58.84f, .7f, -5), V(.025f, 1.2f, 13.7f), panel);
            Detail(finish, "WallCap", V(-58.84f, 1.32f, -5), V(.06f, .045f, 13.7f), dark);
            Detail(finish, "Skirting", V(-58.84f, .18f, -5), V(.075f, .18f, 13.7f), dark);
            // The east end gets two 4.65 m panels centred at z -9.5 and -0.5, leaving a gap of
            // about 4.35 m between -7.175 and -2.825.
            foreach (float z in new[] { -9.5f, -.5f })
            {
                Detail(finish, "LowerWall", V(-43.16f, .7f, z), V(.025f, 1.2f, 4.65f), panel);
                Detail(finish, "WallCap", V(-43.16f, 1.32f, z), V(.06f, .045f, 4.65f), dark);
                Detail(finish, "Skirting", V(-43.16f, .18f, z), V(.075f, .18f, 4.65f), dark);
            }
            // 16 ceiling cassettes (~3.93 x 3.43 m); their Atelier_Steel materials
            // are swapped for one semi-gloss sage steel.
            Material steelCeiling = Mat(new Color(.38f,.43f,.40f)); steelCeiling.SetFloat("_Smoothness", .20f);
            // A 4 x 4 grid of 3.93 x 3.43 cells starting at x -58.86, z -11.86 covers the ceiling
            // to x -43.14, z 1.86. Cell (0,0) is centred at x -56.895, z -10.145.
            for (int ceilingX=0; ceilingX<4; ceilingX++) for (int ceilingZ=0; ceilingZ<4; ceilingZ++)
            {
                Transform bay = WorkroomProp("ServiceCeilingCassette", "ArchiveCeilingBay",
                    V(-58.86f + (ceilingX+.5f)*3.93f, 4.34f, -11.86f + (ceilingZ+.5f)*3.43f), 0f);
                // These scales equal 3.93/4 and 3.43/4.
                bay.localScale = V(.9825f, 1f, .8575f);
                foreach (Renderer rr in bay.GetComponentsInChildren<Renderer>())
                {
                    // sharedMaterials returns a copy of the array, so the edited array must be
                    // assigned back for the swap to take effect.
                    Material[] mats = rr.sharedMaterials;
                    for (int i=0;i<mats.Length;i++) if (mats[i].name.StartsWith("Atelier_Steel")) mats[i]=steelCeiling;
                    rr.sharedMaterials = mats;
                }
            }
            // One suspended task fixture per work zone, lit by a downward spot.
            foreach (Vector3 p in new[] { V(STERN_Z, 3.82f,-8), V(-53,3.82f,-10), V(-53,3.82f,0),
                V(-56.3f,3.82f,-7.9f), V(-56.3f,3.82f,-.9f), V(-46.4f,3.82f,-.2f) })
            {
                Transform f = SetRoot("ArchiveTaskFixture", p, 0);
                Detail(f, "Suspension", V(0,.26f,0), V(.035f,.52f,.035f), chrome);
                Detail(f, "LinearHousing", Vector3.zero, V(1.6f,.10f,.25f), panel);
                Detail(f, "SoftDiffuser", V(0,-.06f,0), V(1.48f,.025f,.19f), Glow(new Color(.82f,.82f,.71f)));
                // The light object's own renderer is hidden, and it is turned into a downward spot
                // (pitch 90) with a 105° outer and 75° inner cone.
                Light work = PtLight("ArchiveTaskLight", p+V(0,-.1f,0), .03f,
                    new Color(1f,.98f,.88f), .55f, WALL_H).GetComponent<Light>();
                work.GetComponent<Renderer>().enabled = false;
                work.type = LightType.Spot; work.transform.rotation = Quaternion.Euler(90,0,0);
                work.spotAngle=105; work.innerSpotAngle=75; work.shadows=LightShadows.None;
            }
        }
        /// <summary>
        /// Runs the workroom, science and wellness finishing first, then key-specific swaps of
        /// primitive furniture for placed models.
        /// </summary>
        void FinishAtelierFeatures(string key)
        {
            FinishWorkrooms(key);
            FinishScienceRooms(key);
            FinishWellnessRooms(key);
            if (key == "alpine_observatory")
            {
                // A real FBX telescope on the northern axis of the dome.
                if (AtelierModels.Place("MeridianTelescope", _root,
                    "MeridianObservatoryTelescope", V(0, .13f, 29f), 28f) != null)
                {
                    // The old tube, pedestal and trunnions must not survive beside
                    // or through the Atelier instrument.
                    HideRenderers(_root.Find("CaelumRefractor"));
                    Transform oldSightGroup = _root.Find("PrimaryTelescope");
                    if (oldSightGroup != null)
                        foreach (Collider collider in oldSightGroup.GetComponents<Collider>()) collider.enabled = false;
                    Transform unanchored = _root.Find("DomeMeridianPlinth/TelescopePedestal");
                    HideRenderers(unanchored);
                    if (unanchored != null)
                        foreach (Collider collider in unanchored.GetComponents<Collider>()) collider.enabled = false;
                    Transform plinth = _root.Find("DomeMeridianPlinth");
                    if (plinth != null)
                        foreach (Transform child in plinth)
                            if (child.name == "Trunnion") HideRenderers(child);
                }
            }
                        if (key == "yacht")
            {
                FinishYachtArchiveCabinets();
                // Lounge arm chairs and both pianos swap in FBX models at the same
                // spots; the primitive originals are hidden.
                foreach (string armName in new[] { "Salon_Arm1", "Salon_Arm2", "Lib_Arm1", "Lib_Arm2" })
                {
                    Transform arm = _root.Find(armName);
                    if (arm == null) continue;
                    // Salon chairs are turned -90° and library chairs 180°; each sits on the floor
                    // at the old arm's X and Z.
                    float seatYaw = armName.StartsWith("Salon") ? -90f : 180f;
                    Transform ch = AtelierModels.Place("ClubChair", _root, armName + "_Atelier",
                        V(arm.position.x, 0, arm.position.z), seatYaw);
                    if (ch == null) continue;
                    // The arm, its B part and its support are hidden; HideRenderers ignores any
                    // that Find did not locate.
                    HideRenderers(arm); HideRenderers(_root.Find(armName + "B")); HideRenderers(_root.Find(armName + "_Support"));
                    // Only colliders on the chair's root object are disabled, not on its children.
                    foreach (Collider c in ch.GetComponents<Collider>()) c.enabled = false;
                }
                foreach (string pName in new[] { "Piano", "BowPiano" })
                {
                    Transform piano = _root.Find(pName);
                    if (piano == null) continue;
                    if (AtelierModels.Place("GrandPiano", _root, pName + "_Atelier",
                        V(piano.position.x, 0, piano.position.z), 0f) == null) continue;
                    HideRenderers(piano);
                    // Legs L1 to L3 are hidden with the body; the salon piano also hides its
                    // separate finish piece.
                    for (int leg = 1; leg <= 3; leg++) HideRenderers(_root.Find(pName + "L" + leg));
                    if (pName == "Piano") HideRenderers(_root.Find("SalonGrandPianoFinish"));
                }
            }
            // Theatre: each upholstered auditorium seat gets an FBX club chair in
            // its place; the primitive seat is hidden.
            if (key == "art_deco_theatre")
                foreach (Transform t in _root.GetComponentsInChildren<Transform>())
                    if (t.name == "UpholsteredAuditoriumSeat")
                    {
                        Transform seat = AtelierModels.Place("ClubChair", _root, "AtelierAuditoriumSeat", t.localPosition, 0f);
                        if (seat == null) continue;
                        seat.localScale = V(2.0f, 1.7f, 1.65f);   // auditorium cradle seat
                        foreach (Collider c in seat.GetComponents<Collider>()) c.enabled = false;
                        HideRenderers(t);
                    }
        }

        // Replaces the yacht's primitive library and study shelves with FBX
        // archive cabinets.
        void FinishYachtArchiveCabinets()
        {
            // Without the cabinet prefab the old shelves stay. Otherwise every LibraryVolumes
            // child is deactivated before the shelves are retired.
            if (Resources.Load<GameObject>("Atelier/ArchiveCabinet") == null) return;
            foreach (Transform child in _root) if (child.name == "LibraryVolumes") child.gameObject.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                RetireProp("BkShelf_" + i);
                for (int j = 0; j < 4; j++) RetireProp(string.Format("BkS_{0}_{1}", i, j));
                // Library cabinets stand at z -37.5, -33.5 and -29.5, turned 90°.
                EpisodeShelf("LibraryArchiveCabinet_" + i, V(-15.4f, .1f, -37.5f + i * 4f), darkWood, 90f);
            }
            for (int i = 0; i < 2; i++)
            {
                // Remove the old shelves and their volumes; the FBX cabinet
                // replaces them.
                RetireProp("StShelf_" + i);
                RetireProp("StShelf_" + i + "_Volumes");
                for (int j = 0; j < 4; j++) RetireProp(string.Format("StS_{0}_{1}", i, j));
                // Study cabinets are at x -9.6 and -5.6 on the upper deck level plus .1, turned
                // 180°.
                EpisodeShelf("StudyArchiveCabinet_" + i, V(-9.6f + i * 4f, 7.1f, 29.68f), darkWood, 180f);
            }
        }

        /// <summary>
        /// Disables every renderer on root and its active descendants and accepts null; colliders
        /// are left on, so hidden pieces still block.
        /// </summary>
        static void HideRenderers(Transform root)
        {
            if (root == null) return;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>()) r.enabled = false;
        }
    }
}
