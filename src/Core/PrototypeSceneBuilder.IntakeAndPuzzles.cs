/*
 * Replaces placeholder geometry under the shared _root transform with detailed set dressing, and
 * attaches investigation puzzles to named content sockets. The cable car, telescope, courtyard
 * arcade and theatre lobby each hide or add to their own objects. The two intake methods act only
 * for the "desert_excavation" key, and only when their Atelier prefabs load. Objects are found by
 * name under _root, so FinishIntakeArchitecture hides the lab roof beams and lowers the intake
 * light pools only if FinishIntakeLaboratory has already created them. BindInvestigationPuzzles
 * pairs each catalogue definition for an environment with the single socket of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Hides the placeholder car and its window, then tries the Atelier model. A non-null
        /// result means the model stands in and the box-built fallback below is skipped.
        /// </summary>
        void FinishCableCar()
        {
            var old = _root.Find("CableCar");
            if (old == null) return;
            old.GetComponent<Renderer>().enabled = false;
            var window = _root.Find("CableCarWindow");
            if (window != null) window.GetComponent<Renderer>().enabled = false;
            var model = AtelierModels.Place("CaelumCableCar", _root, "CaelumCableCar", V(-3.5f,0,-47), 0f, null, null);
            if (model != null) return;
            var root = new GameObject("CaelumCableCar").transform;
            root.SetParent(_root, false);
            root.position = V(-3.5f,0,-47);
            var enamel = Mat(new Color(.10f,.27f,.28f));
            var trim = Mat(new Color(.70f,.68f,.59f));
            var window_mat = Mat(new Color(.055f,.105f,.13f));
            window_mat.SetFloat("_Smoothness", 0.75f);
            window_mat.SetFloat("_Metallic", 0.35f);
            Detail(root,"Chassis",V(0,.3f,0),V(5.3f,.33f,7.1f),darkWood);
            Detail(root,"EnamelBody",V(0,.81f,0),V(5.2f,.82f,7),enamel);
            Detail(root,"CabinRoof",V(0,2.94f,0),V(5.35f,.26f,7.15f),trim);
            // sx mirrors every side detail, so each band, pane, pillar and wheel appears once at
            // -1 and once at +1.
            foreach (float sx in new[] { -1f, 1f })
            {
                Detail(root,"WindowBand",V(sx*2.6f,2.05f,0),V(.12f,1.5f,7),trim);
                Detail(root,"CoachLine",V(sx*2.667f,1.19f,0),V(.025f,.047f,6.96f),Brass);
                for (int i=0;i<4;i++)
                {
                    // For i = 0..3, z is -2.6, -0.87, 0.86 and 2.59, which spaces four panes along
                    // the 7-unit body.
                    float z=-2.6f+i*1.73f;
                    Detail(root,"PanoramicPane",V(sx*2.67f,2.05f,z),V(.045f,1.15f,1.5f),window_mat);
                    Detail(root,"PaneReflection",V(sx*2.697f,2.51f,z),V(.01f,.035f,1.42f),Mat(new Color(.21f,.35f,.39f)));
                }
                foreach (float z in new[] { -3.52f, 3.52f })
                {
                    Detail(root,"EndPillar",V(sx*2.37f,1.99f,z),V(.39f,1.68f,.12f),trim);
                    Detail(root,"EndWindow",V(sx*1.62f,2.08f,z),V(.95f,1.11f,.06f),window_mat);
                }
                foreach (float z in new[] { -2.4f, 2.4f })
                {
                    // The profile runs from radius .01 to .32 over a height of ±.12, which gives a
                    // thin disc. The 90° roll about Z turns its lathe axis sideways like an axle.
                    var wheel = StagecraftMesh.Turned(root,"RailWheel",V(sx*2.18f,.32f,z),"cable-wheel",
                        new[]{new Vector2(.01f,-.12f),new Vector2(.31f,-.12f),new Vector2(.32f,.12f),new Vector2(.01f,.12f)}, darkWood, 48);
                    wheel.transform.localRotation=Quaternion.Euler(0,0,90);
                }
            }
            // Mathf.Sign(z) pushes each layer outward from the door plane. At z = 3.55 the window
            // sits at 3.618, the seam at 3.64, the pulls at 3.67 and the step at 3.79, and the
            // same values mirror at -3.55.
            foreach (float z in new[] { -3.55f, 3.55f })
            {
                Detail(root,"ClosedSlidingDoor",V(0,1.58f,z),V(1.9f,2.46f,.12f),enamel);
                Detail(root,"DoorWindow",V(0,2.03f,z+Mathf.Sign(z)*.068f),V(1.58f,1.05f,.035f),window_mat);
                Detail(root,"DoorSeam",V(0,1.51f,z+Mathf.Sign(z)*.09f),V(.035f,2.3f,.02f),Brass);
                Detail(root,"BoardingStep",V(0,.35f,z+Mathf.Sign(z)*.24f),V(2.15f,.09f,.53f),trim);
                foreach (float x in new[] { -.26f, .26f })
                    Detail(root,"DoorPull",V(x,1.26f,z+Mathf.Sign(z)*.12f),V(.04f,.29f,.05f),Brass);
            }
            Detail(root,"SuspensionStem",V(0,3.86f,0),V(.23f,1.6f,.32f),darkWood);
            Detail(root,"CableCarrier",V(0,4.63f,0),V(.65f,.22f,4),darkWood);
        }

        /// <summary>
        /// Copies the hidden placeholder's pose. The extra 90° pitch about X turns the lathe's
        /// local Y axis onto the placeholder's forward axis, so the tube runs where the old one
        /// pointed.
        /// </summary>
        void FinishTelescope()
        {
            var original = _root.Find("PrimaryTelescope");
            if (original == null) return;
            original.GetComponent<Renderer>().enabled = false;
            var root = new GameObject("CaelumRefractor").transform;
            root.SetParent(_root, false);
            root.position = original.position;
            root.rotation = original.rotation * Quaternion.Euler(90,0,0);
            var black = Mat(new Color(.65f,.68f,.62f));
            // The profile has a narrow rear cap, a body of radius .82 from -3.72 to 3.82, and a
            // dew shield of radius .98 up to 4.70. It then returns inward to radius .78 at 4.14,
            // which gives the shield an inner lip.
            StagecraftMesh.Turned(root,"OpticalTube",Vector3.zero,"refractor-tube",new[]{
                new Vector2(.02f,-4.75f),new Vector2(.48f,-4.75f),new Vector2(.53f,-3.85f),
                new Vector2(.82f,-3.72f),new Vector2(.82f,3.82f),new Vector2(.98f,3.85f),
                new Vector2(.98f,4.70f),new Vector2(.78f,4.70f),new Vector2(.78f,4.14f)},black,48);
            // Each band spans radius .81–.86 around the .82 body and is .16 high, placed at three
            // heights along the tube axis.
            foreach (float z in new[] { -2.2f, 1.1f, 3.87f })
                StagecraftMesh.Turned(root,"TubeBand",V(0,z,0),"optical-brace",new[]{
                    new Vector2(.81f,0),new Vector2(.86f,0),new Vector2(.86f,.16f),new Vector2(.81f,.16f)},Brass,48);
            var lens = Mat(new Color(.07f,.23f,.28f));
            lens.SetFloat("_Smoothness",.85f);
            // The lens is a sliver from 4.20 to 4.24 with radius .77. That is just inside the .78
            // inner lip, so it sits within the dew shield.
            StagecraftMesh.Turned(root,"ObjectiveLens",Vector3.zero,"objective-lens",new[]{
                new Vector2(.001f,4.20f),new Vector2(.77f,4.20f),new Vector2(.001f,4.24f)},lens,48);
        }

        /// <summary>
        /// Builds twelve arches on a circle of radius 14.6. Each arch spans one 30° chord, so the
        /// chords are about 7.56 long and half is about 3.78.
        /// </summary>
        void FinishCourtyardArcade()
        {
            var stone = Mat(new Color(.68f,.65f,.55f));
            for (int i=0;i<12;i++)
            {
                float a=i*Mathf.PI/6, b=(i+1)*Mathf.PI/6;
                Vector3 p0=V(Mathf.Cos(a)*14.6f,0,Mathf.Sin(a)*14.6f), p1=V(Mathf.Cos(b)*14.6f,0,Mathf.Sin(b)*14.6f);
                var root=new GameObject("CourtyardArch").transform;
                root.SetParent(_root,false); root.position=(p0+p1)*.5f;
                // Looking along the chord's horizontal perpendicular puts local X along the chord,
                // which is the axis the arch mesh is laid out on.
                root.rotation=Quaternion.LookRotation(Vector3.Cross((p1-p0).normalized,Vector3.up));
                float half=Vector3.Distance(p0,p1)*.5f;
                var vertices=new List<Vector3>(); var indices=new List<int>();
                for (int k=0;k<=40;k++)
                {
                    // This is an elliptical soffit. At x = 0, top = 3.65 + 2.12 = 5.77, and at x =
                    // ±half the square root is zero, so top drops to 3.65. Max(0, …) guards
                    // against float error at the ends.
                    float x=Mathf.Lerp(-half,half,k/40f), top=3.65f+2.12f*Mathf.Sqrt(Mathf.Max(0,1-x*x/(half*half)));
                    // Each of the 41 steps adds four vertices: soffit and crown at z = -.34, then
                    // soffit and crown at z = .34.
                    foreach (float z in new[] { -.34f, .34f }) { vertices.Add(V(x,top,z)); vertices.Add(V(x,6.32f,z)); }
                    // Each step joins ring k (v = 4k) to ring k+1 (n = v + 4) with eight
                    // triangles. These form the front face, back face, underside and top, and no
                    // triangles close the two ends.
                    if (k != 40) { int v=k*4,n=v+4; indices.AddRange(new[]{v,v+1,n, v+1,n+1,n, v+2,n+2,v+3, v+3,n+2,n+3, v,n,v+2, v+2,n,n+2, v+1,v+3,n+1, v+3,n+3,n+1}); }
                }
                // Every chord has the same length, so all twelve arches produce identical geometry
                // and are passed to Share under one key.
                var mesh=new Mesh(); mesh.SetVertices(vertices); mesh.SetTriangles(indices,0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh=StagecraftMesh.Share("courtyard-arch",mesh);
                var rib=new GameObject("CarvedArch",typeof(MeshFilter),typeof(MeshRenderer)); rib.transform.SetParent(root,false); rib.GetComponent<MeshFilter>().sharedMesh=mesh; rib.GetComponent<MeshRenderer>().sharedMaterial=stone; rib.isStatic=true;
                // The cornice is .14 wider than the chord, so neighbouring cornices overlap at the
                // joints.
                Detail(root,"ArcadeCornice",V(0,6.36f,0),V(half*2+.14f,.16f,.85f),stone);
            }
        }

        /// <summary>
        /// Places four wall ornaments at x = ±8 and ±24 along z = -37.2, then hangs two
        /// chandeliers.
        /// </summary>
        void FinishTheatreLobby()
        {
            float[] xs = { -8f, 8f, -24f, 24f };
            foreach (float x in xs)
            {
                var root = new GameObject("TheatreWallOrnament").transform;
                root.SetParent(_root, false);
                root.position = V(x, 0f, -37.2f);
                Detail(root, "PosterFrame", V(0f, 3.3f, 0f), V(2.4f, 2.7f, .15f), Brass);
                Detail(root, "PosterEnamel", V(0f, 3.3f, -.09f), V(2.27f, 2.57f, .05f), darkWood);
                for (int i = 0; i < 7; i++)
                {
                    // The bars form a sunrise fan. At i = 3, h = 1.65, and at i = 0 or 6, h = 1.65
                    // - 3·.26 = .87. Centring each bar at 2.6 + h/2 puts every bar's base at y =
                    // 2.6.
                    float h = 1.65f - Mathf.Abs(i - 3) * .26f;
                    Detail(root, "SunriseRelief", V((i - 3) * .22f, 2.6f + h * .5f, -.13f), V(.07f, h, .035f), Brass);
                }
                Detail(root, "ReliefRule", V(0f, 2.45f, -.13f), V(1.76f, .05f, .035f), Brass);
            }
            Chandelier(V(-10f, 6.96f, -45f));
            Chandelier(V(10f, 6.96f, -45f));
        }

        void FinishIntakeArchitecture(string key)
        {
            // All three prefabs must load; otherwise nothing changes, so the room is never half
            // converted.
            if (key != "desert_excavation") return;
            string[] required = { "FieldLabPortal", "CanvasCeilingBay", "SpecimenStudyPanel" };
            foreach (string resource in required)
                if (Resources.Load<GameObject>("Atelier/" + resource) == null) return;

            // Modular casements into a labelled room would look like ornamental holes. Remove only
            // these two west/north boundary casements; preserve every other doorway.
            foreach (var casement in _root.GetComponentsInChildren<Transform>())
                if (casement.name == "DoorCasement" &&
                    (Vector3.Distance(casement.position, V(20f, 0f, -29f)) < .1f ||
                     Vector3.Distance(casement.position, V(32f, 0f, SS_AFT)) < .1f))
                    casement.gameObject.SetActive(false);
            // Recolours the headers above the two openings whose casements were just hidden.
            foreach (string headerName in new[] { "IntakeWest_Header_0", "IntakeNorth_Header_0" })
            {
                var header = _root.Find(headerName);
                if (header != null) header.GetComponent<Renderer>().sharedMaterial = Mat(new Color(.77f,.77f,.65f));
            }

            // The portals go at the same two positions the casement filter matched, replacing the
            // hidden casements.
            WorkroomProp("FieldLabPortal", "IntakeWestPortal", V(20f, .1f, -29f), 90f);
            WorkroomProp("FieldLabPortal", "IntakeNorthPortal", V(32f, .1f, SS_AFT), 0f);
            var sign = _root.Find("Sign_ARTIFACT INTAKE");
            // Moves the sign .3 along x from the west portal position, at lintel height.
            if (sign != null) sign.position = V(20f + .3f, 4.32f, -29f);

            // Two rows at x = 26.075 and 37.925, each with three bays at z = -34.9, -29 and -23.1.
            // The non-uniform scale trims each liner to fit its bay.
            for (int side = 0; side < 2; side++)
                for (int bay = 0; bay < 3; bay++)
                    WorkroomProp("CanvasCeilingBay", "IntakeCanvasLiner_" + side + "_" + bay,
                        V(26.075f + side * 11.85f, 4.4f, -34.9f + bay * 5.9f), 0f).localScale = V(.9875f,1,.98333335f);

            // Finds the roof beams only if FinishIntakeLaboratory has already built
            // IntakeLaboratoryFinishes; the canvas liners take their place.
            var existingFinishes = _root.Find("IntakeLaboratoryFinishes");
            if (existingFinishes != null)
                foreach (Transform child in existingFinishes)
                    if (child.name == "LabRoofBeam" || child.name == "LabRoofBeamInset") child.gameObject.SetActive(false);

            // The study panel is yawed 180°, and its label is placed in the panel's local space.
            var study = WorkroomProp("SpecimenStudyPanel", "IntakeCeramicStudy", V(25.2f, 1.55f, -20.22f), 180f);
            PresentationLabel(study, V(0f,1.88f,.124f), new Vector2(2.4f,.15f), "CERAMIC PROFILE STUDIES", 1.15f);

            // Lowers these light pools to y = 3.98, below the canvas liners at 4.4. Two of them
            // are created by FinishIntakeLaboratory, so they move only if it ran first.
            foreach (string poolName in new[] { "CampLamp_32_-29", "IntakeConservationPool", "IntakeStoragePool" })
            { var pool=_root.Find(poolName); if (pool != null) { var pos=pool.position; pos.y=3.98f; pool.position=pos; } }
        }

        void FinishIntakeLaboratory(string key)
        {
            // Same guard as the architecture pass: if any of the three required prefabs is
            // missing, no props are swapped.
            if (key != "desert_excavation") return;
            string[] required = { "PhotoSweepStation", "SpecimenCabinet", "ConservationBench" };
            foreach (string resource in required)
                if (Resources.Load<GameObject>("Atelier/" + resource) == null) return;

            RetireProp("IntakePhotoTable"); RetireProp("CustodyDesk");
            WorkroomProp("PhotoSweepStation", "IntakePhotoSweep", V(33f,.1f,-29f), 80.54f);
            var custody = WorkroomProp("ConservationBench", "IntakeCustodyBench", V(23f,.1f,-34f), 90f);
            var prep = WorkroomProp("ConservationBench", "IntakePreparationBench", V(30f,.1f,-36.9f), 0f);
            // Each bench gets its own downward spot light as a child, so the light moves with the
            // bench.
            IntakeBenchLight(custody); IntakeBenchLight(prep);
            for (int i = 0; i < 2; i++)
            {
                // Cabinets stand at z = -34.2 and -24.6. Label index 0 is the archive and index 1
                // is packing.
                var cabinet = WorkroomProp("SpecimenCabinet", "IntakeSpecimenStorage_" + i, V(43.15f,.1f,-34.2f+i*9.6f), -90f);
                PresentationLabel(cabinet, V(0,2.55f,.501f), new Vector2(2f,.12f), i == 0 ? "SPECIMEN ARCHIVE" : "PACKING & SUPPLIES", 1.05f);
            }
            WorkroomProp("GalleySink", "IntakeWashstation", V(39.6f, .1f, -36.8f), 0f);
            var resilientFloor = _root.Find("IntakeLabFloor");
            if (resilientFloor != null) resilientFloor.GetComponent<Renderer>().sharedMaterial = Mat(new Color(.40f,.49f,.46f));

            // Every finish added below is parented to this root, which FinishIntakeArchitecture
            // later searches for roof beams.
            var finishRoot = SetRoot("IntakeLaboratoryFinishes", Vector3.zero, 0f);
            var enamel = Mat(new Color(.19f,.34f,.33f)); var deckedRail = Mat(new Color(.77f,.77f,.65f)); var seam = Mat(new Color(.32f,.40f,.38f));
            foreach (var wall in _root.GetComponentsInChildren<MeshRenderer>())
            {
                // Only direct children of _root named "Intake…" count, and roofs are excluded.
                // Thin boxes longer than 1 in one axis and at least 4 tall are treated as walls.
                var t=wall.transform; if (t.parent != _root || !t.name.StartsWith("Intake") || t.name.Contains("Roof")) continue;
                Vector3 s=t.localScale; bool alongX = s.z < .5f && s.x > 1f, alongZ = s.x < .5f && s.z > 1f;
                if(s.y<4f || !(alongX || alongZ)) continue; wall.sharedMaterial=deckedRail;
                float length=alongX?s.x:s.z;
                var panel=SetRoot("IntakeServicePanel_"+t.name,t.position,alongX?0:90);
                // Outward points toward the room centre, z = -29 for walls along X and x = 32 for
                // walls along Z, so the dado sits on the inside face.
                float outward=alongX?(t.position.z<-29f?1f:-1f):(t.position.x<32f?1f:-1f);
                // For example, a wall with z scale .2 below z = -29 gets outward = +1 and offset =
                // .1 + .045 = .145, which sits just proud of its face.
                float offset=outward*((alongX?s.z:s.x)*.5f+.045f);
                // The heights are measured from the wall's centre, so -s.y·.5 is the wall base and
                // the dado spans .1 to 1.2 above it.
                Detail(panel,"WipeCleanDado",V(0,-s.y*.5f+.65f,offset),V(length,1.1f,.055f),enamel);
                Detail(panel,"DadoCap",V(0,-s.y*.5f+1.22f,offset+outward*.01f),V(length,.045f,.08f),chrome);
                Detail(panel,"LabSkirting",V(0,-s.y*.5f+.17f,offset+outward*.02f),V(length,.16f,.06f),seam);
            }
            // The first loop cuts seven joints at x = 23…41 running the full depth. The second
            // cuts five at z = -35…-23 across the width.
            for (int i=1;i<8;i++) Detail(finishRoot,"FloorJoint",V(20+i*3,.092f,-29),V(.018f,.003f,17.7f),seam);
            for (int i=1;i<6;i++) Detail(finishRoot,"FloorJoint",V(32,.092f,-38+i*3),V(23.7f,.003f,.018f),seam);
            Detail(finishRoot,"ConservationStandingMat",V(24.7f,.097f,-34),V(.9f,.008f,3.2f),seam);
            Detail(finishRoot,"PreparationStandingMat",V(30,.097f,-35.5f),V(3.2f,.008f,.85f),seam);
            // These beams at z = -24 and -34 are the ones the architecture pass hides once the
            // canvas liners exist.
            foreach (float z in new[]{-24f,-34f}) {
                Detail(finishRoot,"LabRoofBeam",V(32,4.62f,z),V(23.6f,.24f,.16f),enamel);
                Detail(finishRoot,"LabRoofBeamInset",V(32,4.485f,z),V(23.4f,.025f,.09f),deckedRail);
            }
            IntakeWallCaption("CONSERVATION", V(27.5f,3.4f,-37.82f), 0);
            IntakeWallCaption("DOCUMENTATION", V(43.82f,3.4f,-28.8f), -90);
            IntakeWallCaption("ARTIFACT INTAKE", V(25.2f,4,-20.18f), 180);
            // These pools are later lowered to 3.98 by FinishIntakeArchitecture.
            PtLight("IntakeConservationPool",V(25,4.25f,-34),.06f,new Color(1,.94f,.82f),1.9f,11);
            PtLight("IntakeStoragePool",V(41,4.25f,-24.8f),.06f,new Color(.88f,.96f,1),1.7f,10);
        }

        /// <summary>
        /// Euler(90,0,0) turns the spot's forward axis straight down onto the bench from 2.23 above
        /// its origin. Shadows are off and range is 2.4, so the light stays local to the worktop.
        /// </summary>
        void IntakeBenchLight(Transform bench)
        {
            var task=new GameObject("BenchTaskLight"); task.transform.SetParent(bench,false);
            task.transform.localPosition=V(0,2.23f,-.08f); task.transform.localRotation=Quaternion.Euler(90,0,0);
            var l=task.AddComponent<Light>(); l.type=LightType.Spot; l.color=new Color(1,.95f,.85f); l.intensity=.4f; l.range=2.4f; l.spotAngle=95; l.innerSpotAngle=65; l.shadows=LightShadows.None;
        }

        /// <summary>
        /// The label sits .027 in front of a plate that is .045 deep, just clear of its face. The
        /// colour and style are applied after creation to the TextMeshPro found under this
        /// caption's own root.
        /// </summary>
        void IntakeWallCaption(string text, Vector3 position, float yaw)
        {
            var root=SetRoot("IntakeWayfinding_"+text,position,yaw);
            Detail(root,"EnamelSign",Vector3.zero,V(4.7f,.48f,.045f),Mat(new Color(.12f,.24f,.23f)));
            PresentationLabel(root,V(0,0,.027f),new Vector2(4.3f,.4f),text,3.2f);
            var puzzleLabel=root.GetComponentInChildren<TMPro.TextMeshPro>();
            puzzleLabel.color=new Color(.85f,.87f,.73f); puzzleLabel.fontStyle=TMPro.FontStyles.Bold;
        }

        void BindInvestigationPuzzles(string environment)
        {
            // Single throws if a definition's socket name matches no socket or more than one, so
            // each name must be unique under _root.
            var sockets = _root.GetComponentsInChildren<EnvironmentContentSocket>();
            foreach (var definition in InvestigationCatalog.All.Where(d => d.environment == environment))
            { var socket = sockets.Single(s => s.name == definition.socket); puzzle(definition, socket); }
            void puzzle(InvestigationDefinition definition, EnvironmentContentSocket socket)
            {
                EnvironmentInteractable interactable;
                // A socket without a Reveal reuses an interactable from its parents. A socket with
                // a Reveal gets a new interactable on itself, gated by the socket.
                if (socket.Reveal == null)
                    interactable = socket.GetComponentInParent<EnvironmentInteractable>();
                else
                {
                    var art=socket.transform; interactable = art.gameObject.AddComponent<EnvironmentInteractable>();
                    // The id is environment + "/study/" + definition id, and the prompt text is
                    // the lowercased title.
                    interactable.Configure(environment+"/study/"+definition.id,definition.title.ToLowerInvariant(),"An unfinished study rests under the lamp.",
                        Anchor(art,"Focus",V(0,.23f,-.45f)),Anchor(art,"Approach",V(0,0,-1.5f)),
                        null, default(Vector3), "Open", null);
                    interactable.SetAccessGate(socket); InteractionCue(interactable, art, V(0, .35f, -.47f));
                }
                // For socket-less-reveal benches, hides every sibling except the bench frame, lamp
                // and interaction anchors, clearing the worktop for the puzzle.
                if (socket.Reveal == null)
                    foreach (Transform t in socket.transform.parent)
                        if (t != socket.transform && t.name != "Worktop" && t.name != "Trestle" &&
                            t.name != "WorkSurface" && t.name != "TaskLamp" && t.name != "Focus" && t.name != "Approach" && t.name != "FocusDiamond")
                            t.gameObject.SetActive(false);
                // The puzzle is added last, once the interactable it is given has been resolved or
                // created.
                socket.gameObject.AddComponent<InvestigationPuzzle>().Configure(definition,socket,interactable);
            }
        }

        /// <summary>
        /// Builds three laundry machines, passing indices 0, 1 and 2.
        /// </summary>
        void BuildLaundryDiscovery()
        {
            for (int i = 0; i < 3; i++) BuildLaundryMachine(i);
        }

    }
}
