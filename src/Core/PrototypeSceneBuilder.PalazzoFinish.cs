/*
 * Adds scene-specific finishing passes to the prototype scene. Each method that takes a scene key
 * returns unless the key names its scene. It then checks that every Atelier prefab it needs loads
 * from Resources, and returns with nothing changed if any is missing. After that it hides or
 * retires placeholder objects under _root, found by exact name or position, and puts Atelier
 * models, labels, lights and generated geometry in their place. Nested helpers run their own
 * prefab checks, so one finish can stop early without blocking the helpers called after it.
 */
namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Finishes the observatory legal workroom. It runs only for "alpine_observatory" and only
        /// when all five prefabs load.
        /// </summary>
        void FinishObservatoryWorkrooms(string key)
        {
            if (key != "alpine_observatory") return;
            // An all-or-nothing check: one missing prefab leaves the original worktable and
            // lighting untouched.
            foreach (string part in new[] { "CaelumLegalDesk", "CaelumDocumentSet",
                "CaelumFileCredenza", "CaelumPlateBench", "FanChair" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                    "Atelier/" + part) == null) return;
            // The worktable is retired before its replacements go in, so the old and new desks
            // never overlap.
            RetireProp("LegalWorktable");
            WorkroomProp("CaelumLegalDesk", "CaelumLegalWritingDesk",
                V(28f, 0.11f, 1.3f), 0f);
            // Shares the desk's x and z and rises 1.164 above the desk's base height of 0.11,
            // which puts the documents at y 1.274.
            WorkroomProp("CaelumDocumentSet", "CaelumLegalDocuments",
                V(28f, 0.11f + 1.164f, 1.3f), 0f);
            WorkroomProp("FanChair", "CaelumLegalChair", V(27.6f, 0.11f, 2.7f), 180f);
            WorkroomProp("CaelumFileCredenza", "CaelumLegalFiles",
                V(28f, 0.11f, 6.25f), 180f);
            WorkroomProp("CaelumPlateBench", "CaelumArchiveInspection",
                V(28.5f, 0.11f, 8.3f), 0f);
            ScienceTaskLight("LegalDesk", V(28f, 3.8f, 0.32f), 0f, 6f, false);
            ScienceTaskLight("PlateBench", V(28.5f, 3.8f, 8f - 0.68f), 0f, 12f, false);
            // Called only after the checks above pass; it still handles its own shelf placement
            // failing.
            FinishLegalReference();
        }
        void FinishLegalReference()
        {
            // A null result means the shelf model could not be placed, so no labels are attached.
            UnityEngine.Transform shelf = AtelierModels.Place("CaelumLegalReferenceShelf",
                _root, "CaelumLegalReference", V(28f, 1.85f, 0.15f), 0f);
            if (shelf == null) return;
            RecordsLabel(shelf, "ReferenceTitle", "REFERENCE LIBRARY", V(0f, 1.42f, 0.503f), 1.95f, 0.09f, 0.45f);
            // Per-volume heights make the spine labels sit at uneven heights. Each y is 0.16 + h ×
            // 0.64, so 0.92 gives 0.749 and 1.10 gives 0.864.
            float[] heights = { 0.92f, 1.04f, 0.98f, 1.10f, 1.02f };
            // Volumes are numbered in reverse: i = 0 gets "05" at x -1.2, and i = 4 gets "01" at x
            // -0.08, at steps of 0.28.
            for (int i = 0; i < 5; i++)
                RecordsLabel(shelf, "ReferenceVolume_" + i, "0" + (5 - i), V(-1.2f + i * 0.28f, 0.16f + heights[i] * 0.64f, 0.484f), 0.115f, 0.16f, 0.31f)
                    .color = new UnityEngine.Color(0.16f, 0.23f, 0.22f);
            // The three folios are labelled "01" to "03" upward, stacked at y 0.26, 0.48 and 0.70
            // on the shelf's right side at x 0.91.
            for (int i = 0; i < 3; i++)
                RecordsLabel(shelf, "ReferenceFolio_" + i, "0" + (i + 1), V(0.91f, 0.26f + i * 0.22f, 0.493f), 0.24f, 0.05f, 0.25f)
                    .color = new UnityEngine.Color(0.16f, 0.23f, 0.22f);
        }

        /// <summary>
        /// Replaces the excavation camp's donor station with the expedition pavilion. It runs only
        /// for "desert_excavation" and only when all four prefabs load.
        /// </summary>
        void FinishOperationsCamp(string key)
        {
            if (key != "desert_excavation") return;
            foreach (string part in new[] { "ExpeditionPavilion", "FieldSatelliteDish",
                "FieldRadioDesk", "FieldPlanningBoard" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                    "Atelier/" + part) == null) return;
            foreach (string name in new[] { "DonorStationRoof", "SatelliteMast",
                "SatelliteDish", "JournalCallDesk", "DonorCallDesk" })
                RetireProp(name);
            // Only direct children of _root are tested. Because && binds tighter than ||, the 0.1
            // distance test applies only to CampCanvasAwning: every DonorPost_ and DonorRearPost_
            // child is hidden wherever it stands, but only the awning centred on (0, -43) in XZ.
            foreach (var t in _root.GetComponentsInChildren<UnityEngine.Transform>())
                if (t.parent == _root && (t.name.StartsWith("DonorPost_")
                    || t.name.StartsWith("DonorRearPost_")
                    || t.name == "CampCanvasAwning"
                    && UnityEngine.Vector2.Distance(
                        new UnityEngine.Vector2(t.position.x, t.position.z),
                        new UnityEngine.Vector2(0, -43)) < .1f)) t.gameObject.SetActive(false);
            WorkroomProp("ExpeditionPavilion", "OperationsPavilion",
                V(0, 0.07f, -43f), 0f);
            // The anchor pads, deck joints and satellite foundation are grouped under this new
            // root.
            UnityEngine.Transform parent = SetRoot("OperationsCampFinishes",
                UnityEngine.Vector3.zero, 0);
            UnityEngine.Material metal = Mat(new UnityEngine.Color(0.54f, .5f, .37f));
            UnityEngine.Material ribMaterial = Mat(new UnityEngine.Color(.3f, .36f, .22f));
            // The four anchor pads go at the pavilion corners, x ±9.1 and z -48.7 / -37.3.
            foreach (float x in new[] { -9.1f, 9.1f })
                foreach (float z in new[] { -48.7f, -37.3f })
                    Detail(parent, "PavilionAnchorPad", V(x, .005f, z),
                        V(.48f, .13f, .53f), metal);
            // Only the two way lights at x ±5.4, z -41 are moved. Each keeps its side through Sign
            // and goes to x ±7, z -44.5, outside the pavilion footprint.
            foreach (var t in _root.GetComponentsInChildren<UnityEngine.Transform>())
                if (t.parent == _root && t.name == "CampWayLight"
                    && UnityEngine.Mathf.Abs(t.position.z + 41) < .1f
                    && UnityEngine.Mathf.Abs(UnityEngine.Mathf.Abs(t.position.x) - 5.4f) < .1f)
                    t.position = V(UnityEngine.Mathf.Sign(t.position.x) * 7f, .07f, -44.5f);
            // DonorStationFloor must exist under _root, because the Find result is used without a
            // check.
            _root.Find("DonorStationFloor").GetComponent<UnityEngine.Renderer>().sharedMaterial =
                Mat(new UnityEngine.Color(.47f, .43f, .32f));
            UnityEngine.Material jointMaterial = Mat(new UnityEngine.Color(.35f, .32f, .24f));
            // Seven joints run along z at x -6, -4, …, 6, each 8.85 long and centred on z -43.
            for (int i = 1; i < 8; i++)
                Detail(parent, "DeckPanelJoint", V(-8 + i * 2, .073f, -43),
                    V(.014f, .004f, 8.85f), jointMaterial);
            // Two cross joints at z -44.5 and -41.5 span 15.85 in x, splitting the deck into
            // thirds.
            for (int i = 1; i < 3; i++)
                Detail(parent, "DeckPanelJoint", V(0, .073f, -47.5f + i * 3),
                    V(15.85f, .004f, .014f), jointMaterial);
            // The two radio desks stand at x ±5 with yaws 180° apart, so they are mirror-turned
            // about the pavilion centre.
            OperationsRadioDesk("OperationsJournalRadio", V(-5, .07f, -43), 90, ribMaterial);
            OperationsRadioDesk("OperationsDonorRadio", V(5, .07f, -43), -90, ribMaterial);
            UnityEngine.Transform board = WorkroomProp("FieldPlanningBoard",
                "OperationsTerrainBoard", V(-6, .07f, -39.4f), 180);
            PresentationLabel(board, V(0, 2.89f, .138f), new UnityEngine.Vector2(1.74f, .13f),
                "FIELD PLANNING", 1.05f);
            // The foundation shares the dish's XZ, so the dish stands on it.
            Detail(parent, "SatelliteFoundation", V(10.6f, .005f, -42),
                V(2.35f, .13f, 2.35f), metal);
            WorkroomProp("FieldSatelliteDish", "OperationsSatellite",
                V(10.6f, .07f, -42), 145);
            // The lamp is found by its exact name. If present, it is lifted over the pavilion
            // centre and warmed; if absent, it is skipped.
            UnityEngine.Transform lamp = _root.Find("CampLamp_0_-43");
            if (lamp != null)
            {
                lamp.position = V(0, 3.95f, -43f);
                lamp.GetComponent<UnityEngine.Light>().color = new UnityEngine.Color(1, .85f, .6f);
            }
            UnityEngine.Transform signGroup = _root.Find("Sign_QASR ILYUN OPERATIONS");
            if (signGroup != null)
            {
                signGroup.position = V(0, 5.35f, -47.15f);
                // Hiding SignMount leaves the sign floating; the two hangers added below at x
                // ±0.95 hold it instead, using the class's shared chrome material.
                foreach (UnityEngine.Transform child in signGroup)
                    if (child.name == "SignMount") child.gameObject.SetActive(false);
                foreach (float x in new[] { -.95f, .95f })
                    Detail(signGroup, "PavilionSignHanger", V(x, .34f, .1f),
                        V(.035f, .22f, .035f), chrome);
            }
        }

        /// <summary>
        /// Places one radio desk from the FieldRadioDesk prefab, adds a "STANDBY" label, and adds a
        /// task lamp that uses the given enamel material.
        /// </summary>
        void OperationsRadioDesk(string name, UnityEngine.Vector3 position, float yaw,
            UnityEngine.Material enamel)
        {
            UnityEngine.Transform desk = WorkroomProp("FieldRadioDesk", name, position, yaw);
            PresentationLabel(desk, V(-.77f, 1.69f, .169f), new UnityEngine.Vector2(.52f, .16f),
                "STANDBY", .45f);
            // Recolours the first TextMeshPro found under the desk in hierarchy order.
            desk.GetComponentInChildren<TMPro.TextMeshPro>().color =
                new UnityEngine.Color(.77f, .85f, .77f);
            TaskLamp(desk, V(1.29f, 1.158f, -.39f), enamel);
        }

        /// <summary>
        /// Replaces the primitive courtyard fountain, mosaic and orange trees with sculpted models
        /// and water materials. It runs only for "venetian_palazzo".
        /// </summary>
        void FinishPalazzoCourtyard(string key)
        {
            if (key != "venetian_palazzo") return;
            foreach (string model in new[] { "PalazzoCarvedFountain",
                "PalazzoOrangeTree" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                        "Atelier/" + model) == null) return;
            // The mosaic and compass inlay are hidden only when the paving actually placed;
            // CourtyardMosaic must then exist.
            if (AtelierModels.Place("PalazzoCourtyardPaving", _root,
                    "PalazzoCutStonePaving", V(0, .015f, 0), 0) != null)
            {
                _root.Find("CourtyardMosaic").GetComponent<UnityEngine.Renderer>().enabled = false;
                UnityEngine.Transform inlay = _root.Find("CompassFloorInlay");
                if (inlay != null) inlay.gameObject.SetActive(false);
            }
            // Disabling only the Renderer keeps these objects active, so any colliders on them
            // stay in effect under the new models.
            foreach (string primitive in new[] { "CourtyardFountain", "CourtyardFigure" })
                _root.Find(primitive).GetComponent<UnityEngine.Renderer>().enabled = false;
            // Every direct child with one of these names is hidden, including repeated names such
            // as several SmallOrange objects.
            foreach (UnityEngine.Transform child in _root)
                if (child.name == "CourtyardFountainFinish"
                    || child.name == "FountainStoneRim"
                    || child.name == "CourtyardOrangePlanter"
                    || child.name == "OrangeTreeCrown"
                    || child.name == "SmallOrange")
                    child.gameObject.SetActive(false);
            // The bowl becomes the ripple origin and the parent of the upper water and streams, so
            // it must place whenever the shader loads.
            UnityEngine.Transform bowl = AtelierModels.Place("PalazzoCarvedFountain", _root,
                "PalazzoSculptedFountain", V(0, .05f, 0), 0);
            foreach (float x in new[] { -9f, 9f })
            {
                // The tree at x -9 gets yaw 20 and the tree at x 9 gets yaw 155, so the pair is
                // not identical.
                UnityEngine.Transform tree = AtelierModels.Place("PalazzoOrangeTree", _root,
                    "PalazzoCitrusTree", V(x, .05f, 6f), x < 0 ? 20 : 155);
                UnityEngine.GameObject hull = new UnityEngine.GameObject("CitrusPotCollision");
                hull.transform.SetParent(tree, false);
                // The box is 1 × 0.9 × 1 with its centre at y 0.45, so it spans y 0 to 0.9 in the
                // tree's local space.
                UnityEngine.BoxCollider cover = hull.AddComponent<UnityEngine.BoxCollider>();
                cover.size = V(1, .9f, 1);
                cover.center = V(0, .45f, 0);
            }
            UnityEngine.Shader fountainShader = UnityEngine.Resources.Load<UnityEngine.Shader>(
                "Presentation/Shaders/FountainWater");
            // Without the shader, the models stay swapped but the pool keeps its old material and
            // gets no streams.
            if (fountainShader == null) return;
            UnityEngine.Material waterMaterial = new UnityEngine.Material(fountainShader);
            waterMaterial.name = "CourtyardPoolWater";
            // The ripple origin is the bowl's world position, so the ripples centre on the
            // fountain wherever it sits.
            waterMaterial.SetVector("_RippleOrigin", bowl.position);
            waterMaterial.SetFloat("_ImpactRadius", 1.6f);
            waterMaterial.SetFloat("_ImpactStrength", 1f);
            // Copied from the pool material, so it inherits _RippleOrigin. Only the radius (1.9 ×
            // 0.3 = 0.57) and the strength (0.65) change.
            UnityEngine.Material upperWaterMaterial = new UnityEngine.Material(waterMaterial);
            upperWaterMaterial.name = "CourtyardUpperPoolWater";
            upperWaterMaterial.SetFloat("_ImpactRadius", 1.9f * .3f);
            upperWaterMaterial.SetFloat("_ImpactStrength", .65f);
            // Built fresh from the shader rather than copied, so it carries none of the ripple
            // settings; only _Stream is set.
            UnityEngine.Material streamMaterial = new UnityEngine.Material(fountainShader);
            streamMaterial.name = "CourtyardFlowingWater";
            streamMaterial.SetFloat("_Stream", 1f);
            // CourtyardFountainWater must exist under _root.
            UnityEngine.Renderer poolRenderer = _root.Find("CourtyardFountainWater")
                .GetComponent<UnityEngine.Renderer>();
            poolRenderer.sharedMaterial = waterMaterial;
            poolRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The profile runs from radius 0 to 0.98 at a single height of 2.25, so it describes a
            // flat circle in the bowl's space, built with 64 as the last argument.
            UnityEngine.GameObject upper = StagecraftMesh.Turned(bowl, "FountainUpperWater",
                UnityEngine.Vector3.zero, "palazzo-upper-water",
                new[] { new UnityEngine.Vector2(0, 2.25f),
                    new UnityEngine.Vector2(.98f, 2.25f) },
                upperWaterMaterial, 64);
            upper.GetComponent<UnityEngine.Renderer>().shadowCastingMode =
                UnityEngine.Rendering.ShadowCastingMode.Off;
            for (int i = 0; i < 4; i++)
            {
                // The yaw is in radians, so i = 0..3 gives outward directions +x, +z, -x and -z.
                float yaw = i * UnityEngine.Mathf.PI * .5f;
                UnityEngine.Vector3 outward = V(UnityEngine.Mathf.Cos(yaw), 0,
                    UnityEngine.Mathf.Sin(yaw));
                // Finial streams start 0.35 out at height 2.44 and end 0.57 out at 2.23. Bowl
                // streams start 1.23 out at 2.12 and end 1.60 out at 0.96.
                FountainStream(bowl, "FinialWaterStream", outward, .35f, 2.44f,
                    .22f, .21f, .027f, streamMaterial);
                FountainStream(bowl, "BowlWaterStream", outward, 1.23f, 2.12f,
                    .37f, 1.16f, .022f, streamMaterial);
            }
        }

        /// <summary>
        /// Builds one arcing water jet as a 17-point LineRenderer in the parent's space. It starts
        /// at the given radius and height and moves outward along the radial direction.
        /// </summary>
        void FountainStream(UnityEngine.Transform parent, string name,
            UnityEngine.Vector3 radial, float radius, float height, float reach, float fall,
            float width, UnityEngine.Material material)
        {
            UnityEngine.GameObject stream = new UnityEngine.GameObject(name);
            stream.transform.SetParent(parent, false);
            UnityEngine.LineRenderer line = stream.AddComponent<UnityEngine.LineRenderer>();
            // Local-space points make the stream follow its parent if the fountain moves.
            line.useWorldSpace = false;
            line.positionCount = 17;
            line.sharedMaterial = material;
            line.startWidth = width;
            // The stream tapers to 68% of its width, so 0.027 ends at about 0.018.
            line.endWidth = width * .68f;
            line.numCapVertices = 3;
            line.numCornerVertices = 3;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            for (int i = 0; i < 17; i++)
            {
                // u runs 0 to 1 over the 17 points. Outward travel is linear and the drop is
                // quadratic, which gives a parabola. At u = 0.5 a bowl stream is 1.415 out and
                // 1.83 high.
                float u = i / 16f;
                line.SetPosition(i, radial * (radius + reach * u)
                    + UnityEngine.Vector3.up * (height - fall * u * u));
            }
        }

        /// <summary>
        /// Dresses the palazzo salon's east wall with mirrors, a console and sconces, then adds
        /// seating, decor, ceiling and mirror glass. It runs only for "venetian_palazzo".
        /// </summary>
        void FinishPalazzoSalon(string key)
        {
            if (key != "venetian_palazzo") return;
            foreach (string model in new[] { "PalazzoArchedMirror", "PalazzoConsole",
                "PalazzoTwinSconce" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                        "Atelier/" + model) == null) return;
            // MirroredSalonWall must exist under _root.
            _root.Find("MirroredSalonWall").GetComponent<UnityEngine.Renderer>().enabled = false;
            // The mirror props stand 2.4 apart at z 13.6, 16 and 18.4, matching the glass panels
            // built in AddSalonMirrorSurface.
            foreach (float z in new[] { 13.6f, 16f, 18.4f })
                WorkroomProp("PalazzoArchedMirror",
                    "SalonArchedMirror_" + z, V(39.74f, 1.55f, z), 270);
            WorkroomProp("PalazzoConsole", "SalonMarbleConsole", V(38.9f, 0, 16), 270);
            foreach (float z in new[] { 11.7f, 20.3f })
            {
                UnityEngine.Transform sconce = WorkroomProp("PalazzoTwinSconce",
                    "SalonTwinSconce_" + z, V(39.77f, 2.2f, z), 270);
                foreach (UnityEngine.Renderer renderer in
                         sconce.GetComponentsInChildren<UnityEngine.Renderer>())
                {
                    UnityEngine.Material[] materials = renderer.sharedMaterials;
                    for (int submesh = 0; submesh < materials.Length; submesh++)
                        if (materials[submesh].name == "Atelier_Opal")
                        {
                            UnityEngine.MaterialPropertyBlock glow =
                                new UnityEngine.MaterialPropertyBlock();
                            glow.SetColor("_EmissionColor",
                                new UnityEngine.Color(.72f, .65f, .49f));
                            // The block is set per submesh index, so only the Atelier_Opal slots
                            // get the emission colour. The shared material itself is not changed.
                            renderer.SetPropertyBlock(glow, submesh);
                        }
                }
                // Each sconce gets two shadowless point lights at ±0.42 in its own space, one per
                // arm.
                foreach (float lateralOffset in new[] { -.42f, .42f })
                {
                    UnityEngine.GameObject wash = new UnityEngine.GameObject("SconceWash");
                    wash.transform.SetParent(sconce, false);
                    wash.transform.localPosition = V(lateralOffset, .82f, .45f);
                    UnityEngine.Light light = wash.AddComponent<UnityEngine.Light>();
                    light.type = UnityEngine.LightType.Point;
                    light.color = new UnityEngine.Color(1, .83f, .62f);
                    light.intensity = .65f;
                    light.range = 4.2f;
                    light.shadows = UnityEngine.LightShadows.None;
                }
            }
            WorkroomProp("FanChair", "SalonConversationChairSouth", V(34, 0, 13.4f), -20);
            WorkroomProp("FanChair", "SalonConversationChairNorth", V(34, 0, 18.6f), 200);
            BorderedRug(V(34.8f, .016f, 16), 7, 7.8f, Mat(new UnityEngine.Color(.17f, .29f, .25f)));
            // StoneCoffeeTable is not part of the prefab check above.
            WorkroomProp("StoneCoffeeTable", "SalonConversationTable", V(34.5f, 0, 16), 90);
            // The three calls run independently, so an early return inside AddSalonDecor does not
            // stop the ceiling or the mirror glass.
            AddSalonDecor();
            AddSalonCeiling();
            AddSalonMirrorSurface();
        }

        /// <summary>
        /// Adds the console ceramics and relief panels on the divider walls, hides the salon
        /// stretch of the east-wall relief, and adds a cornice. It returns first if any of the four
        /// prefabs is missing.
        /// </summary>
        void AddSalonDecor()
        {
            string[] reliefs = { "PalazzoBotanicalRelief", "PalazzoFernRelief",
                "PalazzoLaurelRelief" };
            foreach (string part in reliefs)
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                        "Atelier/" + part) == null) return;
            if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                    "Atelier/SalonCeramicArrangement") == null) return;
            WorkroomProp("SalonCeramicArrangement", "SalonConsoleCeramics",
                V(38.9f, 1.34f, 16.8f), 270);
            foreach (string divider in new[] { "AuthenticationSalonDivide_Segment_0",
                "AuthenticationSalonDivide_Segment_End" })
            {
                // The wall must exist, because its scale and position are read without a check.
                UnityEngine.Transform wall = _root.Find(divider);
                UnityEngine.Transform architecture = _root.Find(divider + "_ArchitecturalRelief1");
                if (architecture != null)
                    foreach (UnityEngine.Transform child in architecture)
                        if (child.name == "RaisedPictureMoulding")
                            child.gameObject.SetActive(false);
                // Panels get about 3.8 of wall each, with at least one. A wall scaled 8 in x gives
                // round(2.1) = 2 panels of width 4, centred 2 either side of the wall's centre.
                int pictures = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.RoundToInt(
                    wall.localScale.x / 3.8f));
                float width = wall.localScale.x / pictures;
                for (int i = 0; i < pictures; i++)
                {
                    float x = wall.localPosition.x - wall.localScale.x * .5f
                        + width * (i + .5f);
                    // The relief models cycle by i % 3 and restart for each wall. The 0.92 x scale
                    // leaves a gap between neighbouring panels.
                    WorkroomProp(reliefs[i % reliefs.Length],
                        "SalonBotanicalPanel_" + x, V(x, 2.02f, 11.2f), 0)
                        .localScale = V(.92f, 1, 1);
                }
            }
            UnityEngine.Transform eastWall = _root.Find(
                "PalazzoEastWall_ArchitecturalRelief-1");
            if (eastWall != null)
                foreach (UnityEngine.Transform child in eastWall)
                {
                    UnityEngine.Renderer renderer = child.GetComponent<UnityEngine.Renderer>();
                    // Only children whose world bounds lie wholly within z 11 to 21 are hidden,
                    // which clears the salon length of the wall for the mirrors.
                    if (renderer != null && renderer.bounds.min.z >= 11f
                        && renderer.bounds.max.z <= 21f)
                        child.gameObject.SetActive(false);
                }
            UnityEngine.Transform cornice = SetRoot("SalonMirrorCornice",
                UnityEngine.Vector3.zero, 0);
            // The cornice is 9.6 long and centred on z 16, so it spans z 11.2 to 20.8 above the
            // mirrors.
            Detail(cornice, "Walnut cornice", V(39.76f, 5.08f, 16),
                V(.13f, .15f, 9.6f), Mat(new UnityEngine.Color(.22f, .12f, .07f)));
            Detail(cornice, "Gilt cornice bead", V(39.675f, 5.01f, 16),
                V(.038f, .032f, 9.6f), Brass);
        }

        void AddSalonCeiling()
        {
            UnityEngine.Material stucco = Mat(new UnityEngine.Color(.69f, .65f, .54f));
            UnityEngine.Material coffer = Mat(new UnityEngine.Color(.35f, .43f, .37f));
            // The slab spans x 14 to 40 and z 11 to 21, with its underside at 6.82.
            Box("SalonCeiling", V(27, 6.94f, 16), V(26, .24f, 10), stucco, false);
            UnityEngine.Transform coffers = SetRoot("SalonCeilingCoffers",
                UnityEngine.Vector3.zero, 0);
            // Rails centred at 6.73 and 0.18 tall span 6.64 to 6.82, so they sit flush under the
            // slab.
            foreach (float z in new[] { 11.25f, 16f, 20.75f })
                Detail(coffers, "CofferLongRail", V(27, 6.73f, z), V(25.6f, .18f, .14f), coffer);
            foreach (float x in new[] { 14.3f, 21, 27.5f, 34.5f, 39.7f })
                Detail(coffers, "CofferCrossRail", V(x, 6.73f, 16),
                    V(.14f, .18f, 9.6f), coffer);
            // The chandeliers hang at x 21 and 34.5, both positions of cross rails.
            foreach (float x in new[] { 21f, 34.5f })
            {
                WorkroomProp("CasedOpalChandelier", "SalonChandelier_" + x,
                    V(x, 6.65f, 16), 0);
                UnityEngine.GameObject pool = new UnityEngine.GameObject("SalonChandelierPool");
                pool.transform.SetParent(coffers, false);
                pool.transform.localPosition = V(x, 5.7f, 16);
                // A 90° pitch turns the spot's forward axis from +z to -y, aiming it straight down
                // from 0.95 below the chandelier.
                pool.transform.localRotation = UnityEngine.Quaternion.Euler(90, 0, 0);
                UnityEngine.Light light = pool.AddComponent<UnityEngine.Light>();
                light.type = UnityEngine.LightType.Spot;
                light.spotAngle = 135f;
                light.innerSpotAngle = 95f;
                light.color = new UnityEngine.Color(1, .86f, .7f);
                light.intensity = 12f;
                light.range = 14f;
                light.shadows = UnityEngine.LightShadows.None;
            }
        }

        /// <summary>
        /// Builds one mesh holding three arch-topped glass panels and hangs it in front of the
        /// salon mirrors.
        /// </summary>
        void AddSalonMirrorSurface()
        {
            var vertices = new System.Collections.Generic.List<UnityEngine.Vector3>();
            var triangles = new System.Collections.Generic.List<int>();
            foreach (float z in new[] { -2.4f, 0f, 2.4f })
            {
                // Each outline starts with three corners of a rectangle 2.06 wide, from y 0.17 to
                // 2.47.
                var outline = new System.Collections.Generic.List<UnityEngine.Vector2>
                { new UnityEngine.Vector2(-1.03f, .17f), new UnityEngine.Vector2(1.03f, .17f),
                  new UnityEngine.Vector2(1.03f, 2.47f) };
                // These 32 points sweep an elliptical arch from angle π/32 to π, ending at (-1.03,
                // 2.47), with its apex at 2.84. The 35-point outline stays convex, so a fan from
                // the first point fills it.
                for (int i = 1; i <= 32; i++)
                {
                    float angle = i * UnityEngine.Mathf.PI / 32f;
                    outline.Add(new UnityEngine.Vector2(
                        UnityEngine.Mathf.Cos(angle) * 1.03f,
                        2.47f + UnityEngine.Mathf.Sin(angle) * .37f));
                }
                int start = vertices.Count;
                // The x values span -3.43 to 3.43 and the y values 0.17 to 2.84. Dividing by 6.86,
                // and shifting by 1.505 before dividing by 2.67, maps both to ±0.5; the
                // transform's scale restores metres.
                foreach (UnityEngine.Vector2 p in outline)
                    vertices.Add(new UnityEngine.Vector3((p.x + z) / 6.86f,
                        (p.y - 1.505f) / 2.67f, 0));
                for (int i = 1; i < outline.Count - 1; i++)
                {
                    // The reversed fan winding makes the triangles face local -z, which the 90°
                    // yaw below turns toward -x, into the room.
                    triangles.Add(start); triangles.Add(start + i + 1); triangles.Add(start + i);
                }
            }
            UnityEngine.Mesh source = new UnityEngine.Mesh();
            source.name = "Three arched salon glass panels";
            UnityEngine.Mesh mirror = source;
            mirror.SetVertices(vertices);
            mirror.SetTriangles(triangles, 0);
            mirror.RecalculateNormals();
            mirror.RecalculateBounds();
            UnityEngine.GameObject glass = new UnityEngine.GameObject("SalonSilveredMirrors");
            glass.transform.SetParent(_root, false);
            // A mesh y of 0 corresponds to outline y 1.505, so with y 3.055 every outline y lands
            // 1.55 higher, matching the mirror props at y 1.55. Panel offsets ±2.4 land on z 13.6,
            // 16 and 18.4.
            glass.transform.localPosition = V(39.627f, 3.055f, 16);
            glass.transform.localRotation = UnityEngine.Quaternion.Euler(0, 90, 0);
            glass.transform.localScale = V(6.86f, 2.67f, 1);
            // The mesh is registered under this key through StagecraftMesh.Share.
            glass.AddComponent<UnityEngine.MeshFilter>().sharedMesh = StagecraftMesh.Share(
                "salon-three-arched-mirrors", mirror);
            glass.AddComponent<UnityEngine.MeshRenderer>();
            glass.AddComponent<RoomMirror>();
        }

        /// <summary>
        /// Replaces the stair guard placeholders with Atelier balustrades and finishes the landings
        /// and outer guards. It runs only for "venetian_palazzo".
        /// </summary>
        void FinishPalazzoStairs(string key)
        {
            if (key != "venetian_palazzo") return;
            foreach (string part in new[] { "WaterGateBalustrade",
                "LoggiaBalustrade", "CryptBalustrade" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                        "Atelier/" + part) == null) return;
            foreach (UnityEngine.Transform child in _root)
                if (child.name.StartsWith("WaterGateReturnStair_Guard_")
                    || child.name.StartsWith("LoggiaStair_Guard_")
                    || child.name.StartsWith("FamilyCryptStair_Guard_"))
                {
                    UnityEngine.Renderer renderer;
                    // Only renderers are disabled, and children without one are skipped, so the
                    // guard objects and any colliders stay active.
                    if (child.TryGetComponent(out renderer)) renderer.enabled = false;
                }
            PlacePalazzoBalustrade("WaterGateBalustrade", "WaterGateStairBalustrade",
                V(31, -6, -28), 15.8f, 6f, 0);
            PlacePalazzoBalustrade("LoggiaBalustrade", "LoggiaStairBalustrade",
                V(9, 0, 14.2f), 19.8f, 7f, 0);
            // The landings and outer guards run their own prefab checks, so either can be skipped
            // while the crypt balustrade still goes in.
            FinishPalazzoLandings();
            FinishPalazzoOuterGuards();
            PlacePalazzoBalustrade("CryptBalustrade", "CryptStairBalustrade",
                V(-9, -6, 34), 19.8f, 6f, 180);
        }

        /// <summary>
        /// Replaces each listed guard line with rail bays and newel posts laid along a straight
        /// run.
        /// </summary>
        void FinishPalazzoOuterGuards()
        {
            foreach (string part in new[] { "PalazzoGuardBay4", "PalazzoGuardBay2",
                "PalazzoGuardNewel" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                        "Atelier/" + part) == null) return;
            // The closure shares this list across every Run call, so newels are tracked for the
            // whole pass.
            System.Collections.Generic.List<UnityEngine.Vector3> posts
                = new System.Collections.Generic.List<UnityEngine.Vector3>();
            // from and to must differ, because the direction is found by dividing by the run
            // length.
            void Run(string source, UnityEngine.Vector3 from, UnityEngine.Vector3 to)
            {
                UnityEngine.Transform line = _root.Find(source);
                if (line == null) return;
                line.GetComponent<UnityEngine.Renderer>().enabled = false;
                UnityEngine.Vector3 run = to - from;
                float length = run.magnitude;
                UnityEngine.Vector3 across = run / length;
                // atan2(x, z) gives yaw 0 along +z and 90 along +x.
                float yaw = UnityEngine.Mathf.Atan2(across.x, across.z)
                    * UnityEngine.Mathf.Rad2Deg;
                // A run is split into bays of at most 4. LoggiaEastGuard, 23.82 long, gives
                // ceil(5.96) = 6 bays of 3.97, each scaled 0.9925 in z.
                int panes = UnityEngine.Mathf.CeilToInt(length / 4f);
                float width = length / panes;
                for (int i = 0; i < panes; i++)
                {
                    // The two-metre bay is used only for runs 2 or shorter: with two or more bays,
                    // each bay is wider than 2.
                    string model = width <= 2f ? "PalazzoGuardBay2" : "PalazzoGuardBay4";
                    WorkroomProp(model, source + "_Rail_" + i,
                        from + across * width * i, yaw).localScale =
                        V(1, 1, width / (width <= 2f ? 2 : 4));
                }
                // Each bay end gets a newel unless one already stands within 0.25, so corners
                // shared by two runs get a single post.
                for (int i = 0; i <= panes; i++)
                {
                    UnityEngine.Vector3 post = from + across * width * i;
                    if (!posts.Exists(p => UnityEngine.Vector3.Distance(p, post) < .25f))
                    {
                        posts.Add(post);
                        WorkroomProp("PalazzoGuardNewel", source + "_Newel_" + i,
                            post, 0);
                    }
                }
            }
            // Seeding these two points blocks newels at the loggia stair opening, where the two
            // south guard runs end.
            posts.Add(V(6.82f, 7, 16.18f));
            posts.Add(V(11.18f, 7, 16.18f));
            Run("LoggiaEastGuard", V(32, 7, 16.18f), V(32, 7, 40));
            // The south guard is split around the stair opening, and both halves read the same
            // source line.
            Run("LoggiaSouthGuard", V(-8, 7, 16.18f), V(6.82f, 7, 16.18f));
            Run("LoggiaSouthGuard", V(11.18f, 7, 16.18f), V(32, 7, 16.18f));
            Run("GalleryWestGuard", V(-40, 7, -2), V(-40, 7, 14));
            Run("GalleryEastGuard", V(-14, 7, -2), V(-14, 7, 14));
            Run("GallerySouthGuard", V(-40, 7, -2), V(-14, 7, -2));
            Run("WaterEdgeGuard", V(24, -6, -28), V(24, -6, -39.8f));
            Run("WaterGateOuterGuard", V(24, -6, -39.8f), V(39.8f, -6, -39.8f));
            Run("WaterGateEastGuard", V(39.8f, -6, -39.8f), V(39.8f, -6, -28));
        }

        /// <summary>
        /// Places landing guards from their own prefabs, after checking that all three load. The
        /// crypt and loggia landings are placed once per side.
        /// </summary>
        void FinishPalazzoLandings()
        {
            foreach (string part in new[] { "CryptLandingGuard", "LoggiaLandingGuard",
                "WaterGateLandingGuard" })
                if (UnityEngine.Resources.Load<UnityEngine.GameObject>(
                        "Atelier/" + part) == null) return;
            // side mirrors each point list in x, so both sides share one set of numbers.
            foreach (float side in new[] { -1f, 1f })
            {
                PlacePalazzoLanding("CryptLandingGuard", "CryptLanding", V(-9, 0, 14),
                        side, new[] { V(side * 1.98f, 0, -.10f), V(side * 2.18f, 0, .5f),
                            V(side * 2.18f, 0, 25.65f) });
                PlacePalazzoLanding("LoggiaLandingGuard", "LoggiaLanding", V(9, 7, 16),
                        side, new[] { V(side * 2.18f, 0, .18f), V(side * 2.18f, 0, 17.7f),
                            V(side * 1.98f, 0, 18.3f) });
            }
            // This list traces a U: out from x -1.98 to -3.18, back to z -16, across to x 3.18,
            // and forward to x 1.98.
            PlacePalazzoLanding("WaterGateLandingGuard", "WaterGateLanding", V(31, 0, -12.2f),
                -1f, new[] { V(-1.98f, 0, .30f), V(-3.18f, 0, .30f),
                    V(-3.18f, 0, -16), V(3.18f, 0, -16), V(3.18f, 0, .30f),
                    V(1.98f, 0, .30f) });
        }
    }
}
