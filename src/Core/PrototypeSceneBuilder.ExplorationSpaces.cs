/*
 * Builds the walk-in exploration spaces for each case scene. BuildExplorationSpaces picks a
 * position, colour and style index for each space, then ConcealedNook, SearchCabinet and
 * InvestigationStation assemble the spaces from primitive props, placed in world space under
 * _root. Each space gets an EnvironmentInteractable whose id is the key, a slash and the space id.
 * Its content sockets extend that id, and a glowing focus cue marks it. Puzzle and discovery
 * binding runs once the spaces for the key exist. Two finishing passes replace placeholder
 * geometry with Atelier models when those resources load: one for the excavation ground and its
 * trench collider, one for the survey recess work surface.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Replaces the single desert ground slab with four slabs around an opening and fits a
        /// collision trough into the opening. It runs only for desert_excavation, and only when the
        /// trench bed model loads.
        /// </summary>
        void FinishExcavationTerrain(string key)
        {
            if (key != "desert_excavation" || Resources.Load<GameObject>("Atelier/ExcavationTrenchBed") == null) return;
            Transform ground = _root.Find("DesertGround"); Material mat = ground.GetComponent<Renderer>().sharedMaterial;
            // The original slab is hidden rather than destroyed, so the Find above still works on
            // a later pass.
            ground.gameObject.SetActive(false);
            foreach (string legacy in new[] { "SurveyTrenchCut", "TrenchWestEdge", "TrenchEastEdge" }) RetireProp(legacy);
            // The west slab spans x -90 to -32 and the east slab x -22 to 90. The south slab spans
            // z -80 to 1 and the north slab z 35 to 80, both within x -32 to -22. That leaves one
            // gap, x -32 to -22 by z 1 to 35, centred at (-27, 18), which is where the bed goes.
            // Every slab top is at -.42 + .75/2 = -.045.
            Box("DesertGroundWest", V(-61, -.42f, 0), V(58, .75f, 160), mat, true);
            Box("DesertGroundEast", V(34, -.42f, 0), V(112, .75f, 160), mat, true);
            Box("DesertGroundSouth", V(-27, -.42f, -39.5f), V(10, .75f, 81), mat, true);
            Box("DesertGroundNorth", V(-27, -.42f, 57.5f), V(10, .75f, 45), mat, true);
            Transform bed = WorkroomProp("ExcavationTrenchBed", "SurveyExcavationBed", V(-27, -.32f, 18), 0);
            // Each entry gives a half-width in x, a local height and a half-length in z for one
            // rectangular ring, from the trench floor outward. The bed sits at y -.32, so local
            // height .275 lands at -.045, the slab top. The fourth ring (5.01, 17.01), just
            // outside the 5 by 17 half-opening, and the outer ring are therefore flush with the
            // ground, with a .43 rim between them.
            Vector3[] profile = { V(4.6f, .08f, 16.6f), V(4.75f, .13f, 16.75f), V(4.9f, .205f, 16.9f), V(5.01f, .275f, 17.01f), V(5.3f, .43f, 17.26f), V(5.75f, .36f, 17.55f), V(6.15f, .275f, 17.85f) };
            var vertices = new List<Vector3>(); var triangles = new List<int>();
            // Each ring adds four corners in the order (+x,-z), (+x,+z), (-x,+z), (-x,-z), so
            // vertex ring*4+k is corner k of that ring. Seven rings give 28 vertices.
            foreach (Vector3 p in profile) vertices.AddRange(new[] { V(p.x, p.y, -p.z), V(p.x, p.y, p.z), V(-p.x, p.y, p.z), V(-p.x, p.y, -p.z) });
            // These two triangles close the innermost ring as the trench floor.
            triangles.AddRange(new[] { 0, 2, 1, 0, 3, 2 });
            for (int ring = 0; ring < profile.Length - 1; ring++) for (int edge = 0; edge < 4; edge++)
            {
                // Each quad joins corner edge to the next corner, wrapping 3 back to 0, and to the
                // same two corners on the next ring. For ring 1, edge 3: a=7, b=4, c=8, d=11. The
                // loops add 6 × 4 × 2 = 48 triangles to the floor's 2.
                int a = ring * 4 + edge, b = ring * 4 + (edge + 1) % 4, c = b + 4, d = a + 4;
                triangles.AddRange(new[] { a, b, c, a, c, d });
            }
            // The mesh gets only vertices, triangles and bounds, with no normals or UVs; it is
            // used as the bed's collider below.
            Mesh trench = new Mesh { name = "SurveyShallowTrenchCollision" }; trench.SetVertices(vertices); trench.SetTriangles(triangles, 0); trench.RecalculateBounds();
            // The collider sits on the bed model, so the ring coordinates are local to the bed's
            // position.
            bed.gameObject.AddComponent<MeshCollider>().sharedMesh = trench;
        }

        /// <summary>
        /// Swaps the recess's primitive worktop, legs and lamp for the fitted bench and shaded lamp
        /// models, but only when both load. It then adds a cable run, a wall outlet and a downward
        /// spot light.
        /// </summary>
        void FinishSurveyWorkSurface(Transform root)
        {
            // The return inside the loop leaves the whole method if either model is missing, so
            // the primitive furniture stays visible.
            foreach (string model in new[] { "SurveyRecessBench", "SurveyDeskLamp" })
                if (Resources.Load<GameObject>("Atelier/" + model) == null) return;
            // Only direct children of root are checked. Both legs share the name RecessTableLeg,
            // so both are hidden. These are the names ConcealedNook gives its worktop, legs and
            // lamp.
            foreach (Transform child in root) if (child.name == "RecessWorktop" || child.name == "RecessTableLeg" || child.name == "TaskLamp") child.gameObject.SetActive(false);

            // The bench goes at the old worktop's x and z (.2, 2.87). The shaded lamp goes where
            // the hidden TaskLamp stood, at (-1.55, 2.93).
            AtelierModels.Place("SurveyRecessBench", root, "SurveyFittedWorkbench", V(.2f, 0, 2.87f), 180);
            Transform lamp = AtelierModels.Place("SurveyDeskLamp", root, "SurveyShadedLamp", V(-1.55f, 1.02f, 2.93f));
            Material blackenedBrass = Mat(new Color(.045f,.055f,.057f)), teal = Mat(new Color(.22f,.43f,.42f));
            // The three lead segments meet end to end. The extension spans x .30 to .40. The wall
            // run sits at x .4 and spans z .29 to .48. The drop sits at z .48 and spans y -.25 to
            // .013.
            Detail(lamp, "LeadExtension", V(.35f,.013f,.29f), V(.1f,.016f,.016f), blackenedBrass);
            Detail(lamp, "LeadToWall", V(.4f,.013f,.385f), V(.016f,.016f,.19f), blackenedBrass);
            Detail(lamp, "LeadDrop", V(.4f,-.1185f,.48f), V(.016f,.263f,.016f), blackenedBrass);
            // The outlet and plug hang off root, not the lamp. The plug's front face sits .032
            // nearer than the outlet's face, so it stands proud of it.
            Detail(root, "DeskOutlet", V(-1.15f,.8f,3.43f), V(.12f,.15f,.04f), teal);
            Detail(root, "DeskPlug", V(-1.15f,.79f,3.398f), V(.055f,.075f,.04f), blackenedBrass);
            // Euler(90,0,0) turns the light's forward axis from +z to straight down, so the spot
            // shines onto the bench from just under the shade.
            var lightGO = new GameObject("SurveyDeskTaskLight"); lightGO.transform.SetParent(lamp,false); lightGO.transform.localPosition=V(0,.414f,-.06f); lightGO.transform.localRotation=Quaternion.Euler(90,0,0);
            // This light casts no shadows. A 120-degree cone with an 80-degree inner cone reaches
            // 2.1 units from the lamp.
            var light=lightGO.AddComponent<Light>(); light.type=LightType.Spot; light.color=new Color(1,.89f,.7f); light.intensity=.65f; light.range=2.1f; light.spotAngle=120; light.innerSpotAngle=80; light.shadows=LightShadows.None;
        }

        /// <summary>
        /// Builds one concealed nook, one search cabinet and one investigation station per known
        /// case key. The last int passed to ConcealedNook and InvestigationStation selects the
        /// decor style, 0 to 5 in switch order.
        /// </summary>
        void BuildExplorationSpaces(string key)
        {
            switch (key)
            {
                case "yacht":
                    // The yacht is the only case that also builds the laundry and torn-manifest
                    // discoveries here.
                    BuildLaundryDiscovery(); BuildTornManifestDiscovery();
                    ConcealedNook(key,"chart-room","chart cabinet",V(-9,.11f,-35.9f),180,new Color(.16f,.28f,.29f),0,"A quiet chart room opens behind the shelves.");
                    SearchCabinet(key,"salon-drawer","salon drawer",V(-10,.11f,16.8f),0,new Color(.18f,.28f,.29f));
                    InvestigationStation(key,"navigation-table","navigation table",V(LD_H,.11f,-21.5f),0,0);
                    break;
                case "alpine_observatory":
                    ConcealedNook(key,"plate-store","plate cabinet",V(9.5f,.1f,-53),180,new Color(.24f,.39f,.4f),1,"Behind the cabinet, a small plate store is sheltered from the cold.");
                    SearchCabinet(key,"map-drawer","map drawer",V(7,.1f,-27.5f),0,new Color(.24f,.39f,.4f));
                    InvestigationStation(key,"optical-bench","optical bench",V(-7,.1f,3.5f),0,1); break;
                case "art_deco_theatre":
                    ConcealedNook(key,"wardrobe-recess","wardrobe screen",V(25.2f,.1f,42),0,new Color(.34f,.13f,.17f),2,"The screen slides aside, revealing a small wardrobe workroom.");
                    SearchCabinet(key,"cloakroom-drawer","cloakroom drawer",V(22,.1f,-50),180,new Color(.34f,.13f,.17f));
                    InvestigationStation(key,"cue-table","cue table",V(-22,.1f,-49),180,2); break;
                case "desert_excavation":
                    ConcealedNook(key,"survey-recess","carved screen",V(-37,0,22),-90,new Color(.59f,.45f,.3f),3,"A sheltered survey recess lies beyond the stone screen.");
                    SearchCabinet(key,"field-drawer","field drawer",V(-12,0,-46),180,new Color(.32f,.39f,.3f));
                    InvestigationStation(key,"restoration-table","restoration table",V(-34,.07f,-2.5f),0,3); break;
                case "sleeper_train":
                    ConcealedNook(key,"porters-store","luggage cabinet",V(-1.5f,.125f,-69),0,new Color(.22f,.31f,.33f),4,"The luggage cabinet conceals a compact porter's store.");
                    SearchCabinet(key,"observation-drawer","observation drawer",V(0,.125f,-74),0,new Color(.29f,.2f,.14f));
                    InvestigationStation(key,"travel-game","travel game table",V(-1.5f,.125f,-55.7f),0,4); break;
                case "venetian_palazzo":
                    ConcealedNook(key,"conservators-study","gallery cabinet",V(-15.5f,7,32),0,new Color(.19f,.31f,.27f),5,"A private conservation study is tucked behind the display.");
                    SearchCabinet(key,"arrival-drawer","console drawer",V(-8,0,-24),180,new Color(.19f,.31f,.27f));
                    InvestigationStation(key,"seal-table","seal table",V(23,0,-16.5f),0,5); break;
            }
            // Binding runs after the switch for every key, including a key with no case above, for
            // which no spaces were built.
            BindInvestigationPuzzles(key);
            BindCaseDiscoveries(key);
        }

        Transform SetRoot(string name, Vector3 position = default, float yaw = 0)
        {
            // The new object is parented to _root without keeping its world position, and then its
            // world position and yaw are set. The given coordinates are therefore world-space,
            // whatever _root's transform is.
            Transform t = new GameObject(name).transform; t.SetParent(_root,false); t.position=position; t.rotation=Quaternion.Euler(0,yaw,0); return t;
        }

        Transform Anchor(Transform parent,string name,Vector3 p)
        { Transform t=new GameObject(name).transform; t.SetParent(parent,false); t.localPosition=p; return t; }

        EnvironmentContentSocket ContentSocket(Transform parent,string id,Vector3 p,EnvironmentContentSocket.ContentKind kind,EnvironmentInteractable reveal=null)
        {
            // The socket object is named Socket_ plus the id. reveal links it to an interactable
            // and is null for station puzzles.
            var s=Anchor(parent,"Socket_"+id,p).gameObject.AddComponent<EnvironmentContentSocket>();
            s.Configure(id,kind,reveal);
            return s;
        }

        void InteractionCue(EnvironmentInteractable item,Transform parent,Vector3 p)
        {
            // The glowing diamond is made shadowless and non-static before the item takes it as
            // its cue transform.
            GameObject cue=Detail(parent,"FocusDiamond",p,V(.11f,.11f,.035f),Glow(new Color(.73f,.54f,.27f)));
            cue.GetComponent<Renderer>().shadowCastingMode=ShadowCastingMode.Off; cue.isStatic=false;
            item.SetCue(cue.transform);
        }

        /// <summary>
        /// Builds a cabinet front set into a shallow room. A fixed right panel and a sliding left
        /// panel hide the opening, and a worktop sits inside. An interactable's slide reveals the
        /// evidence and puzzle sockets on the worktop. style picks the slide's decor.
        /// </summary>
        void ConcealedNook(string key,string id,string label,Vector3 p,float yaw,Color color,int style,string observation)
        {
            Transform root=SetRoot("ConcealedNook_"+id,p,yaw);
            // The panel material is the case colour moved 60% toward a pale stone tone.
            Material m=Mat(color),panel=Mat(Color.Lerp(color,new Color(.72f,.68f,.57f),.6f));
            Material concealed=Mat(new Color(.065f,.1f,.105f));
            // The back, sides and ceiling enclose a room 6.4 wide and 3.6 deep, running from z
            // about -.05 to 3.55 behind the cabinet line.
            StagecraftMesh.Prop(root,"NookBack",V(0,1.75f,3.55f),V(6.4f,3.5f,.2f),panel);
            foreach(float x in new[]{-3.15f,3.15f}) StagecraftMesh.Prop(root,"NookSide",V(x,1.75f,1.75f),V(.2f,3.5f,3.6f),m);
            StagecraftMesh.Prop(root,"NookCeiling",V(0,3.56f,1.75f),V(6.4f,.18f,3.6f),panel);
            Detail(root,"NookFloor",V(0,.013f,1.75f),V(6.1f,.025f,3.4f),darkWood);
            // A two-panel cabinet: one fixed panel and one moving slide.
            StagecraftMesh.Prop(root,"CabinetLeftPier",V(-2.91f,1.7f,-.1f),V(.48f,3.4f,.46f),m);
            // The fixed panel covers x .06 to 3.09 at z -.44. The sliding panel below covers x
            // -2.64 to -.06 slightly further back, at z -.07, so the hidden opening is the left
            // half.
            StagecraftMesh.Prop(root,"CabinetFixedPanel",V(1.57f,1.7f,-.44f),V(3.03f,3.4f,.22f),m);
            Detail(root,"CabinetCrown",V(0,3.42f,-.22f),V(6.5f,.2f,.78f),darkWood);
            Detail(root,"CrownInlay",V(0,3.35f,-.63f),V(6.28f,.035f,.035f),Brass);
            Detail(root,"LowerTrack",V(0,.035f,-.15f),V(6.18f,.035f,.45f),Brass);
            // Everything parented to slide moves with it. The V(2.9,0,0) passed to Configure as
            // the slide offset equals the move from x -1.35 to 1.55, which is behind the fixed
            // panel.
            Transform slide=Anchor(root,"SlidingPanel",V(-1.35f,0,-.07f));
            StagecraftMesh.Prop(slide,"PanelCollision",V(0,1.66f,0),V(2.58f,3.3f,.2f),m);
            foreach(float x in new[]{-1.17f,1.17f}) Detail(slide,"PanelStile",V(x,1.67f,-.13f),V(.085f,3.17f,.07f),darkWood);
            // Styles 0 and 1 share three shelf levels, at y .55, 1.40 and 2.25. Style 0 fills each
            // level with seven books facing outward; style 1 fills it with three plate wallets .72
            // apart.
            if(style==0||style==1){ // library shelves or conservation wallet racks
                for(int level=0;level<3;level++){float y=.55f+level*.85f;Detail(slide,"Recess",V(0,y+.33f,-.12f),V(2.18f,.7f,.035f),concealed);Detail(slide,"ShelfLip",V(0,y,-.24f),V(2.24f,.08f,.28f),darkWood);
                    if(style==0){Transform books=Anchor(slide,"Books",V(.92f,y+.055f,-.19f));books.localRotation=Quaternion.Euler(0,180,0);Books(books,Vector3.zero,7);}
                    else for(int col=0;col<3;col++){Detail(slide,"PlateWallet",V(-.72f+col*.72f,y+.27f,-.18f),V(.62f,.44f,.1f),panel);Detail(slide,"IndexTab",V(-.72f+col*.72f,y+.24f,-.25f),V(.22f,.08f,.03f),Brass);}}
            }else if(style==2){ // theatrical velvet curtain bay
                // Eleven pleats at .204 spacing run from x -1.02 to 1.02 across the slide.
                for(int pleat=0;pleat<11;pleat++) Detail(slide,"UpholsteredPleat",V(-1.02f+pleat*.204f,1.7f,-.16f),V(.15f,2.74f,.14f),velvet);
            }else if(style==3){ // survey recess: carved relief
                // A 3 by 3 grid at .65 by .84 spacing, each lozenge a box turned 45 degrees about
                // its depth axis.
                for(int row=0;row<3;row++)for(int col=0;col<3;col++) Detail(slide,"CarvedLozenge",V((col-1)*.65f,.75f+row*.84f,-.16f),V(.27f,.4f,.06f),panel).transform.localRotation=Quaternion.Euler(0,0,45);
            }else if(style==4){ // sleeper-train store: louvres
                // Fourteen louvres run from y .45 to 2.92 at .19 pitch.
                for(int louver=0;louver<14;louver++) Detail(slide,"CabinetLouver",V(0,.45f+louver*.19f,-.17f),V(2.2f,.11f,.13f),darkWood);
            }else{ // Venetian study: gilt reliefs on a framed display panel
                // Style 5 and any other value land here. The five reliefs shrink from 1.08 tall at
                // the centre to .92 and .76 outward, and tilt by 0, ±12 and ±24 degrees.
                Detail(slide,"InsetFrame",V(0,1.9f,-.18f),V(1.94f,2.22f,.14f),Brass);Detail(slide,"VelvetDisplay",V(0,1.9f,-.265f),V(1.8f,2.08f,.05f),concealed);
                for(int relief=0;relief<5;relief++) Detail(slide,"GiltRelief",V((relief-2)*.21f,1.8f,-.3f),V(.11f,1.08f-Mathf.Abs(relief-2)*.16f,.05f),Brass).transform.localRotation=Quaternion.Euler(0,0,(relief-2)*-12);
            }
            // The pull sits on the slide's right edge, so it travels with the panel.
            Detail(slide,"InsetPull",V(.94f,1.4f,-.31f),V(.055f,.33f,.07f),Brass);
            for(int flute=0;flute<4;flute++) Detail(root,"FixedPanelFlute",V(.4f+flute*.72f,1.72f,-.575f),V(.035f,2.98f,.025f),Brass);
            // cabinet base and contained work surface
            StagecraftMesh.Prop(root,"RecessWorktop",V(.2f,.94f,2.87f),V(4.8f,.16f,.85f),darkWood);
            foreach(float x in new[]{-1.9f,2.3f}) StagecraftMesh.Prop(root,"RecessTableLeg",V(x,.45f,2.87f),V(.15f,.9f,.65f),m);
            Detail(root,"FeltTray",V(-.65f,1.031f,2.85f),V(1.1f,.025f,.58f),m);
            Detail(root,"WorkMat",V(1.05f,1.035f,2.85f),V(1.28f,.022f,.58f),panel);
            TaskLamp(root,V(-1.55f,1.03f,2.93f),m);
            // Focus, approach and interior all share x -1.35, the centre of the sliding panel's
            // opening. Approach is in front of the cabinet, focus is at the panel face, and
            // interior is inside the room.
            Transform focus=Anchor(root,"Focus",V(-1.35f,1.4f,-.52f));
            Transform approach=Anchor(root,"Approach",V(-1.35f,1f,-2.35f));
            Transform interior=Anchor(root,"Interior",V(-1.35f,1f,1.3f));
            // The interactable is added before the finishing calls and configured after them.
            // Those calls receive slide, so anything they attach to it moves with the panel.
            var item=root.gameObject.AddComponent<EnvironmentInteractable>();
            // Style 3 finishing keys on style, while the porter's store and conservator's study
            // key on id.
            if(style==3) FinishSurveyRecess(root,slide);
            if(id=="porters-store") FinishPorterStore(root,slide);
            if(id=="conservators-study"){FinishConservatorFacade(root,slide);FinishConservatorStudy(root);}
            // The interaction id is key/id. Both sockets extend it with /evidence or /puzzle and
            // pass item as their reveal.
            item.Configure(key+"/"+id,label,observation,focus,approach,slide,V(2.9f,0,0),"Slide",interior);
            ContentSocket(root,key+"/"+id+"/evidence",V(-.65f,1.07f,2.85f),EnvironmentContentSocket.ContentKind.Evidence,item);
            ContentSocket(root,key+"/"+id+"/puzzle",V(1.05f,1.07f,2.85f),EnvironmentContentSocket.ContentKind.Puzzle,item);
            // The cue sits about .5 above the focus point, on the panel face.
            InteractionCue(item,root,V(-1.35f,1.92f,-.54f));
        }

        /// <summary>
        /// Builds a low cabinet with a pull-out drawer holding an evidence socket. The drawer is
        /// the interactable's moving part and carries its contents with it.
        /// </summary>
        void SearchCabinet(string key,string id,string label,Vector3 p,float yaw,Color color)
        {
            Transform root=SetRoot("SearchCabinet_"+id,p,yaw);
            Material m=Mat(color); StagecraftMesh.Prop(root,"CabinetBody",V(0,.36f,0),V(2.5f,.66f,1.3f),m);
            StagecraftMesh.Prop(root,"CabinetTop",V(0,1.22f,0),V(2.62f,.13f,1.4f),darkWood);
            foreach(float s in new[]{-1.18f,1.18f}) StagecraftMesh.Prop(root,"CabinetSide",V(s,.94f,0),V(.14f,.5f,1.3f),m);
            StagecraftMesh.Prop(root,"CabinetBack",V(0,.94f,.58f),V(2.32f,.5f,.14f),m);
            Detail(root,"DrawerShadow",V(0,.92f,.49f),V(2.18f,.45f,.04f),Mat(new Color(.045f,.07f,.07f)));
            foreach(float x in new[]{-.97f,.97f}) Detail(root,"DoorInlay",V(x,.36f,-.667f),V(.025f,.43f,.025f),Brass);
            // The drawer anchor starts at the cabinet origin, so its parts use cabinet
            // coordinates. The Open offset V(0,0,-.86) points to the cabinet front, toward the
            // approach point at z -2.5.
            Transform drawer=Anchor(root,"PulloutDrawer",Vector3.zero);
            StagecraftMesh.Prop(drawer,"DrawerFront",V(0,.94f,-.68f),V(2.25f,.43f,.12f),m);
            StagecraftMesh.Prop(drawer,"DrawerBase",V(0,.76f,-.05f),V(2.16f,.08f,1.14f),darkWood);
            foreach(float s in new[]{-1.04f,1.04f}) Detail(drawer,"DrawerSide",V(s,.9f,-.05f),V(.055f,.24f,1.12f),darkWood);
            Detail(drawer,"DrawerLining",V(0,.808f,-.06f),V(1.98f,.02f,1.02f),Mat(new Color(.34f,.43f,.38f)));
            foreach(float x in new[]{-.35f,.35f}) Detail(drawer,"DrawerDivider",V(x,.865f,-.06f),V(.025f,.1f,1.02f),darkWood);
            Detail(drawer,"BrassPull",V(0,.94f,-.78f),V(.4f,.055f,.075f),Brass);
            TaskLamp(root,V(-.78f,1.29f,.2f),m);
            FinishSearchCabinet(root,drawer,color);
            var item=root.gameObject.AddComponent<EnvironmentInteractable>();
            // The observation text depends only on key. Four cases describe a document folio;
            // yacht, venetian_palazzo and any other key describe an empty drawer. The focus anchor
            // hangs off the drawer and the approach anchor off the fixed root.
            item.Configure(key+"/"+id,label,(key=="alpine_observatory"||key=="art_deco_theatre"||key=="desert_excavation"||key=="sleeper_train")?"A document folio rests in the felt-lined drawer. Inspect it to record what it contains.":"An empty felt-lined drawer, neatly divided into small compartments.",Anchor(drawer,"Focus",V(0,1.02f,-.87f)),Anchor(root,"Approach",V(0,1f,-2.5f)),drawer,V(0,0,-.86f),"Open");
            // The socket is a child of the drawer, so it rides out with it.
            ContentSocket(drawer,key+"/"+id+"/evidence",V(0,.85f,-.1f),EnvironmentContentSocket.ContentKind.Evidence,item);
            InteractionCue(item,drawer,V(0,1.18f,-.87f));
        }

        // A contained research station: felt work surface, trestles and a purpose-specific apparatus.
        void InvestigationStation(string key,string id,string label,Vector3 p,float yaw,int style)
        {
            // style must be 0 to 5, because reading has six entries indexed by it, while the final
            // else branch accepts any value above 4.
            Transform root=SetRoot("InvestigationStation_"+id,p,yaw);Material m=Mat(new Color(.19f,.31f,.3f));
            StagecraftMesh.Prop(root,"Worktop",V(0,.94f,0),V(2.9f,.18f,1.75f),darkWood);
            foreach(float x in new[]{-1.2f,1.2f}) StagecraftMesh.Prop(root,"Trestle",V(x,.46f,0),V(.2f,.92f,1.4f),m);
            Detail(root,"WorkSurface",V(0,1.042f,-.04f),V(2.58f,.025f,1.46f),m);
            string[] reading={"A chart, compass and plotting rule share a carefully arranged work surface.","Brass calibration rings surround the optical stage. A tray holds the spare lenses.","A cue sheet and two film reels are laid out for the next performance.","A padded tray keeps the ceramic fragments separate, ready for careful study.","A travel board has recessed squares and a small tray for its pieces.","A seal press and a velvet tray form a compact authentication station." };
            // Styles 0 and 1 share the chart-and-compass layout; only their reading text differs.
            if(style==0||style==1){
                Detail(root,"ChartPaper",V(-.25f,1.063f,0),V(1.74f,.022f,1.04f),couch);
                for(int line=0;line<5;line++) Detail(root,"ChartGrid",V(-.85f+line*.29f,1.078f,0),V(.012f,.008f,.95f),m);
                for(int line=0;line<3;line++) Detail(root,"ChartGrid",V(-.25f,1.078f,(line-1)*.3f),V(1.65f,.008f,.012f),m);
                Ring(root,"CalibrationRing",V(0,1.1f,0),.44f,.036f,Brass);
                Ring(root,"InnerRing",V(0,1.105f,0),.29f,.02f,m);
                // Eight ticks at 45-degree steps sit on a .37 radius, between the .29 inner ring
                // and the .44 outer ring. Each tick is turned so its length points outward from
                // the centre.
                for(int tick=0;tick<8;tick++){float a=tick*Mathf.PI/4;Detail(root,"CompassTick",V(Mathf.Sin(a)*.37f,1.14f,Mathf.Cos(a)*.37f),V(.018f,.013f,.07f),Brass).transform.localRotation=Quaternion.Euler(0,tick*45,0);}
                Detail(root,"PlottingRule",V(-.45f,1.11f,-.56f),V(1.2f,.032f,.1f),Brass);
            }else if(style==2){
                Detail(root,"CuePaper",V(-.58f,1.072f,0),V(.85f,.025f,1.12f),couch);
                for(int line=0;line<6;line++) Detail(root,"CueLine",V(-.62f,1.091f,-.4f+line*.15f),V(.62f,.008f,.013f),m);
                // Four spokes through the hub at 0, 45, 90 and 135 degrees give each reel eight
                // arms.
                foreach(float z in new[]{-.32f,.34f}){Ring(root,"FilmReel",V(.42f,1.1f,z),.29f,.075f,Brass);for(int spoke=0;spoke<4;spoke++) Detail(root,"ReelSpoke",V(.42f,1.12f,z),V(.045f,.028f,.5f),Brass).transform.localRotation=Quaternion.Euler(0,spoke*45,0);}
            }else if(style==3){
                GameObject tray=Resources.Load<GameObject>("Atelier/FragmentStudyTray");
                // The Atelier tray is used when it loads. Otherwise in the fallback, fragment%3
                // picks one of three columns .49 apart and fragment/3 one of two rows .48 apart,
                // so fragment 4 sits at x -.26, z .20.
                if(tray!=null){GameObject study=Object.Instantiate(tray,root);study.name="EpigraphyStudyTray";study.transform.localPosition=V(-.2f,1.058f,0);}
                else{Detail(root,"SortingTray",V(-.2f,1.09f,0),V(1.8f,.065f,1.17f),couch);for(int fragment=0;fragment<5;fragment++)Detail(root,"CeramicStudyPiece",V(-.75f+fragment%3*.49f,1.15f,-.28f+fragment/3*.48f),V(.26f,.08f,.28f),Mat(new Color(.57f,.31f,.19f))).transform.localRotation=Quaternion.Euler(0,fragment*37,0);Detail(root,"SoftBrush",V(.92f,1.1f,-.15f),V(.045f,.035f,.7f),darkWood);Detail(root,"BrushHead",V(.92f,1.1f,.25f),V(.11f,.045f,.16f),couch);}
            }else if(style==4){
                Detail(root,"TravelBoardFrame",V(-.25f,1.08f,0),V(1.6f,.065f,1.4f),Brass);
                // A 6 by 6 board at .25 by .22 pitch. (col+row)%2 alternates the couch and m
                // materials into a checker pattern.
                for(int col=0;col<6;col++)for(int row=0;row<6;row++) Detail(root,"RecessedSquare",V(-.875f+col*.25f,1.12f,-.55f+row*.22f),V(.242f,.025f,.211f),(col+row)%2==0?couch:m);
                Ring(root,"PieceTray",V(.92f,1.13f,0),.23f,.025f,Brass);
            }else{
                // Every style above 4 builds the seal press.
                Detail(root,"PressBase",V(-.58f,1.12f,0),V(.65f,.12f,.76f),Brass);Detail(root,"PressUpright",V(-.58f,1.42f,.25f),V(.11f,.65f,.12f),Brass);Detail(root,"PressArm",V(-.58f,1.76f,-.01f),V(.12f,.09f,.62f),Brass);Detail(root,"PressHandle",V(-.58f,1.8f,-.33f),V(.44f,.09f,.11f),darkWood);Ring(root,"SealDie",V(-.58f,1.23f,-.08f),.15f,.045f,Brass);Detail(root,"VelvetTray",V(.5f,1.1f,0),V(.83f,.07f,1.05f),velvet);
            }
            TaskLamp(root,V(1.08f,1.05f,.53f),m);
            // The station is configured with only focus and approach, so unlike the nook and
            // cabinet it has no moving part or interior.
            var item=root.gameObject.AddComponent<EnvironmentInteractable>();item.Configure(key+"/"+id,label,reading[style],Anchor(root,"Focus",V(0,1.27f,-.89f)),Anchor(root,"Approach",V(0,1f,-2.5f)));
            // This puzzle socket gets no reveal interactable, unlike the sockets in nooks and
            // cabinets.
            ContentSocket(root,key+"/"+id+"/puzzle",V(0,1.17f,0),EnvironmentContentSocket.ContentKind.Puzzle);
            InteractionCue(item,root,V(0,1.52f,-.91f));
        }

        void Ring(Transform parent,string name,Vector3 p,float radius,float thickness,Material mat)
        {
            // Sweeps a closed square section, thickness wide and thickness tall, from
            // radius-thickness out to radius; the fifth point repeats the first to close it. The
            // key string encodes radius and thickness. Radii above 3 get 128 segments instead of
            // 64, and every ring built here has a radius under .5.
            StagecraftMesh.Turned(parent,name,p,$"ring-{radius}-{thickness}",new[]{new Vector2(radius-thickness,0),new Vector2(radius,0),new Vector2(radius,thickness),new Vector2(radius-thickness,thickness),new Vector2(radius-thickness,0)},mat,radius>3?128:64);
        }

        void TaskLamp(Transform parent,Vector3 p,Material enamel)
        {
            Transform lamp=Anchor(parent,"TaskLamp",p);
            // The foot profile runs from near the axis out to .23, steps in to .15 at the top and
            // returns to the axis.
            StagecraftMesh.Turned(lamp,"LampFoot",Vector3.zero,"task-lamp-foot",new[]{new Vector2(.002f,0),new Vector2(.23f,0),new Vector2(.23f,.045f),new Vector2(.15f,.08f),new Vector2(.002f,.08f)},Brass,48);
            Detail(lamp,"LampStem",V(0,.28f,.04f),V(.04f,.46f,.045f),Brass);
            Detail(lamp,"EnamelShade",V(0,.53f,-.09f),V(.56f,.18f,.32f),enamel);
            Detail(lamp,"OpalLens",V(0,.436f,-.1f),V(.48f,.024f,.25f),Glow(new Color(.76f,.66f,.46f)));
            // Every lamp adds its own warm point light just under the shade, reaching 3.2 units.
            Light l=Anchor(lamp,"WarmWorkLight",V(0,.38f,-.17f)).gameObject.AddComponent<Light>();
            l.type=LightType.Point;l.color=new Color(1,.85f,.64f);l.intensity=1.9f;l.range=3.2f;
        }
    }
}
