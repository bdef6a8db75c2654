/*
 * Adds decorative geometry to a scene already built under _root. Each pass finds placeholder
 * transforms by exact name or name prefix, then attaches frames, props and trim made with the
 * shared helpers SetRoot, Anchor, Detail, Ring and StagecraftMesh. RefineRoomIdentity runs the
 * panel, display and shelf passes for every setting. It then runs the refiners chosen by the
 * setting key, and finishes with FinishLooseDetails. When a looked-up placeholder is missing, that
 * item is skipped. Dial, CabinetFront, KitchenHob, Sink, MachineHousing and FinishUnsupportedSeat
 * are reused across settings, and each places its parts relative to the parent or source it is
 * given.
 */
using System; using UnityEngine;
namespace MurderMystery.Core { public sealed partial class PrototypeSceneBuilder : MonoBehaviour {
/// <summary>
/// GetComponentsInChildren returns an array gathered before the loop, so casement frames created
/// inside the loop are never revisited. Names beginning "Win_" count as main windows, and names
/// beginning "SSWin_" count as secondary windows.
/// </summary>
void FinishYachtWindows(){foreach(var R in _root.GetComponentsInChildren<Transform>()){bool main=R.name.StartsWith("Win_P_",StringComparison.Ordinal)||R.name.StartsWith("Win_S_",StringComparison.Ordinal);
// Main windows whose world z lies between 0 and 20 inclusive get no casement; secondary windows
// are dressed wherever they are. The sign of world x picks the side.
bool secondary=R.name.StartsWith("SSWin_P_",StringComparison.Ordinal)||R.name.StartsWith("SSWin_S_",StringComparison.Ordinal);if(!(main||secondary))continue;bool bowWindow=main&&R.position.z>=0&&R.position.z<=20;if(bowWindow)continue;bool portside=R.position.x<0;
// The frame is pushed 0.025 toward the hull side and turned -90 on port or 90 on starboard. With
// that turn, local -z is the same room-facing direction for both sides, so one set of offsets
// serves both.
var frame=SetRoot(R.name+"_Casement",R.position+V(portside?.025f:-.025f,0,0),portside?-90:90);foreach(float x in new[]{-1.14f,1.14f})Detail(frame,"WindowJamb",V(x,0,-.04f),V(.1f,2.15f,.15f),darkWood);
foreach(float y in new[]{-1.06f,1.06f})Detail(frame,"WindowCrossrail",V(0,y,-.04f),V(2.38f,.1f,.15f),darkWood);Detail(frame,"WindowSill",V(0,-1.11f,-.1f),V(2.5f,.1f,.36f),teak);
Detail(frame,"GlazingBar",V(0,0,-.02f),V(.04f,2,.06f),Brass);Detail(frame,"CurtainRail",V(0,1.21f,-.06f),V(2.9f,.1f,.18f),darkWood);
foreach(float x in new[]{-1.31f,1.31f})Curtain(frame,V(x,1.17f,-.05f),.33f,2.27f,velvet);}
// A fresh array is taken here, so the casements just created are included, but their names keep
// their window prefix and never match "PH_".
foreach(var R in _root.GetComponentsInChildren<Transform>()) if(R.name.StartsWith("PH_",StringComparison.Ordinal)){
// The porthole itself is rolled 90° about z. Its brass frame is turned toward the hull side like
// the casements, then tipped 90° about x so the ring lies flat against the wall.
R.localRotation=Quaternion.Euler(0,0,90);var frame=SetRoot(R.name+"_Frame",R.position,R.position.x<0?-90:90);frame.localRotation*=Quaternion.Euler(90,0,0);Ring(frame,"PortholeBrass",Vector3.zero,.33f,.055f,Brass);}}
void FinishFieldEquipment(){
var green=Mat(new Color(.35f,.43f,.31f));var canvas=Mat(new Color(.8f,.72f,.55f));var steel=Mat(new Color(.27f,.36f,.37f));
// The old aircraft placeholders are hidden rather than destroyed: their renderer and any collider
// are disabled, and the objects stay in the hierarchy.
foreach(string name in new[]{"GroundedAircraftBody","GroundedAircraftWing","AircraftRotor"}){var old=_root.Find(name);if(old==null)continue;old.GetComponent<Renderer>().enabled=false;var oldCollider=old.GetComponent<Collider>();if(oldCollider!=null)oldCollider.enabled=false;}
var helicopter=SetRoot("GroundedHelicopter",V(-55,0,-29),0);StagecraftMesh.Prop(helicopter,"RoundedFuselage",V(0,1.5f,-.6f),V(2.8f,2.05f,4.8f),green);
Detail(helicopter,"PilotCanopy",V(0,1.9f,-2.9f),V(2.35f,1.18f,.22f),Mat(new Color(.16f,.3f,.36f))).transform.localRotation=Quaternion.Euler(-18,0,0);
Detail(helicopter,"CanopyDivider",V(0,1.9f,-3.05f),V(.07f,1.18f,.06f),canvas);StagecraftMesh.Prop(helicopter,"TailBoom",V(0,1.47f,3.04f),V(.64f,.67f,4.1f),green);Detail(helicopter,"TailFin",V(0,2.12f,4.76f),V(.14f,1.7f,1.05f),green);Detail(helicopter,"Tailplane",V(0,1.52f,4.05f),V(3.1f,.13f,.68f),canvas);
// Two 9-long blades share one hub and are yawed 25° and 115°, which makes a four-armed cross.
Detail(helicopter,"RotorMast",V(0,2.88f,-.3f),V(.18f,1.1f,.18f),steel);for(int i=0;i<2;i++)Detail(helicopter,"RotorBlade",V(0,3.42f,-.3f),V(.25f,.055f,9),steel).transform.localRotation=Quaternion.Euler(0,25+i*90,0);
// For each side ±1 there is one skid at x ±1.7 and two struts at x ±1.5, at z -2 and 0.9.
foreach(float side in new[]{-1f,1f}){Detail(helicopter,"LandingSkid",V(side*1.7f,.22f,-.7f),V(.16f,.2f,5.3f),steel);foreach(float z in new[]{-2,.9f})Detail(helicopter,"SkidStrut",V(side*1.5f,.53f,z),V(.12f,.64f,.12f),steel);}
// Four plates are stacked 0.055 apart, from y 0.95 up to 1.115.
var kitchen=_root.Find("MessServingLine");if(kitchen!=null){KitchenHob(kitchen,V(-.85f,.98f,0),1);for(int i=0;i<4;i++)Plate(kitchen,V(.7f,.95f+i*.055f,0));}
// Plates sit at x -1, 0 and 1, and each goblet is offset +0.1 in x and 0.35 in z from its plate.
var table=_root.Find("MessSeedTable");if(table!=null)for(int i=0;i<3;i++){Plate(table,V(-1+i,.94f,0));Goblet(table,V(-.9f+i,.95f,.35f));}
foreach(string ward in new[]{"ClinicTreatmentTable","RemainsExamTable"}){var bed=_root.Find(ward);if(bed==null)continue;Detail(bed,"ExaminationPad",V(0,.99f,0),V(3,.13f,1.2f),canvas);Detail(bed,"MedicalPillow",V(-1.02f,1.12f,0),V(.6f,.18f,.94f),couch);}
// The drone is anchored 1.07 above the desk. For each side, the guard rings and propellers sit at
// x ±0.74 and z ±0.4, which gives four rotors in all.
var desk=_root.Find("DroneControlDesk");if(desk!=null){var d=Anchor(desk,"SurveyDrone",V(0,1.07f,0));Detail(d,"DroneBody",Vector3.zero,V(.52f,.19f,.67f),canvas);foreach(float side in new[]{-1f,1f}){Detail(d,"RotorArm",V(side*.48f,0,0),V(.9f,.07f,.1f),steel);foreach(float zed in new[]{-.4f,.4f}){Detail(d,"RotorBridge",V(side*.74f,0,0),V(.07f,.07f,.9f),steel);Ring(d,"PropellerGuard",V(side*.74f,.06f,zed),.23f,.022f,green);Detail(d,"DronePropeller",V(side*.74f,.07f,zed),V(.39f,.018f,.035f),steel);}}}}
void FinishPalazzoIdentity(){
var marble=Mat(new Color(.27f,.42f,.36f));var gold=Mat(new Color(.78f,.72f,.59f));var chapel=SetRoot("ChapelFurnishings",V(-26,0,-36.8f),0);
// Each candle stack rises from the runner at y 1.64: a stick centred at 1.84, an ivory candle at
// 2.12, and a glowing flame at 2.31.
Detail(chapel,"AltarRunner",V(0,1.64f,-.06f),V(3.5f,.05f,1.1f),marble);foreach(float x in new[]{-1.6f,1.6f}){Detail(chapel,"Candlestick",V(x,1.84f,0),V(.075f,.37f,.075f),Brass);Detail(chapel,"IvoryCandle",V(x,2.12f,0),V(.11f,.3f,.11f),couch);Detail(chapel,"CandleGlow",V(x,2.31f,0),V(.05f,.09f,.05f),Glow(new Color(.73f,.47f,.17f)));}
// The niche jambs stand at x ±2 and are 4.8 tall, and ArcStroke spans them with the NicheArch. The
// cross is built from an upright and arms set 0.08 forward.
var niche=SetRoot("ChapelNiche",V(-26,0,-39.65f),0);foreach(float x in new[]{-2f,2f})Detail(niche,"NicheJamb",V(x,2.4f,0),V(.22f,4.8f,.22f),gold);ArcStroke(niche,"NicheArch",2,4.6f,.9f,.14f,gold);Detail(niche,"NicheCrossUpright",V(0,3.5f,-.08f),V(.13f,1.6f,.12f),Brass);Detail(niche,"NicheCrossArms",V(0,3.75f,-.08f),V(.92f,.13f,.12f),Brass);
foreach(float x in new[]{-29.4f,-22.6f})WallSconce(V(x,2.7f,-39.62f),180,marble);
// Every transform whose name starts with "BallroomLotPlinth_" gets a display 0.98 above it. The
// vessel is a StagecraftMesh.Turned shape defined by eight 2D profile points.
foreach(Transform t in _root.GetComponentsInChildren<Transform>()) if(t.name.StartsWith("BallroomLotPlinth_",StringComparison.Ordinal)){var display=Anchor(t,"AuctionDisplay",V(0,.98f,0));Detail(display,"VelvetDisplayPad",Vector3.zero,V(1.55f,.08f,.9f),marble);StagecraftMesh.Turned(display,"DecorativeVessel",V(0,.04f,0),"auction-vessel",new[]{new Vector2(.01f,0),new Vector2(.22f,0),new Vector2(.13f,.15f),new Vector2(.36f,.51f),new Vector2(.25f,.74f),new Vector2(.14f,.81f),new Vector2(.2f,.94f),new Vector2(.14f,.94f)},gold);}
// These housings are built only if FloodPump_0 to FloodPump_2 exist; MachineHousing returns early
// for any that are missing.
for(int i=0;i<3;i++)MachineHousing("FloodPump_"+i,marble);
var tools=SetRoot("AuctioneersTools",V(-32,2.33f,SS_AFT),0);Detail(tools,"AuctionFolio",Vector3.zero,V(.7f,.065f,.5f),marble);Detail(tools,"GavelHandle",V(.43f,.06f,.1f),V(.065f,.065f,.42f),darkWood);Detail(tools,"GavelHead",V(.43f,.065f,-.1f),V(.24f,.14f,.12f),darkWood);}
/// <summary>
/// The shared passes run before the switch for every key. An unrecognised key runs only those
/// passes and FinishLooseDetails. "desert_excavation" and "venetian_palazzo" each add a Finish pass
/// after their room refiner.
/// </summary>
void RefineRoomIdentity(string key){FinishPanelEnds();RefineFunctionalDisplays();OrientArchiveShelves();switch(key){case"yacht":RefineYachtRooms();FinishYachtSecondaryRooms();break;case"alpine_observatory":RefineScienceRooms();break;case"art_deco_theatre":RefineTheatreRooms();break;case"desert_excavation":RefineDigRooms();FinishFieldEquipment();break;case"sleeper_train":RefineCarriageRooms();break;case"venetian_palazzo":RefinePalazzoRooms();FinishPalazzoIdentity();break;}FinishLooseDetails(key);}
/// <summary>
/// The panel width comes from the mesh's own bounds, and the depth is twice the panel's distance
/// from the joinery origin plus 0.07. For example, a panel at z -0.1 gives a depth of 0.27. The
/// returns sit 0.025 in from each end, and the skirting sits 0.61 lower and is 0.035 deeper.
/// </summary>
void FinishPanelEnds(){foreach(var R in _root.GetComponentsInChildren<Transform>())if(R.name.EndsWith("_Joinery1",StringComparison.Ordinal)){var panel=R.Find("LowerPanel");if(panel==null)continue;float width=panel.GetComponent<MeshFilter>().sharedMesh.bounds.size.x,threeD=Mathf.Abs(panel.localPosition.z)*2+.07f;var mat=panel.GetComponent<Renderer>().sharedMaterial;foreach(float side in new[]{-1f,1f}){Detail(R,"PanelEndReturn",V(side*(width*.5f-.025f),panel.localPosition.y,0),V(.055f,1.36f,threeD),mat);Detail(R,"SkirtingReturn",V(side*(width*.5f-.018f),panel.localPosition.y-.61f,0),V(.065f,.18f,threeD+.035f),darkWood);}}}
/// <summary>
/// Transform.Find matches only a direct child name or a path, not a deep search. It returns null
/// when the source is absent, so callers must check. The new root copies the source's position but
/// not its rotation.
/// </summary>
Transform PropFrame(string source,string name,float yaw=0){var s=_root.Find(source);if(s==null)return null;return SetRoot(name,s.position,yaw);}
/// <summary>
/// The anchor is tilted -90 on x so the turned face lies in the dial's plane. The face radius is
/// 0.88 of the rim radius. The needle is 1.1 radius long and sits 0.24 radius off-centre, swung by
/// angle about local y. For a radius of 0.14, the face is 0.1232 across and the needle is 0.154
/// long.
/// </summary>
void Dial(Transform parent,Vector3 p,float radius,Material face,float angle=0){var d=Anchor(parent,"InstrumentDial",p);d.localRotation=Quaternion.Euler(-90,0,0);Ring(d,"DialRim",Vector3.zero,radius,.025f,Brass);StagecraftMesh.Turned(d,"DialFace",Vector3.zero,"dial-face-"+radius,new[]{new Vector2(.001f,0),new Vector2(radius*.88f,0),new Vector2(radius*.88f,.018f),new Vector2(.001f,.018f)},face);Detail(d,"DialNeedle",V(0,.035f,radius*.24f),V(.025f,.025f,radius*1.1f),Brass).transform.localRotation=Quaternion.Euler(0,angle,0);}
/// <summary>
/// The seam is 0.1 shorter than the face. The two pulls sit 0.1 either side of centre, which
/// assumes fronts wide enough for a double door.
/// </summary>
void CabinetFront(Transform parent,Vector3 center,float width,float height,Material finish){Detail(parent,"InsetCabinetFace",center,V(width,height,.045f),finish);Detail(parent,"DoorSeam",center+V(0,0,-.03f),V(.018f,height-.1f,.014f),darkWood);foreach(float side in new[]{-1f,1f})Detail(parent,"CabinetPull",center+V(side*.1f,.08f,-.07f),V(.035f,.22f,.04f),Brass);}
/// <summary>
/// The burner and knob x offsets scale with width, but z does not. For a width of 1.35, the burners
/// sit at x ±0.351. The stockpot is placed over the back-left burner position.
/// </summary>
void KitchenHob(Transform parent,Vector3 p,float width=1){var iron=Mat(new Color(.12f,.2f,.22f));Detail(parent,"EnamelHob",p,V(width,.045f,1.08f),iron);foreach(float x in new[]{-.26f,.26f})foreach(float z in new[]{-.27f,.27f})Ring(parent,"Burner",p+V(x*width,.035f,z),.17f,.024f,chrome);foreach(float x in new[]{-.28f,0,.28f})Detail(parent,"CookerKnob",p+V(x*width,-.13f,-.57f),V(.09f,.09f,.065f),chrome);var pot=Anchor(parent,"Stockpot",p+V(-.26f*width,.06f,.27f));StagecraftMesh.Turned(pot,"EnamelPot",Vector3.zero,"kitchen-pot",new[]{new Vector2(.001f,0),new Vector2(.19f,0),new Vector2(.23f,.06f),new Vector2(.23f,.32f),new Vector2(.2f,.34f),new Vector2(.2f,.08f),new Vector2(.001f,.08f)},chrome);foreach(float x in new[]{-1,1})Detail(pot,"PotHandle",V(x*.27f,.24f,0),V(.16f,.07f,.09f),iron);}
/// <summary>
/// Two long rims at x ±0.43 and two cross rims at z ±0.34 form a frame that overhangs the 0.8 ×
/// 0.59 basin.
/// </summary>
void Sink(Transform parent,Vector3 p){var basin=Mat(new Color(.28f,.42f,.43f));Detail(parent,"BasinRecess",p,V(.8f,.024f,.59f),basin);foreach(float x in new[]{-.43f,.43f})Detail(parent,"SinkRim",p+V(x,.04f,0),V(.09f,.07f,.75f),chrome);foreach(float z in new[]{-.34f,.34f})Detail(parent,"SinkRim",p+V(0,.04f,z),V(.9f,.07f,.09f),chrome);Detail(parent,"TapUpright",p+V(0,.23f,.4f),V(.06f,.43f,.06f),chrome);Detail(parent,"TapSpout",p+V(0,.43f,.26f),V(.065f,.06f,.34f),chrome);foreach(float x in new[]{-.18f,.18f})Detail(parent,"TapControl",p+V(x,.11f,.4f),V(.1f,.16f,.065f),chrome);}
/// <summary>
/// The seven cabinet fronts run from i = -3 to 3 at a spacing of 1.25, so they span x -3.75 to 3.75
/// under the galley counter.
/// </summary>
void RefineYachtRooms(){var green=Mat(new Color(.22f,.4f,.43f));var white=Mat(new Color(.84f,.83f,.72f));var rubber=Mat(new Color(.13f,.22f,.25f));var galley=SetRoot("GalleyAppliances",V(15,0,27),90);KitchenHob(galley,V(-4.5f,.97f,0),1.35f);KitchenHob(galley,V(LD_H,.97f,0),1.35f);Sink(galley,V(0,.94f,0));for(int i=-3;i<=3;i++)CabinetFront(galley,V(i*1.25f,.46f,-1.02f),1.16f,.7f,white);var cold=SetRoot("GalleyColdStorage",V(13.5f,0,33.2f),0);CabinetFront(cold,V(0,1.07f,-.52f),1.38f,1.92f,white);var prep=SetRoot("GalleyPreparation",V(10.5f,.94f,27),0);Detail(prep,"ChoppingBoard",Vector3.zero,V(1.04f,.055f,.7f),teak);Detail(prep,"FoldedKitchenTowel",V(.91f,.01f,0),V(.35f,.07f,.57f),green);foreach(float x in new[]{-.28f,.05f,.3f})Detail(prep,"BreadRoll",V(x,.1f,0),V(.23f,.15f,.3f),Mat(new Color(.76f,.53f,.28f)));
// The treadmills are placed at y 7, at x -5 and -7.
for(int n=0;n<2;n++){var treadmill=SetRoot("FitnessTreadmill",V(-5-n*2,7,LD_H),0);Detail(treadmill,"RunningBelt",V(0,.415f,.1f),V(.7f,.025f,1.91f),rubber);foreach(float s in new[]{-1f,1f}){Detail(treadmill,"ConsoleUpright",V(s*.36f,.77f,-.86f),V(.085f,.89f,.08f),chrome);Detail(treadmill,"HandRail",V(s*.45f,1.08f,-.5f),V(.08f,.08f,.87f),chrome);}Detail(treadmill,"WorkoutDisplay",V(0,1.19f,-.78f),V(.43f,.2f,.027f),green);Detail(treadmill,"EmergencyStop",V(.29f,1.09f,-.77f),V(.08f,.08f,.03f),velvet);}
// The four dumbbells sit at x -1.03, -0.35, 0.33 and 1.01, each with plates 0.23 either side of
// its grip.
var weights=SetRoot("FreeWeightRack",V(-11.4f,7,SUN),90);for(int i=0;i<4;i++){float x=-1.03f+i*.68f;Detail(weights,"DumbbellGrip",V(x,.96f,-.12f),V(.4f,.07f,.07f),chrome);foreach(float s in new[]{-1f,1f})Detail(weights,"DumbbellWeight",V(x+s*.23f,.96f,-.12f),V(.17f,.25f,.27f),rubber);}
for(int n=0;n<2;n++){var spa=SetRoot("SpaTreatmentLinen",V(7+n*3,7,6),0);Detail(spa,"TreatmentBlanket",V(0,.635f,.2f),V(1.15f,.065f,1.63f),green);Detail(spa,"TreatmentPillow",V(0,.69f,-.87f),V(.84f,.18f,.48f),white);for(int m=0;m<3;m++)Detail(spa,"RolledTowel",V((m-1)*.24f,.73f,.89f),V(.21f,.17f,.37f),white);}
var ward=SetRoot("InfirmaryDetails",V(-12,-7,BEAM),90);Detail(ward,"CleanBedLinen",V(0,.645f,0),V(1.4f,.1f,2.85f),white);Detail(ward,"MedicalPillow",V(0,.77f,-1.02f),V(1.1f,.23f,.52f),couch);Detail(ward,"FoldedMedicalBlanket",V(0,.72f,.55f),V(1.36f,.07f,1.17f),green);foreach(float side in new[]{-1f,1f})Detail(ward,"BedSideRail",V(side*.77f,.89f,0),V(.055f,.055f,2.9f),chrome);
// Each named engine, generator and seat is handled independently, and a missing name is skipped.
var supplies=SetRoot("InfirmarySupplies",V(-4.5f,-7,20),0);CabinetFront(supplies,V(0,1.18f,-.43f),1.38f,1.81f,white);Detail(supplies,"MedicalCrossVertical",V(0,1.68f,-.475f),V(.09f,.37f,.025f),green);Detail(supplies,"MedicalCrossHorizontal",V(0,1.68f,-.478f),V(.34f,.09f,.025f),green);foreach(string n in new[]{"Engine1","Engine2","Engine3","Engine4","Generator_P","Generator_S"})MachineHousing(n,green);foreach(string n in new[]{"Salon_Arm1","Salon_Arm2","Lib_Arm1","Lib_Arm2","WH_Seat1","WH_Seat2"})FinishUnsupportedSeat(n);}
/// <summary>
/// The leg floor is 7 if the seat centre is above 5, otherwise 0. localScale is taken as the seat's
/// size. For example, a seat at y 7.6 with a height of 0.4 has its bottom at 7.4, so its legs are
/// 0.4 tall and centred at local 0.2. The legs sit at ±0.36 of the seat's width and depth.
/// </summary>
void FinishUnsupportedSeat(string name){var seat=_root.Find(name);if(seat==null)return;var s=seat.localScale;float floor=seat.position.y>5?7:0,bottom=seat.position.y-s.y*.5f;var group=SetRoot(name+"_Support",V(seat.position.x,floor,seat.position.z),0);foreach(float x in new[]{-s.x*.36f,s.x*.36f})foreach(float z in new[]{-s.z*.36f,s.z*.36f})Detail(group,"ChairLeg",V(x,(bottom-floor)*.5f,z),V(.09f,bottom-floor,.09f),darkWood);}
/// <summary>
/// When yaw is nearer a quarter turn than a half turn (|yaw| % 180 &gt; 45, as with -90), x and z
/// are swapped so the housing dimensions follow the rotated footprint.
/// </summary>
void MachineHousing(string name,Material enamel,float yaw=0){var source=_root.Find(name);if(source==null)return;var s1=source.localScale;if(Mathf.Abs(yaw)%180>45)s1=V(s1.z,s1.y,s1.x);
// The model is placed at the base of the source, which is its centre lowered by half its height,
// and turned an extra 180°, with its "Enamel" colour taken from the given material.
var atelier=AtelierModels.Place("ServiceGenerator",_root,name+"_Atelier",source.position-V(0,s1.y*.5f,0),yaw+180,"Enamel",enamel.color);
// If the model loads, it is scaled per axis from the source dimensions and the source's renderer
// is hidden. Only if Place returns null is the built-up housing below used instead.
if(atelier!=null){atelier.localScale=V(s1.x/3.382f,s1.y/2.393f,s1.z/3.28f);source.GetComponent<Renderer>().enabled=false;return;}
// In the built-up housing, the five louvres step up by 0.09 of the height from 0.2 below centre.
// The inset, louvres and dial stand progressively further out from the front face at -z. The foot
// is 4% wider than the body.
var group=SetRoot(name+"_Housing",source.position,yaw);var dark=Mat(new Color(.12f,.19f,.2f));Detail(group,"MachineInset",V(0,0,-s1.z*.5f-.025f),V(s1.x*.82f,s1.y*.7f,.05f),enamel);for(int i=0;i<5;i++)Detail(group,"VentLouvre",V(-s1.x*.14f,-s1.y*.2f+i*s1.y*.09f,-s1.z*.5f-.06f),V(s1.x*.41f,.045f,.025f),dark);Dial(group,V(s1.x*.28f,s1.y*.13f,-s1.z*.5f-.065f),s1.x*.085f,couch,LD_BOW);Detail(group,"MachineFoot",V(0,-s1.y*.48f,0),V(s1.x*1.04f,.12f,s1.z*1.04f),dark);}
void RefineScienceRooms(){var steel=Mat(new Color(.32f,.5f,.49f));var slate=Mat(new Color(.11f,.2f,.24f));
// Each rack gets seven trays from y -1.2 to 0.96 at a spacing of 0.36. Each tray has a lamp and
// four vent slots, starting at x -0.28 and spaced 0.22 apart.
for(int i=0;i<4;i++){var rack=PropFrame("ServerRack_"+i,"InstrumentServer_"+i,-90);if(rack==null)continue;for(int n=0;n<7;n++){float y=-1.2f+n*.36f;Detail(rack,"ServerTray",V(0,y,-1.12f),V(1.48f,.28f,.06f),slate);Detail(rack,"StatusLamp",V(-.54f,y,-1.16f),V(.065f,.06f,.025f),Glow(new Color(.12f,.5f,.34f)));for(int m=0;m<4;m++)Detail(rack,"VentSlot",V(-.28f+m*.22f,y,-1.16f),V(.11f,.035f,.018f),steel);}}
// A yaw of -90 triggers the x/z swap in MachineHousing.
for(int i=0;i<3;i++)MachineHousing("GeneratorSet_"+i,steel,-90);
foreach(string name in new[]{"OpticsConsole","CryogenicsConsole","SecondaryControlConsole","WeatherConsole","UplinkConsole"}){var desk=_root.Find(name);if(desk==null)continue;var readout=Anchor(desk,"ScientificReadout",V(0,.95f,.25f));Detail(readout,"InstrumentCase",V(0,.2f,0),V(1.42f,.4f,.45f),steel);Dial(readout,V(-.35f,.22f,-.25f),.14f,couch,-25);Dial(readout,V(.1f,.22f,-.25f),.14f,couch,45);Detail(readout,"ReadoutToggle",V(.52f,.2f,-.27f),V(.09f,.16f,.06f),Brass);}
// Children whose names contain "Book" are deactivated before the 4 × 4 grid of plate boxes is
// added. The grid spans x -1.22 to 1.18 and y 0.65 to 3.2, and each box's label sits 0.352 in
// front of it.
for(int i=0;i<4;i++){var shelf=_root.Find("PlateArchiveShelf_"+i);if(shelf==null)continue;foreach(var t in shelf.GetComponentsInChildren<Transform>())if(t.name.Contains("Book"))t.gameObject.SetActive(false);for(int row=0;row<4;row++)for(int col=0;col<4;col++){var pos=V(-1.22f+col*.8f,.65f+row*.85f,.36f);Detail(shelf,"PhotographicPlateBox",pos,V(.7f,.48f,.68f),steel);Detail(shelf,"ArchiveLabel",pos+V(0,0,.352f),V(.33f,.13f,.017f),couch);}}
// Although the loop variable is called z, it sets x, so the three lens stands line up along the
// rail. Each lens anchor is rolled 90° on z so its ring stands upright across the rail.
var spectrometer=SetRoot("SpectrographInstrument",V(-32,0,-10),0);StagecraftMesh.Prop(spectrometer,"LabBench",V(0,.91f,0),V(3.5f,.15f,1.45f),couch);foreach(float x in new[]{-1.45f,1.45f})StagecraftMesh.Prop(spectrometer,"LabBenchSupport",V(x,.46f,0),V(.16f,.92f,1.25f),steel);Detail(spectrometer,"OpticalRail",V(0,1.04f,0),V(2.8f,.09f,.25f),slate);foreach(float z in new[]{-.95f,0f,.95f}){Detail(spectrometer,"LensStand",V(z,1.25f,0),V(.075f,.4f,.075f),chrome);var lens=Anchor(spectrometer,"OpticalLens",V(z,1.52f,0));lens.localRotation=Quaternion.Euler(0,0,90);Ring(lens,"LensRing",Vector3.zero,.26f,.06f,steel);}}
}}
