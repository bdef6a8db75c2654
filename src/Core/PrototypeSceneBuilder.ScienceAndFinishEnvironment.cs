/*
 * Finishes a built scene according to a scene key, with every object created under, looked up
 * beneath or hidden under the shared _root. FinishEnvironment runs a fixed sequence of finishers,
 * passing the key to most and calling two only for their matching keys. It then turns high point
 * lights into pendant spot lamps, and because that pass runs last it also sees lights the
 * finishers added. Several finishers first check that their Atelier prefabs load from Resources
 * and return before changing anything if one is missing, which leaves the greybox as built. Others
 * hide greybox renderers and colliders and place models in their place, or add collider-less
 * Detail boxes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using MurderMystery.UI;

namespace MurderMystery.Core
{
public sealed partial class PrototypeSceneBuilder : MonoBehaviour
{
    /// <summary>
    /// Returns before placing anything when the network prefab is absent. Otherwise it labels the
    /// display and adds a wall-wash task light.
    /// </summary>
    private void FinishInstrumentNetwork() {
        if (Resources.Load<GameObject>("Atelier/CaelumInstrumentNetwork") == null) return;
        Transform d=WorkroomProp("CaelumInstrumentNetwork","CaelumInstrumentNetworkDisplay",V(25.3f,1.50f,-0.32f),180);
        RecordsLabel(d,"NetworkTitle","INSTRUMENT NETWORK",V(0,1.63f,0.115f),3f,.23f,1f);
        string[] sources = { "TELESCOPE", "SPECTRA", "WEATHER" };
        // Source labels stack downward 0.35 apart at x = 1.10, so TELESCOPE sits at y 1.20,
        // SPECTRA at 0.85 and WEATHER at 0.50.
        for (int i = 0; i < sources.Length; i++)
            RecordsLabel(d, "NetworkSource_" + i, sources[i], V(1.10f, 1.20f - i * 0.35f, 0.132f), .82f, .14f, .62f).color = new Color(0.10f, .21f, .22f);
        RecordsLabel(d, "NetworkProcessing", "PROCESSING", V(-0.10f, 0.43f, 0.122f), .82f, .12f, .56f);
        RecordsLabel(d, "NetworkArchive", "ARCHIVE", V(-1.22f, 0.43f, 0.122f), .82f, .12f, .56f);
        RecordsLabel(d,"NetworkLegend","ACQUISITION / PROCESSING / STORAGE",V(0,.17f,.117f),2.95f,.095f,.56f);
        // A face-down fixture washes the display without casting shadows.
        ScienceTaskLight("InstrumentNetwork",V(25.3f,4f,-0.32f),180,2.4f,true);
        // Finds the fixture by the name ScienceTaskLight gives it, so this must follow that call.
        // It overrides the Soft shadows that method sets.
        var f=_root.Find("CaelumTaskFixture_InstrumentNetwork");
        if(f!=null)f.GetComponentInChildren<Light>().shadows=LightShadows.None;
    }
    private void FinishOpticsDetails() {
        // The title is only added when the chart model was placed. The calibration kit is placed
        // regardless of the chart's result.
        Transform d=AtelierModels.Place("OpticsResolutionChart",_root,"CaelumResolutionChart",V(11.7f,2.8f,-13.68f),0);
        if(d!=null){var label=new GameObject("ResolutionTitle").AddComponent<TextMeshPro>();label.transform.SetParent(d,false);label.transform.localPosition=V(0,1.19f,.124f);label.transform.localRotation=Quaternion.Euler(0,180,0);label.text="RESOLUTION / FOCUS";label.fontSize=.64f;label.characterSpacing=2;label.color=new Color(.94f,.92f,.78f);label.alignment=TextAlignmentOptions.Center;label.rectTransform.sizeDelta=new Vector2(1.87f,.17f);}
        AtelierModels.Place("OpticsCalibrationKit",_root,"CaelumCalibrationKit",V(12.81f,1.295f,-11.28f),-90);
    }
    /// <summary>
    /// Places a ScienceWallLight fixture named "CaelumTaskFixture_" + name and tunes its child
    /// light. It returns silently when the model or its light is missing.
    /// </summary>
    private void ScienceTaskLight(string name,Vector3 position,float yaw,float intensity=18,bool wallWash=false){
        Transform fixture=AtelierModels.Place("ScienceWallLight",_root,"CaelumTaskFixture_"+name,position,yaw);if(fixture==null)return;
        Light light=fixture.GetComponentInChildren<Light>();if(light==null)return;
        light.name="CaelumTaskLight_"+name;
        // Wall-wash lights aim straight down. Others tilt forward along (0, -0.86, 0.51), about
        // 31° off vertical.
        light.transform.localPosition=V(0,0.06f,.44f);light.transform.localRotation=Quaternion.LookRotation(wallWash?Vector3.down:V(0,-.86f,.51f));
        // Wall washes get a tighter 95°/60° cone and 5 m range, against 105°/75° and 7.5 m
        // otherwise. The default intensity of 18 is replaced by 2.4 and 3.2 in this file's
        // wall-wash calls.
        light.color=new Color(1f,.94f,.83f);light.intensity=intensity;light.range=wallWash?5f:7.5f;light.spotAngle=wallWash?95:105;light.innerSpotAngle=wallWash?60:75;
        light.shadows=LightShadows.Soft;light.shadowBias=.025f;light.shadowNormalBias=.06f;light.shadowStrength=wallWash?.45f:1;
    }
    /// <summary>
    /// Places an OpticsDiagram under the given name and adds an "OPTICAL PATH" title in its local
    /// space. It does nothing when the model is unavailable.
    /// </summary>
    private void ScienceDiagram(string name,Vector3 position,float yaw){
        Transform d=AtelierModels.Place("OpticsDiagram",_root,name,position,yaw);if(d==null)return;
        var label=new GameObject("DiagramTitle").AddComponent<TextMeshPro>();label.transform.SetParent(d,false);label.transform.localPosition=V(0,1.51f,.119f);label.transform.localRotation=Quaternion.Euler(0,180,0);label.text="OPTICAL PATH";label.fontSize=.82f;label.characterSpacing=3;label.color=new Color(.94f,.92f,.78f);label.alignment=TextAlignmentOptions.Center;label.rectTransform.sizeDelta=new Vector2(2.30f,.20f);
    }
    /// <summary>
    /// Needs both cabinet prefabs, otherwise the greybox cabinet is left untouched. Only direct
    /// children of root whose names match exactly are hidden.
    /// </summary>
    private void FinishSearchCabinet(Transform root,Transform drawer,Color color) {
        if (Resources.Load<GameObject>("Atelier/FittedSearchCabinet")==null || Resources.Load<GameObject>("Atelier/FittedSearchDrawer")==null) return;
        foreach(Transform child in root){
            if(child.name=="CabinetBody"||child.name=="CabinetTop"||child.name=="CabinetSide"||child.name=="CabinetBack"||child.name=="DrawerShadow"||child.name=="DoorInlay")HideRenderers(child);
        }
        HideRenderers(drawer);
        AtelierModels.Place("FittedSearchCabinet",root,"FittedSearchCarcass",Vector3.zero,180,"Enamel",color);
        // The tray is parented to the drawer rather than the cabinet, so it follows the drawer's
        // transform.
        AtelierModels.Place("FittedSearchDrawer",drawer,"FittedSearchTray",V(0,.72f,0),180,"Enamel",color);
    }
    private void FinishServerServiceBay() {
        // Both models must load before anything is placed.
        if(Resources.Load<GameObject>("Atelier/CaelumServerServicePanel")==null || Resources.Load<GameObject>("Atelier/CaelumFileCredenza")==null) return;
        Transform panel=WorkroomProp("CaelumServerServicePanel","CaelumServerService",V(15.12f,1.8f,-2.8f),90);
        RecordsLabel(panel,"ServiceTitle","SERVICE / DIAGNOSTICS",V(0,1.71f,.172f),2.24f,.16f,.78f);
        string[] bins={"FUSES","CONTACTS","FASTENERS"};
        // Bin labels step 0.81 along x, giving FUSES at -0.81, CONTACTS at 0 and FASTENERS at
        // 0.81.
        for(int i=0;i<3;i++)RecordsLabel(panel,"ServiceBin_"+i,bins[i],V(-.81f+i*.81f,.264f,.419f),.31f,.061f,.23f).color=new Color(.10f,.21f,.22f);
        Transform cabinet=WorkroomProp("CaelumFileCredenza","CaelumServerServiceCabinet",V(15.64f,.11f,-2.8f),90);
        string[] drawers={"CABLES","ADAPTORS","TEST LEADS","SPARES","MANUALS","SERVICE LOG"};
        // i is the drawer row and j the column, and drawers[i*2+j] fills rows bottom-up:
        // CABLES/ADAPTORS at y 0.32, TEST LEADS/SPARES at 0.70, MANUALS/SERVICE LOG at 1.08.
        // Columns sit at x ±0.79.
        for(int i=0;i<3;i++)for(int j=0;j<2;j++)RecordsLabel(cabinet,"ServiceDrawer_"+i+"_"+j,drawers[i*2+j],V(j==0?-.79f:.79f,.32f+i*.38f,.474f),.28f,.054f,.18f).color=new Color(.10f,.21f,.22f);
        ScienceTaskLight("ServerService",V(15.32f,4.05f,-2.8f),90,3.2f,true);
        // Like the instrument network, this relies on ScienceTaskLight's fixture name and replaces
        // its Soft shadows.
        var f=_root.Find("CaelumTaskFixture_ServerService");if(f!=null)f.GetComponentInChildren<Light>().shadows=LightShadows.None;
    }
    private void FinishServiceYard(string key) {
        // Applies only to the desert_excavation key.
        if(key!="desert_excavation")return;
        string[] needed={"ExpeditionPowerUnit","NitrogenCylinderBank","NitrogenServiceLine","NorthServiceBed","YardProtectionPost"};
        // Every listed prefab must load. A single miss returns before any greybox source is
        // hidden, so the yard is never left half replaced.
        foreach(string asset in needed) if(Resources.Load<GameObject>("Atelier/"+asset)==null) return;
        string[] sources={"GeneratorPrimary","GeneratorBackup","CylinderRack","NitrogenCylinder_0","NitrogenCylinder_1","NitrogenCylinder_2","NitrogenCylinder_3","FixedNitrogenPipeEast","FixedNitrogenPipeSouth","NorthServiceChannel"};
        foreach(string source in sources) HideServiceYardSource(source);
        WorkroomProp("ExpeditionPowerUnit","GeneratorPrimaryHousing",V(39.5f,.09f,17.5f),180);
        WorkroomProp("ExpeditionPowerUnit","GeneratorBackupHousing",V(39.5f,.09f,27),180);
        WorkroomProp("NitrogenCylinderBank","GeneratorGasBank",V(28.9f,.09f,21),0);
        WorkroomProp("NitrogenServiceLine","GeneratorFixedServiceLine",V(10,-.045f,36.6f),0);
        WorkroomProp("NorthServiceBed","NorthChannelStoneBed",V(0,-.045f,34),0);
        // Each existing fence post is hidden and a model put at its x/z. Posts within 9 units of
        // (34, 22) on both axes, a square rather than a circle, sit at pad height 0.09, the rest
        // at -0.045. For example, a post at (39, 17.5) differs by 5 and 4.5 and so gets 0.09.
        for(int i=0;i<8;i++){Transform old=_root.Find("GeneratorFencePost_"+i);if(old==null)continue;HideServiceYardSource(old.name);bool protectApparatus=Mathf.Abs(old.position.x-34)<9&&Mathf.Abs(old.position.z-22)<9;WorkroomProp("YardProtectionPost","GeneratorProtectionPost_"+i,V(old.position.x,protectApparatus?.09f:-.045f,old.position.z),0);}
        // A single continuous, plain on-site finish for the one excavation pad; joints use thin,
        // low-contrast rules.
        Material pad=Mat(new Color(.38f,.40f,.36f));_root.Find("GeneratorPad").GetComponent<Renderer>().sharedMaterial=pad;
        Transform padFinish=SetRoot("GeneratorPadFinish",Vector3.zero,0);Material joint=Mat(new Color(.27f,.30f,.27f));
        // These joints run along z at fixed x positions. The next loop lays the cross joints along
        // x, both 0.092 high so they sit just above the pad.
        foreach(float x in new[]{28,34,SS_FWD})Detail(padFinish,"PadExpansionJoint",V(x,.092f,22),V(.022f,.006f,17.8f),joint);
        foreach(float z in new[]{BEAM,22,28})Detail(padFinish,"PadExpansionJoint",V(34,.092f,z),V(17.8f,.006f,.022f),joint);
        SurveyWorkLight("GeneratorSouth",V(34,4.1f,12.4f),V(39,1.5f,17.5f),18,SS_X);
        SurveyWorkLight("GeneratorNorth",V(34,4.1f,31.3f),V(39,1.5f,27),18,SS_X);
        // These lookups depend on the names SurveyWorkLight produces and must follow those two
        // calls.
        _root.Find("SurveyLight_GeneratorSouth").position=V(0,-.045f,0);
        _root.Find("SurveyLight_GeneratorNorth").position=V(0,-.045f,0);
    }
    /// <summary>
    /// Disables only the named object's own renderer and collider, not its children. The object
    /// stays in the hierarchy, so its position can still be read afterwards, as the fence-post loop
    /// does.
    /// </summary>
    private void HideServiceYardSource(string name){
        Transform t=_root.Find(name);if(t==null)return;if(t.GetComponent<Renderer>()!=null)t.GetComponent<Renderer>().enabled=false;if(t.GetComponent<Collider>()!=null)t.GetComponent<Collider>().enabled=false;
    }
    /// <summary>
    /// Each read calls Mat again and sets metallic 0.65 and smoothness 0.42 on the result.
    /// </summary>
    Material Brass { get { Material m=Mat(new Color(.58f,.40f,.19f));m.SetFloat("_Metallic",.65f);m.SetFloat("_Smoothness",.42f);return m; } }
    private GameObject Detail(Transform parent,string name,Vector3 p,Vector3 size,Material mat)
    {
        GameObject visual=StagecraftMesh.Prop(parent,name,p,size,mat);
        // Details are purely visual, so their colliders are removed.
        var c=visual.GetComponent<Collider>();
        // Destroy is used in play mode and DestroyImmediate in the editor, where Destroy cannot be
        // called. In play mode Destroy takes effect at the end of the frame.
        if(Application.isPlaying)Destroy(c);else DestroyImmediate(c);
        return visual;
    }
    /// <summary>Finishes comparatively generic greybox interiors with joinery and practicals, without altering the natural caves.</summary>
    private void FinishEnvironment(string key)
    {
        // FinishArchitecture runs first, when fewer objects exist under _root for its slab scan.
        FinishArchitecture(key);
        if(key=="alpine_observatory") FinishObservatoryCornices();
        FinishCaseSurfaces(key);
        FinishHeroProps(key);
        if(key=="yacht")FinishYachtSalon();
        RefineEnvironmentCraft(key);
        RefineRoomIdentity(key);
        FinishAtelierFeatures(key);
        FinishArchitecturalDetail(key);
        FinishSciencePresentation(key);
        FinishConductorStation(key);
        FinishCarriageBaggage(key);
        FinishCarriageService(key);
        FinishCarriageSleeper(key);
        FinishCompartmentFour(key);
        FinishCarriageCab(key);
        FinishTelephoneSalon(key);
        FinishRovinaLandscape(key);
        FinishObservationSalon(key);
        FinishObservatoryWorkrooms(key);
        FinishObservatoryRecords(key);
        FinishObservatoryGallery(key);
        FinishAlpineLandscape(key);
        FinishObservatoryDome(key);
        FinishDomeHardware(key);
        FinishCartography(key);
        FinishDiningRooms(key);
        FinishCasino(key);
        FinishBars(key);
        FinishPresentationFurniture(key);
        FinishAVEquipment(key);
        FinishIntakeLaboratory(key);
        FinishIntakeArchitecture(key);
        FinishFreightPacking(key);
        FinishFreightInterior(key);
        FinishOperationsCamp(key);
        FinishMessTent(key);
        FinishFlightShed(key);
        FinishDroneControl(key);
        FinishEpigraphyWorkshop(key);
        FinishArchiveTrailer(key);
        FinishRemainsClinic(key);
        FinishTombPavilion(key);
        FinishTombService(key);
        FinishSurveyRoute(key);
        FinishExcavationTerrain(key);
        FinishNecropolis(key);
        FinishServiceYard(key);
        FinishFieldLighting(key);
        FinishPalazzoSalon(key);
        FinishAuthenticationGallery(key);
        FinishPalazzoStairs(key);
        FinishManuscriptLibrary(key);
        FinishManuscriptDecor(key);
        FinishPalazzoCourtyard(key);
        FinishSunDeck(key);
        // Point lights hung at least 2.5 m above the floor become downward spot lamps with a pendant shade.
        Physics.SyncTransforms();
        foreach(Light l in _root.GetComponentsInChildren<Light>())
        {
            // Only point lights are considered, and named hazard, alarm, sconce, bounce, lantern,
            // courtyard and reflected-room lights keep their point shape.
            if(l.type!=LightType.Point || l.name.Contains("Hazard") || l.name.Contains("Alarm") || l.name=="SconceWash" || l.name=="CarriageCeilingBounce" || l.name=="LanternPool" || l.name.StartsWith("CourtyardPractical") || l.name.StartsWith("ReflectedRoomLight_")) continue;
            Vector3 p=l.transform.position;
            // Casts 10 m down, ignoring triggers and layer 2. A light with no hit in that range,
            // or one less than 2.5 m above the hit, stays a point light.
            if(Physics.Raycast(p,Vector3.down,out RaycastHit hit,10f,~(1<<2),QueryTriggerInteraction.Ignore)
                && p.y-hit.point.y>=2.5f)
            {
                // A 90° pitch aims the spot's forward axis straight down.
                l.type=LightType.Spot;l.transform.rotation=Quaternion.Euler(90,0,0);l.spotAngle=135;l.innerSpotAngle=105;

                // A brass shade with a frosted lens, suspended from the ceiling above where one is found.
                Vector3 shade=l.transform.position;Transform group=new GameObject(l.name+"_Pendant").transform;group.SetParent(_root,false);group.position=shade;
                // The ray starts 0.42 above the light, just over the shade's 0.37 top. With
                // ceiling distance d the rod is centred at 0.39 + d/2 and is d + 0.09 long, so it
                // runs from 0.345 up to 0.435 + d. With d = 1 that is 0.345 to 1.435, reaching
                // just past the ceiling at 1.42. With no ceiling within 8 m no rod is added.
                if(Physics.Raycast(shade+Vector3.up*.42f,Vector3.up,out RaycastHit ceiling,8,~(1<<2),QueryTriggerInteraction.Ignore))
                    Detail(group,"PendantSuspension",V(0,.39f+ceiling.distance*.5f,0),V(.042f,ceiling.distance+.09f,.042f),Brass);
                // The profile narrows from a 0.40 rim to 0.07 at the top, 0.37 high.
                StagecraftMesh.Turned(group,"BrassShade",Vector3.zero,"pendant-shade",new[]{new Vector2(.40f,-.010f),new Vector2(.40f,.040f),new Vector2(.22f,.240f),new Vector2(.075f,.280f),new Vector2(.070f,.370f)},Brass,48);
                StagecraftMesh.Turned(group,"FrostedLens",Vector3.zero,"pendant-lens",new[]{new Vector2(.002f,-.025f),new Vector2(.340f,-.025f),new Vector2(.370f,.000f),new Vector2(.002f,.020f)},Glow(new Color(.86f,.67f,.40f)),48);
            }
        }
    }
    private void FinishArchitecture(string key)
    {
        // The desert cave should remain as sculpted as possible; the carved excavation need not be "finished".
        if(key=="desert_excavation") return;
        // Joinery colour depends on the scene key, with a dark blue-green default for any other
        // key.
        Color c = key=="art_deco_theatre" ? new Color(.29f,.12f,.15f)
            : key=="sleeper_train" ? new Color(.30f,.20f,.14f)
            : key=="alpine_observatory" ? new Color(.23f,.34f,.35f)
            : key=="venetian_palazzo" ? new Color(.20f,.32f,.28f)
            : new Color(.08f,.15f,.18f);
        Material joinery=Mat(c);
        // Tall, thin wall slabs receive panelling, rails, skirting and cornices on both faces.
        foreach(MeshRenderer slab in _root.GetComponentsInChildren<MeshRenderer>()){
            string n=slab.name;if(n.Contains("Glass")||n.Contains("Curtain")||n.Contains("Rail")||n.Contains("Rib")||n.Contains("Window"))continue;
            Transform t=slab.transform;Vector3 scale=t.localScale;
            // A wall slab must be under 0.51 thick on one horizontal axis and over 1.5 long on the
            // other. It must also be at least 2.8 tall.
            bool xWide=scale.z<.51f&&scale.x>1.5f,zWide=scale.x<.51f&&scale.z>1.5f;
            if(scale.y<2.8f||!(xWide||zWide))continue;
            // Position minus half the height, which for a centred box is the slab's underside.
            float topDelta=t.position.y-scale.y*.5f;
            // The underside must lie within 0.22 of a multiple of 7. An underside at 0.1 or 7.15
            // passes, while 0.5 is skipped.
            if(Mathf.Abs(topDelta-Mathf.Round(topDelta/7f)*7f)>.22f)continue; // keep raised plinths/benches as plain masses
            float along=xWide?scale.x:scale.z;if(along>130)continue;
            float across=xWide?scale.z:scale.x;
            // si = -1 and si = 1 dress the two faces with one carrier each.
            for(int si=-1;si<=1;si+=2)
            {
                Transform carrier=new GameObject(n+"_Joinery"+si).transform;carrier.SetParent(_root,false);
                // Z-wide slabs are turned 90° so the carrier's local x runs along the wall in both
                // cases.
                carrier.position=t.position;carrier.rotation=t.rotation*(xWide?Quaternion.identity:Quaternion.Euler(0,90,0));
                // Offsets each face 0.035 beyond half the thickness. A 0.3-thick slab puts its
                // faces at ±0.185.
                float yBase=-scale.y*.5f;float side=si*(across*.5f+.035f);
                // Technical study walls are shelved on both sides; suppress only the generic chair rail
                // and skirting there while retaining the plain wall mass.
                bool scienceShelving=key=="alpine_observatory"&&ScienceTechnicalWall(n);
                // The panel covers 0.04 to 1.40 above the underside, just under the chair rail at
                // 1.44.
                Detail(carrier,"LowerPanel",V(0,yBase+.72f,side),V(along,1.36f,.07f),scienceShelving?Mat(new Color(.43f,.55f,.53f)):joinery);
                if(!scienceShelving){
                    Detail(carrier,"ChairRail",V(0,yBase+1.44f,side+si*.035f),V(along,.06f,.065f),Brass);
                    Detail(carrier,"Skirting",V(0,yBase+.11f,side+si*.03f),V(along,.18f,.06f),darkWood);
                }
                if(key!="alpine_observatory"||!ObservatoryCorniceWall(slab)){
                    Detail(carrier,"Cornice",V(0,scale.y*.5f-.2f,side+si*.07f),V(along,.16f,.16f),couch);
                    Detail(carrier,"CorniceInlay",V(0,scale.y*.5f-.31f,side+si*.075f),V(along,.025f,.17f),Brass);
                }
                if(scienceShelving)continue;
                // Splits the run into bays near 2.4 long. A 10-long wall gets 4 bays of 2.5, with
                // beading 2.25 long and at least 0.4.
                int bays=Mathf.Max(1,Mathf.RoundToInt(along/2.4f));float bay=along/bays;
                for(int b=0;b<bays;b++){
                    float x=-along*.5f+bay*(b+.5f);float length=Mathf.Max(.4f,bay-.25f);
                    foreach(float y in new[]{yBase+.27f,yBase+1.25f})
                        Detail(carrier,"PanelBeading",V(x,y,side+si*.042f),V(length,.035f,.035f),joinery);
                    // The vertical stiles span heights 0.27 to 1.25, joining the ends of the two
                    // horizontal beads above.
                    foreach(float end in new[]{-length*.5f,length*.5f})
                        Detail(carrier,"PanelBeading",V(x+end,yBase+.76f,side+si*.042f),V(.035f,.98f,.035f),joinery);
                }
            }
        }
    }
    /// <summary>
    /// Called only for the yacht key. It adds a beam grid, chandeliers, window bays, lamps, palms
    /// and table settings.
    /// </summary>
    private void FinishYachtSalon(){
        // Coherent turned Atelier chandeliers, light valances and palm planters in the main saloon.
        for(int i=0;i<6;i++)Detail(_root,"SalonCeilingBeam",V(-15+i*6,4.77f,10),V(.16f,.22f,20),darkWood);
        for(int i=0;i<5;i++)Detail(_root,"SalonCeilingBeam",V(0,4.77f,i*5),V(32,.22f,.16f),darkWood);
        foreach(float z in new[]{5f,15f}) Chandelier(V(0,4.13f,z));
        // Retire the old shipboard light-panel cylinders. A generic art-deco valance frames each window.
        foreach(string n in new[]{"Salon_L1","Salon_L2"}){Transform t=_root.Find(n);if(t!=null&&t.TryGetComponent(out Renderer r))r.enabled=false;}
        foreach(float x in new[]{-15.55f,15.55f})foreach(float z in new[]{2f,6f,10f,14f,18f}){
            // Bays sit on both sides at five z positions, turned so the ones at negative x face +x
            // and the others face -x.
            Transform b=new GameObject("SalonWindowBay").transform;b.SetParent(_root,false);b.position=V(x,0,z);b.rotation=Quaternion.Euler(0,x<0?90:-90,0);
            foreach(float s in new[]{-1f,1f}){Curtain(b,V(s*1.17f,3.8f,0),.56f,2.6f,velvet);Detail(b,"WindowJamb",V(s*1.13f,2.5f,-.12f),V(.055f,2.12f,.09f),Brass);}
            Detail(b,"CurtainPelmet",V(0,3.86f,.03f),V(2.9f,.2f,.3f),darkWood);Detail(b,"PelmetInlay",V(0,3.78f,.2f),V(2.86f,.027f,.025f),Brass);
            // A low cased window-seat sill connects curtain, window and cushioned bench without specular foil panels.
            Detail(b,"WindowSill",V(0,1.48f,.02f),V(2.5f,.09f,.32f),darkWood);
        }
        foreach(float x in new[]{-6.9f,6.9f})foreach(float z in new[]{3.2f,17.2f})FloorLamp(V(x,0,z));
        foreach(Vector3 p in new[]{V(-12,0,2.3f),V(12,0,18),V(-13.5f,0,18)})Palm(p);
        // Dress the existing dining table.
        bool atelierDining=Resources.Load<GameObject>("Atelier/BanquetTable")!=null;
        float diningTop=atelierDining?.945f:.84f;
        if(!atelierDining)Detail(_root,"DiningRunner",V(0,diningTop-.006f,27.5f),V(.72f,.008f,9.5f),velvet);
        for(int i=0;i<6;i++)foreach(int side in new[]{-1,1})
        {
            // Place settings on both sides, leaving a central runner/decanter gap.
            Vector3 setting=V(side*(atelierDining?.98f:1.42f),diningTop,atelierDining?24+i*1.4f:23+i*1.8f);
            // A placed porcelain service replaces the primitive setting. If it cannot be placed,
            // the plate, goblet, napkin and cutlery are built instead.
            if(atelierDining && WorkroomProp("PorcelainService","YachtDiningService",setting,side<0?90:-90)!=null) continue;
            // The goblet's -side*0.43 x offset pulls it toward the table's centreline.
            Plate(_root,setting);Goblet(_root,setting+V(-side*.43f,0,.34f));
            Detail(_root,"LinenNapkin",setting+V(0,.035f,0),V(.26f,.030f,.32f),couch);
            Detail(_root,"Cutlery",setting+V(side*.37f,.018f,0),V(.035f,.02f,.42f),Brass);
        }
        // Three vases go down the centre at z 24, 27.5 and 31.
        for(int i=0;i<3;i++)Vase(_root,V(0,diningTop,24+i*3.5f));
    }
    private void BuildWindowWall(float x,string name)
    {
        float wallY=0;
        // A lower sill wall and a header, then the window openings between piers.
        Box(name+"_SillWall",V(x,.75f,7.5f),V(.2f,1.5f,95),hull,true);Box(name+"_Header",V(x,LD_H,7.5f),V(.2f,2f,95),hull,true);
        float cursor=INT_STERN;
        for(int i=0;i<22;i++)
        {
            // Window i is 2.2 wide, centred at -34 + 4i. Each pier fills from the end of the
            // previous window to the start of this one. For example, window 0 ends at -32.9 and
            // window 1 starts at -31.1, leaving a 1.8 pier.
            float c=-34+i*4,s=c-1.1f;float h=s-cursor;
            Box(name+"_Pier"+i,V(x,2.5f+wallY,(cursor+s)*.5f),V(.2f,2f,h),hull,true);
            cursor=c+1.1f;
        }
        // The last pier closes from the end of window 21, at 51.1, to BOW_Z.
        Box(name+"_EndPier",V(x,2.5f+wallY,(cursor+BOW_Z)*.5f),V(.2f,2f,BOW_Z-cursor),hull,true);
        // An enamel panel below a brass handrail on the inner face.
        Material panel=Mat(new Color(.08f,.15f,.18f));
        // Points the panel and rail toward the room: +x for a wall at negative x, -x otherwise.
        float inward=x<0?1:-1;
        Detail(_root,name+"_Panel",V(x+inward*.15f,.76f+wallY,10f),V(.1f,1.38f,20f),panel);
        Detail(_root,name+"_Rail",V(x+inward*.21f,1.45f+wallY,10f),V(.12f,.06f,20f),Brass);
    }
    private void Chandelier(Vector3 position){
        // Prefer the cased-opal chandelier model; otherwise turn a simple brass chandelier.
        if(AtelierModels.Place("CasedOpalChandelier",_root,"SalonChandelier",position+V(0,.54f,0),0)!=null)return;
        Transform t=new GameObject("SalonChandelier").transform;t.SetParent(_root,false);t.position=position;
        StagecraftMesh.Turned(t,"Stem",Vector3.zero,"chandelier-stem",new[]{new Vector2(.045f,-.1f),new Vector2(.045f,.54f)},Brass,48);
        // Two brass rings: 1.12 radius at -0.18 and 0.77 at -0.42. Each has its own mesh name
        // built from its radius.
        foreach(float radius in new[]{1.12f,.77f})StagecraftMesh.Turned(t,"Tier",V(0,radius>1?-.18f:-.42f,0),"chandelier-ring"+radius,new[]{new Vector2(radius-.04f,0),new Vector2(radius+.04f,0),new Vector2(radius+.04f,.09f),new Vector2(radius-.04f,.09f),new Vector2(radius-.04f,0)},Brass,48);
        for(int i=0;i<12;i++){
            // Twelve lamps at π/6, 30° apart, around the outer 1.12 circle just above its ring.
            float a=i*Mathf.PI/6f;Vector3 p=V(Mathf.Sin(a)*1.12f,-.13f,Mathf.Cos(a)*1.12f);
            StagecraftMesh.Turned(t,"OpalLamp",p,"chandelier-opal",new[]{new Vector2(.07f,0),new Vector2(.09f,.05f),new Vector2(.09f,.30f),new Vector2(.07f,.34f),new Vector2(.002f,.34f)},Glow(new Color(.84f,.68f,.43f)),48);
        }
    }
}
}
