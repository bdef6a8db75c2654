/*
 * Builds and refits props for several themed rooms inside the partial scene builder. The laundry
 * builder assembles a washer from primitive details, turned rings and text labels, hands its
 * moving parts to a mechanism component and, for index 2 only, adds an interaction and puzzle. The
 * Finish methods refit a scene: most return early unless the scene key matches and every needed
 * model loads from Resources under "Atelier/", then hide or retire procedural pieces and place
 * authored models through WorkroomProp or AtelierModels.Place, adding lights and trim. They all
 * search the shared _root by object name, so they rely on earlier build steps having created those
 * names.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace MurderMystery.Core
{
    /// <summary>
    /// Builds a lightweight but distinct five-room mystery prototype without requiring scene binary assets.
    /// Each room reuses the generic interaction pipeline and provides its own identity and clue content.
    /// </summary>
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Builds one washer in a row along z; every machine gets working controls, and the
        /// evidence machine also gets the interaction, cue and puzzle.
        /// </summary>
        void BuildLaundryMachine(int index)
        {
            // Only the third machine (index 2) carries the clue; the rest are set dressing.
            bool evidence = index == 2;
            // Non-evidence names use index + 1 padded to two digits, so index 0 becomes
            // LaundryMachine_01; z steps 1.5 per machine, so index 2 sits at z 31.
            Transform machine = SetRoot(evidence ? "LaundryEvidenceMachine" : $"LaundryMachine_{index + 1:00}", V(15.3f, -7f, 28f + index * 1.5f), 90f);
            Material shell = Mat(new Color(0.12f,0.25f,0.26f));
            Material ivory = Mat(new Color(0.91f,0.88f,0.77f));
            Material black = Mat(new Color(0.025f,0.04f,0.05f));
            Material rim = Mat(new Color(0.26f,0.32f,0.33f));
            Detail(machine, "EnamelFront", V(0,0.59f,-0.65f), V(1.19f,1.13f,0.08f), shell);
            Detail(machine, "TopBrassRail", V(0,1.12f,-0.7f), V(1.14f,0.028f,0.035f), Brass);
            Detail(machine, "BottomBrassRail", V(0,0.07f,-0.7f), V(1.14f,0.028f,0.035f), Brass);
            // The drum is an empty anchor handed to the mechanism, so everything parented under it
            // moves with it.
            Transform drum = Anchor(machine, "RotatingDrum", V(0,0.53f,-0.76f));
            LaundryRing(drum, "DrumWell", Vector3.zero, 0.36f, 0.001f, black);
            LaundryRing(drum, "DrumRim", V(0,0,-0.015f), 0.36f, 0.32f, rim);
            // Twelve holes at 30° steps (PI/6) on a 0.285 radius; i = 3 gives a = PI/2, placing
            // the hole at (0.285, 0).
            for (int i=0;i<12;i++) { float a=i*Mathf.PI/6f; Detail(drum,"DrumPerforation",V(Mathf.Sin(a)*0.285f,Mathf.Cos(a)*0.285f,-0.026f),V(0.026f,0.026f,0.009f),black); }
            Detail(drum, "AlignmentNotch", V(0,0.34f,-0.1f), V(0.036f,0.075f,0.018f), Brass);
            Detail(machine, "FixedReleaseMark", V(0,0.96f,-0.87f), V(0.035f,0.09f,0.022f), Brass);
            // The jacket hangs under the drum rather than the machine, so it follows the drum's
            // motion.
            Transform cloth = Anchor(drum, "RecoveredJacket", V(0,-0.015f,-0.06f));
            Detail(cloth, "WhiteOfficerCoat", V(0,0,0), V(0.24f,0.29f,0.035f), ivory);
            // Each pass builds one mirrored half: side -1 and 1 flip x offsets and the z tilt of
            // sleeve and lapel.
            foreach (float side in new[] { -1f, 1f })
            {
                Detail(cloth, "Sleeve", V(side*0.15f,0.008f,0), V(0.075f,0.23f,0.035f), ivory).transform.localRotation = Quaternion.Euler(0,0,side*15f);
                Detail(cloth, "OfficerCuffTrim", V(side*0.18f,-0.078f,-0.024f), V(0.075f,0.014f,0.014f), Brass);
                Detail(cloth, "Lapel", V(side*0.043f,0.078f,-0.024f), V(0.05f,0.11f,0.015f), ivory).transform.localRotation = Quaternion.Euler(0,0,side*25f);
            }
            Detail(cloth, "CoatSeam", V(0,-0.036f,-0.023f), V(0.009f,0.2f,0.012f), rim);
            for (int b=0;b<3;b++) Detail(cloth, "BrassButton", V(-0.028f,0.04f-b*0.06f,-0.033f), V(0.014f,0.014f,0.009f), Brass);
            Material mark = Mat(new Color(0.30f,0.045f,0.035f));
            // Four flecks near one cuff: x alternates 0.16 and 0.18 by k % 2 and y climbs 0.012
            // per fleck, so k = 3 sits at (0.18, -0.034).
            for (int k=0;k<4;k++) Detail(cloth, "CuffFleck", V(0.16f+(k%2)*0.02f,-0.07f+k*0.012f,-0.03f), V(0.015f,0.021f,0.009f), mark);
            // The jacket starts hidden; on the evidence machine its GameObject is handed to the
            // puzzle below.
            cloth.gameObject.SetActive(false);
            Transform water = Anchor(machine, "VisibleWater", V(0,0.53f,-0.9f));
            // The water gets a renderer and an empty MeshFilter; the transform is passed to the
            // mechanism.
            water.gameObject.AddComponent<MeshFilter>(); water.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat(new Color(0.085f,0.30f,0.34f));
            Transform hatch = Anchor(machine, "JammedHatch", V(0,0.53f,-0.94f));
            LaundryRing(hatch, "BrassHatchRim", Vector3.zero, 0.405f, 0.354f, Brass);
            LaundryRing(hatch, "EnamelHatchRim", V(0,0,-0.024f), 0.392f, 0.369f, shell);
            Detail(hatch, "ReleaseHandle", V(0.4f,0,-0.08f), V(0.06f,0.18f,0.07f), ivory);
            Detail(machine,"PowerLeverTrack",V(-0.47f,0.89f,-0.75f),V(0.12f,0.32f,0.045f),black);
            Transform power = Anchor(machine,"PowerLever",V(-0.47f,1.0f,-0.83f)); Detail(power,"LeverGrip",Vector3.zero,V(0.15f,0.055f,0.085f),Brass);
            Detail(machine,"PumpRail",V(0.52f,0.48f,-0.77f),V(0.045f,0.55f,0.045f),Brass);
            Transform pump = Anchor(machine,"PumpHandle",V(0.52f,0.72f,-0.85f)); Detail(pump,"PumpGrip",Vector3.zero,V(0.17f,0.055f,0.07f),ivory);
            Detail(machine,"DrainPipe",V(0.52f,0.15f,-0.75f),V(0.065f,0.19f,0.08f),rim);
            // Only the evidence machine's lamp uses the glowing material; the others get a dull
            // amber.
            Detail(machine,"AmberServiceLamp",V(0.45f,1.05f,-0.77f),V(0.08f,0.08f,0.04f),evidence?Glow(new Color(1f,0.49f,0.08f)):Mat(new Color(0.24f,0.15f,0.06f)));
            Light faultLight=Anchor(machine,"FaultLight",V(0.4f,1.12f,-1.03f)).gameObject.AddComponent<Light>();
            // The point light exists on every machine but is switched on only for the evidence
            // one, and the puzzle receives it.
            faultLight.type=LightType.Point;faultLight.range=2.2f;faultLight.shadows=LightShadows.None;faultLight.enabled=evidence;
            LaundryLabel(machine,"MachinePlate","A U R E L I A",V(0,1.045f,-0.72f),new Vector2(0.71f,0.12f),0.39f);
            LaundryLabel(machine,"PowerLabel","POWER",V(-0.47f,1.1f,-0.79f),new Vector2(0.2f,0.07f),0.26f);
            LaundryLabel(machine,"PumpLabel","PUMP",V(0.51f,0.85f,-0.79f),new Vector2(0.18f,0.08f),0.26f);
            // Every machine gets the mechanism with drum, power lever, pump, water and jacket,
            // before the evidence check.
            machine.gameObject.AddComponent<LaundryMachineMechanism>().Configure(drum,power,pump,water,cloth);
            // Passing true includes the inactive jacket; clearing isStatic lets these parts be
            // moved at runtime, since static objects may be batched by the engine.
            foreach(Transform t in machine.GetComponentsInChildren<Transform>(true))t.gameObject.isStatic=false;
            // Decor machines stop here with controls but no interaction.
            if(!evidence)return;
            // Focus sits just before the hatch and the approach point about a metre further out
            // along -z.
            Transform focus=Anchor(machine,"InteractionFocus",V(0,1.05f,-1.05f)),approach=Anchor(machine,"InteractionApproach",V(0,1f,-2.05f));
            EnvironmentInteractable interaction=machine.gameObject.AddComponent<EnvironmentInteractable>();
            // Registers the washer with its id, display name, description, focus and approach, and
            // "Open" as the action label.
            interaction.Configure("yacht/laundry-machine","amber-lit laundry machine","A washer with an amber service light, a jammed hatch, and manual service controls.",focus,approach,null,default,"Open");
            InteractionCue(interaction,machine,V(0,1.61f,-0.93f));
            // The puzzle is tied to the interaction, hatch, hidden jacket and fault light created
            // above.
            machine.gameObject.AddComponent<LaundryMachinePuzzle>().Configure(interaction,hatch,cloth.gameObject,faultLight);
            // Runs again so the anchors and cue added after the first pass are also non-static.
            foreach(Transform t in machine.GetComponentsInChildren<Transform>(true))t.gameObject.isStatic=false;
        }
        /// <summary>
        /// Builds a flat annulus by turning a four-point profile that spans inner to outer radius
        /// with 0.028 thickness over 64 segments.
        /// </summary>
        void LaundryRing(Transform parent,string name,Vector3 position,float outer,float inner,Material material)
        {
            Transform ring=Anchor(parent,name,position);
            // Tilting -90° on x turns the profile so the ring faces along the machine's z axis.
            ring.localRotation=Quaternion.Euler(-90,0,0);
            // The cache key includes name and both radii, so rings with equal names but other
            // sizes get separate meshes.
            StagecraftMesh.Turned(ring,name+"Mesh",Vector3.zero,$"laundry-{name}-{outer}-{inner}",new[]{new Vector2(inner,0),new Vector2(outer,0),new Vector2(outer,.028f),new Vector2(inner,.028f)},material,64);
        }
        TextMeshPro LaundryLabel(Transform parent,string name,string text,Vector3 position,Vector2 size,float fontSize)
        {
            // Adds TextMeshPro on a fresh anchor and sets a centred, warm gold text; sizeDelta
            // sets the text box in local units.
            TextMeshPro label=Anchor(parent,name,position).gameObject.AddComponent<TextMeshPro>();
            label.text=text;label.fontSize=fontSize;label.color=new Color(0.94f,0.78f,0.45f);label.alignment=TextAlignmentOptions.Center;label.rectTransform.sizeDelta=size;return label;
        }
        /// <summary>
        /// Replaces four plain plaques in the palazzo with authored wall reliefs, hiding the
        /// moulding each relief covers.
        /// </summary>
        void FinishManuscriptDecor(string key)
        {
            if(key!="venetian_palazzo")return;
            // Both relief models must load, or nothing is hidden or placed.
            if(Resources.Load<GameObject>("Atelier/ManuscriptQuillRelief")==null||Resources.Load<GameObject>("Atelier/ManuscriptBindingRelief")==null)return;
            int order=0;
            // Two reliefs on the wall at x -39.77 turned 90°, two on the wall at z 18.25 turned
            // 0°.
            foreach((string model,Vector3 position,float angle)in new[]{("ManuscriptQuillRelief",V(-39.77f,8.65f,26f),90f),("ManuscriptBindingRelief",V(-39.77f,8.65f,34f),90f),("ManuscriptBindingRelief",V(-32,8.65f,18.25f),0f),("ManuscriptQuillRelief",V(-28,8.65f,18.25f),0f)})
            {
                // The original generated plaque geometry sits exactly on its wall.
                // Retiring only that superseded geometry preserves mouldings and door frames.
                foreach(Transform candidate in _root.GetComponentsInChildren<Transform>())
                {
                    // Only active objects are searched, and only those named exactly
                    // RaisedPictureMoulding are tested.
                    if(candidate.name!="RaisedPictureMoulding")continue;
                    // Moves the candidate into the relief's frame by undoing its yaw; at 90°, an
                    // offset of (0.1, 1, 1) becomes local (-1, 1, 0.1).
                    Vector3 local=Quaternion.Inverse(Quaternion.Euler(0,angle,0))*(candidate.position-position);
                    // Hides mouldings inside a box 3.9 wide, 0.32 deep and 2.5 tall starting just
                    // below the relief; the example above falls inside.
                    if(Mathf.Abs(local.x)<1.95f&&Mathf.Abs(local.z)<0.16f&&local.y>-0.1f&&local.y<2.4f)candidate.gameObject.SetActive(false);
                }
                // order increments after use, naming the reliefs _0 to _3.
                WorkroomProp(model,"ManuscriptWallRelief_"+(order++),position,angle);
            }
        }
        /// <summary>
        /// Swaps the visible faces of a two-part cabinet for the authored face model; this method
        /// has no scene key check.
        /// </summary>
        void FinishConservatorFacade(Transform root, Transform moving)
        {
            if(Resources.Load<GameObject>("Atelier/ConservatorCabinetFace")==null)return;
            // Preserve the author-tested cavetto cleavage: the fixed and sliding fronts remain
            // two separate architectural wings. Only their identical priceless faces are restored.
            foreach(Renderer originalFace in moving.GetComponentsInChildren<Renderer>())originalFace.enabled=false;
            AtelierModels.Place("ConservatorCabinetFace",moving,"ConservatorSlidingFace",Vector3.zero,180f);
            // The fixed face goes under root at an offset and turned 180°, then gets a non-uniform
            // scale to fit the fixed wing.
            Transform fixedFace=AtelierModels.Place("ConservatorCabinetFace",root,"ConservatorFixedFace",V(1.57f,0,-0.49f),180f);
            fixedFace.localScale=new Vector3(1.1744187f,1.0303031f,1f);
            // Falls back to darkWood; if several renderers carry Atelier_Walnut, the last one
            // found is used.
            Material sharedWalnut=darkWood;
            foreach(Renderer piece in fixedFace.GetComponentsInChildren<Renderer>(true))
                foreach(Material material in piece.sharedMaterials)
                    if(material.name=="Atelier_Walnut")sharedWalnut=material;
            // Only direct children of root are checked by name.
            foreach(Transform part in root)
            {
                if(part.name.StartsWith("FixedPanelFlute"))part.gameObject.SetActive(false);
                if(part.name=="CabinetFixedPanel")part.GetComponent<Renderer>().enabled=false;
                // Pier and crown take the model's walnut so the procedural frame matches the
                // placed face.
                if(part.name=="CabinetLeftPier"||part.name=="CabinetCrown")part.GetComponent<Renderer>().sharedMaterial=sharedWalnut;
            }
            // On the real cabinet the moving frame sits behind the fixed king stile.
            Detail(root,"ConservatorOverlapStile",V(-0.005f,1.7f,-0.49f),V(0.24f,3.4f,0.12f),sharedWalnut);
        }

        /// <summary>
        /// Refits the palazzo library with authored tables, bookcases, lamps and chandeliers and
        /// adds light to each.
        /// </summary>
        void FinishManuscriptLibrary(string key)
        {
            if(key!="venetian_palazzo")return;
            string[] models={"ManuscriptReadingTable","ManuscriptBookcase","ManuscriptFolioRest","FanChair","SurveyDeskLamp","CasedOpalChandelier"};
            // Any missing model aborts before anything is retired.
            foreach(string model in models)if(Resources.Load<GameObject>("Atelier/"+model)==null)return;
            RetireProp("ManuscriptReadingTable");
            for(int i=0;i<5;i++)RetireProp("ManuscriptShelf_"+i);
            // Three bays at x -36, -29.8 and -23.6, the same x values as the shelf washes further
            // down.
            for(int bay=0;bay<3;bay++)
                WorkroomProp("ManuscriptBookcase","ManuscriptLibraryCase_"+bay,V(-36+bay*6.2f,7,38.95f),180f);
            int table=0;
            // Two study tables; table counts them for unique names.
            foreach(Vector3 position in new[]{V(-25,7,22),V(-32,7,30)})
            {
                Transform desk=WorkroomProp("ManuscriptReadingTable","ManuscriptStudyTable_"+table,position,0f);
                foreach(float side in new[]{-1.25f,1.25f})
                {
                    // TransformPoint puts the folio rests on the desk top in desk space, so they
                    // follow its rotation; side formats into names such as
                    // ManuscriptFolio_0_-1.25.
                    WorkroomProp("ManuscriptFolioRest","ManuscriptFolio_"+table+"_"+side,desk.TransformPoint(new Vector3(side,1.285f,0)),0f);
                    // Chairs are offset in world space from the table position and turned 180° to
                    // face it.
                    WorkroomProp("FanChair","ManuscriptChair_"+table+"_"+side,position+new Vector3(side,-0.005f,1.65f),180f);
                    // The lamp sits 0.85 towards -x from each folio: side 1.25 gives 0.4 and side
                    // -1.25 gives -2.1.
                    Transform task=WorkroomProp("SurveyDeskLamp","ManuscriptTaskLamp_"+table+"_"+side,desk.TransformPoint(new Vector3(side-0.85f,1.285f,-0.48f)),0f);
                    // SetParent with false keeps the local values set next, relative to the lamp.
                    GameObject pool=new GameObject("ManuscriptTaskPool");pool.transform.SetParent(task,false);
                    // Rotating 90° on x points the spot straight down onto the desk.
                    pool.transform.localPosition=V(0,0.425f,-0.06f);pool.transform.localRotation=Quaternion.Euler(90,0,0);
                    Light glow=pool.AddComponent<Light>();glow.type=LightType.Spot;glow.spotAngle=110;glow.innerSpotAngle=65;
                    glow.color=new Color(1f,0.92f,0.78f);glow.intensity=.32f;glow.range=2.8f;glow.shadows=LightShadows.None;
                }
                table++;
            }
            RetireProp("ManuscriptPractical");
            foreach(float x in new[]{-31f,-19f})
            {
                // Chandelier names include x, such as ManuscriptChandelier_-31.
                WorkroomProp("CasedOpalChandelier","ManuscriptChandelier_"+x,V(x,11.64f,28f),0);
                // The ceiling light sits under _root about 1.4 below the chandelier, not as its
                // child.
                GameObject shine=new GameObject("ManuscriptCeilingPool");shine.transform.SetParent(_root,false);
                shine.transform.localPosition=V(x,10.2f,28f);shine.transform.localRotation=Quaternion.Euler(90,0,0);
                Light glow=shine.AddComponent<Light>();glow.type=LightType.Spot;glow.spotAngle=140;glow.innerSpotAngle=105;
                glow.color=new Color(1f,0.91f,0.77f);glow.intensity=9;glow.range=12;glow.shadows=LightShadows.None;
            }
            foreach(float x in new[]{-36f,-29.8f,-23.6f})
            {
                // These lights sit ahead of the shelf bays and throw forward into the face of the books.
                GameObject glow=new GameObject("ManuscriptShelfWash");glow.transform.SetParent(_root,false);
                glow.transform.localPosition=V(x,11.05f,36.8f);
                // Aims down and towards +z: from (y 11.05, z 36.8) the axis drops 1.95 over 2.15,
                // reaching y 9.1 at the bookcase line z 38.95.
                glow.transform.localRotation=Quaternion.LookRotation(V(0,-1.95f,2.15f));
                Light wash=glow.AddComponent<Light>();wash.type=LightType.Spot;wash.spotAngle=100;
                wash.innerSpotAngle=65;wash.color=new Color(1f,0.89f,0.71f);wash.intensity=3;
                wash.range=5;wash.shadows=LightShadows.None;
                // Each wash gets a separate visible brass fixture 0.53 above it.
                Transform shelfLight=SetRoot("ManuscriptShelfLight",V(x,11.58f,36.8f),0);
                Detail(shelfLight,"CeilingMount",Vector3.zero,V(0.24f,0.12f,0.2f),Brass);
                Detail(shelfLight,"LightStem",V(0,-0.23f,0),V(0.055f,0.40f,0.055f),Brass);
                Detail(shelfLight,"ShadedLight",V(0,-0.43f,0.04f),V(0.70f,0.14f,0.26f),Brass);
            }
        }
        /// <summary>
        /// Refits the desert camp's mess tent with authored models, retimbered posts, floor joints
        /// and warmer lamps.
        /// </summary>
        void FinishMessTent(string key)
        {
            if(key!="desert_excavation")return;
            // Every final mess-tent component is an authored model. Check them together
            // so a partial import cannot retire the legacy camp that would otherwise remain.
            string[] models={"FieldDiningTable","FieldServingCounter","FieldCookingHood","MessCanvasBay"};
            foreach(string model in models)if(Resources.Load<GameObject>("Atelier/"+model)==null)return;
            // Remove procedural enclosure members without condemning every generic field
            // lamp or the original outbuilding floor that are still shared by the camp.
            foreach(string part in new[]{"MessRoof","MessServingLine","MessSeedTable"})
            {
                // Find looks only at direct children; missing parts are skipped.
                Transform old=_root.Find(part);if(old!=null)old.gameObject.SetActive(false);
            }
            // Only the awning within 0.1 of (-32, -31) in x and z is hidden; other awnings stay.
            foreach(Transform old in _root)
                if(old.name=="CampCanvasAwning"&&Vector2.Distance(new Vector2(old.position.x,old.position.z),new Vector2(-32,-31))<.1f)
                    old.gameObject.SetActive(false);
            Material wood=Mat(new Color(.30f,.36f,.22f)),metal=Mat(new Color(.42f,.49f,.50f));
            Transform tent=SetRoot("MessTentFinishes",Vector3.zero,0);
            // Four canvas bays along z, all sharing one name.
            foreach(float z in new[]{-37f,-33f,-29f,-25f})
                WorkroomProp("MessCanvasBay","MessTentCanvasBay",V(-32,4.14f,z),0);
            for(int i=0;i<4;i++)
            {
                // Missing posts are skipped, so fewer than four may be refit.
                Transform post=_root.Find("MessPost_"+i);if(post==null)continue;
                // Height is set through world position while scale is local, so the post stays
                // centred at 2.145.
                post.position=V(post.position.x,2.145f,post.position.z);
                post.localScale=V(.20f,4.15f,.20f);
                post.GetComponent<Renderer>().sharedMaterial=wood;
                // Foot and collars are added under the tent root at the post's world x and z.
                Detail(tent,"MessPostFoot",V(post.position.x,.135f,post.position.z),V(.37f,.13f,.37f),metal);
                foreach(float y in new[]{.35f,3.95f})
                    Detail(tent,"MessPostCollar",V(post.position.x,y,post.position.z),V(.25f,.12f,.25f),metal);
            }
            // Continuous tied ridge and plates, not separate crossing uprights.
            Detail(tent,"MessFrontHeader",V(-32,4.21f,-38.4f),V(20.2f,.18f,.16f),wood);
            // The two headers bound the tent at z -38.4 and -23.5, each 20.2 wide centred on x
            // -32.
            Detail(tent,"MessRearHeader",V(-32,4.21f,-23.5f),V(20.2f,.18f,.16f),wood);
            WorkroomProp("FieldServingCounter","MessTentServery",V(-37.6f,.07f,-26.8f),180);
            WorkroomProp("FieldDiningTable","MessTentDining",V(-31,.07f,-27),0);
            WorkroomProp("FieldDiningTable","MessTentDiningEast",V(-25,.07f,-27),0);
            WorkroomProp("FieldCookingHood","MessTentCookingHood",V(-40.9f,2.82f,-32.8f),90);
            Detail(tent,"MessDuctFlashing",V(-40.99f,4.49f,-32.8f),V(.85f,.08f,.88f),wood);
            Transform floor=_root.Find("MessFloor");
            // The floor is recoloured only if it exists.
            if(floor!=null)floor.GetComponent<Renderer>().sharedMaterial=Mat(new Color(.48f,.43f,.32f));
            Material line=Mat(new Color(.38f,.34f,.26f));
            // These joints run along z, 14.9 long centred on z -31.
            foreach(float x in new[]{INT_STERN,-36f,-32f,-28f,-24f})
                Detail(tent,"MessFloorPanelJoint",V(x,.073f,-31),V(.012f,.005f,14.9f),line);
            // These cross joints run along x, 19.9 wide centred on x -32.
            foreach(float z in new[]{LD_STERN,-31,-27})
                Detail(tent,"MessFloorPanelJoint",V(-32,.073f,z),V(19.9f,.005f,.012f),line);
            // Only active lights named CampLamp_ inside x -43 to -22 and z -39 to -23 are raised
            // to 3.86 and warmed.
            foreach(Light lamp in _root.GetComponentsInChildren<Light>())
                if(lamp.name.StartsWith("CampLamp_")&&lamp.transform.position.x<-22f&&lamp.transform.position.x>-43f&&lamp.transform.position.z<-23f&&lamp.transform.position.z>-39f)
                {
                    lamp.transform.position=V(lamp.transform.position.x,3.86f,lamp.transform.position.z);
                    lamp.color=new Color(1f,.89f,.70f);
                }
        }
        /// <summary>
        /// Rebuilds the necropolis with authored walls, columns, terrace edges and jars.
        /// </summary>
        void FinishNecropolis(string key)
        {
            if(key!="desert_excavation")return;
            string[] models={"NecropolisWallTall","NecropolisWallLow","NecropolisColumnTall","NecropolisColumnBroken","NecropolisTerraceEdge","ExcavationStorageJar"};
            foreach(string model in models)if(Resources.Load<GameObject>("Atelier/"+model)==null)return;
            foreach(string old in new[]{"NecropolisBack","NecropolisWingWest","NecropolisWingEast"})RetireProp(old);
            // The terrace takes the ruin-stone material from the tall wall's first LOD0 renderer;
            // First throws if no material has that name.
            _root.Find("NecropolisTerrace").GetComponent<Renderer>().sharedMaterial=
                Resources.Load<GameObject>("Atelier/NecropolisWallTall").GetComponent<LODGroup>().GetLODs()[0].renderers[0].sharedMaterials.First(m=>m.name=="Atelier_RuinStone");
            // Varied heights break the old flat-top cutout without adding shadow cards.
            bool[] tallBay={false,true,true,false,true,true,false};
            // Each bay's y scale; i = 3 is a low wall at x 0, turned 180° and scaled 1.17.
            float[] heights={1.04f,.87f,1f,1.17f,.94f,.8f,1.08f};
            // Seven rear bays from x -18 to 18 in steps of 6 at z 60, alternately turned 180° and
            // 0°.
            for(int i=0;i<7;i++)
                WorkroomProp(tallBay[i]?"NecropolisWallTall":"NecropolisWallLow","NecropolisRearBay_"+i,V(-18+i*6,.08f,60),i%2==0?180:0).localScale=new Vector3(1,heights[i],1);
            // Three return walls per side at x ±20 and z 46.5, 51.75, 57, heights .66, .83 and
            // 1.0, facing inward.
            foreach(float side in new[]{-1f,1f})for(int i=0;i<3;i++)
                WorkroomProp("NecropolisWallLow","NecropolisReturn_"+side+"_"+i,V(side*20f,.08f,46.5f+i*5.25f),side<0?90:270).localScale=new Vector3(.875f,.66f+i*.17f,1.12f);
            for(int i=0;i<6;i++)
            {
                RetireProp("BrokenTempleColumn_"+i);bool broken=i%3==0;
                // Height target 3.5 + (i % 3) * 1.2 divided by the model's own height; i = 1 gives
                // 4.7 / 5.389936 ≈ 0.87, and broken columns (i = 0, 3) always target 3.5. Yaw
                // steps 41° per column.
                WorkroomProp(broken?"NecropolisColumnBroken":"NecropolisColumnTall","NecropolisDrumColumn_"+i,V(-15+i*6,.08f,54),i*41).localScale=new Vector3(1,(3.5f+i%3*1.2f)/(broken?3.349936f:5.389936f),1);
            }
            // Fourteen front edges from x -19.5 to 19.5 in steps of 3.
            for(int i=0;i<14;i++)
                WorkroomProp("NecropolisTerraceEdge","NecropolisApronEdge_"+i,V(-19.5f+i*3,-.2f,42.12f),0);
            // Six side edges per side at x ±20.87, z 43.5 to 58.5.
            foreach(float side in new[]{-1f,1f})for(int i=0;i<6;i++)
                WorkroomProp("NecropolisTerraceEdge","NecropolisSideEdge_"+side+"_"+i,V(side*20.87f,-.2f,43.5f+i*3),90);
            // Replace each vessel group with a large and a small storage jar.
            foreach(Transform group in _root.Cast<Transform>().Where(t=>t.name=="CeramicVessels").ToArray())
            {
                // Old children are hidden before the jars are added, so the new jars stay active.
                foreach(Transform old in group)old.gameObject.SetActive(false);
                Transform tall=AtelierModels.Place("ExcavationStorageJar",group,"HandledStorageJar",V(-.48f,0,0),-12);
                Transform small=AtelierModels.Place("ExcavationStorageJar",group,"SmallStorageJar",V(.48f,0,.06f),32);
                // Both jars come from one model, told apart only by scale and yaw.
                tall.localScale=Vector3.one*.88f;small.localScale=Vector3.one*.58f;
            }
        }
        /// <summary>
        /// Swaps the train's broadcast desk for an authored console and chair, then settles seats
        /// onto the floor.
        /// </summary>
        void FinishObservationSalon(string key)
        {
            if(key!="sleeper_train"||Resources.Load<GameObject>("Atelier/CarriageBroadcastDesk")==null)return;
            // The old desk must exist; its renderers are hidden and colliders disabled so it no
            // longer blocks.
            Transform old=_root.Find("ObservationBroadcastDesk");HideRenderers(old);
            foreach(Collider collider in old.GetComponentsInChildren<Collider>())collider.enabled=false;
            // Ordinal prefix matching hides the desk's joinery and relief siblings among direct
            // children.
            foreach(Transform candidate in _root)
                if(candidate.name.StartsWith("ObservationBroadcastDesk_Joinery",System.StringComparison.Ordinal)||
                   candidate.name.StartsWith("ObservationBroadcastDesk_ArchitecturalRelief",System.StringComparison.Ordinal))
                    candidate.gameObject.SetActive(false);
            WorkroomProp("CarriageBroadcastDesk","NachtsternBroadcastConsole",V(2.5f,.125f,-75.8f),0);
            Transform chair=WorkroomProp("ClubChair","NachtsternBroadcastChair",V(2.5f,.125f,-73.95f),180);
            Bounds chairBounds=chair.GetComponent<LODGroup>().GetLODs()[0].renderers[0].bounds;
            // Lifts the chair so its LOD0 bounds bottom rests at y 0.125; a min.y of 0.05 raises
            // it 0.075.
            chair.position=chair.position+new Vector3(0,.125f-chairBounds.min.y,0);
            foreach(string name in new[]{"ObservationBanquetteWest","ObservationBanquetteSouth"})
            {
                Transform seat=_root.Find(name);
                // Each banquette is grounded the same way from its first LOD0 renderer's bounds.
                Bounds b=seat.GetComponent<LODGroup>().GetLODs()[0].renderers[0].bounds;
                seat.position=seat.position+new Vector3(0,.125f-b.min.y,0);
            }
        }
    }
}
