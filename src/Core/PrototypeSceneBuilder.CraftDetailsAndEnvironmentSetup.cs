/*
 * Builds and dresses one episode environment at a time. PrepareEnvironment resolves a key through
 * EpisodeEnvironmentRegistry and works out how many NPC slots the cast needs. It then either keeps
 * the current scene or calls RebuildEnvironment, which destroys the old _root, runs one builder
 * chosen by key, batches the static geometry, and spawns NPCs, the player, lighting and
 * atmosphere. The private helpers compose props from boxes, rings, spheres, lathe-turned profiles
 * and hand-built meshes. CraftPalazzo and CraftUtilityProps add detail to objects they look up
 * under _root by name or prefix. _root, _activeEnvironmentKey and _spawnSlotCount together tell a
 * later call whether a rebuild is needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering.Universal;
namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Adds detail to the palazzo scene on top of pieces already under _root. Each Find that
        /// returns null is skipped, so a missing piece only loses its extra detail. The new
        /// ceilings, inlay, fountain rings, sconces, rugs, planters and urns are placed at fixed
        /// world coordinates.
        /// </summary>
        private void CraftPalazzo()
        {
            RetireProp("ManuscriptShelf_3");RetireProp("ManuscriptShelf_4");
            var ivory=Mat(new Color(.77f,.74f,.64f)); var deepGreen=Mat(new Color(.23f,.36f,.31f));
            foreach(string existing in new[] {"CourtyardPracticalA","CourtyardPracticalB"})
            {
                // Only the renderer is turned off. The object stays active, so its other
                // components keep working.
                var plate=_root.Find(existing); if(plate!=null) plate.GetComponent<Renderer>().enabled=false;
            }
            CofferedCeiling("ManuscriptRoom",V(-24,11.64f,29),32,22,ivory,deepGreen,WALL_H);
            CofferedCeiling("PalazzoArrival",V(0,6.86f,-27),27.7f,25.7f,ivory,deepGreen,6);
            var mosaic=_root.Find("CourtyardMosaic");
            if(mosaic!=null) mosaic.GetComponent<Renderer>().sharedMaterial=Mat(new Color(.54f,.58f,.51f));
            CompassInlay(V(0,.081f,0),10.7f,deepGreen);
            var basin=SetRoot("FountainStoneRim",V(0,.95f,0));
            Ring(basin,"CarvedBasinRim",Vector3.zero,2.69f,.16f,ivory);
            Ring(basin,"Waterline",V(0,.024f,0),2.42f,.045f,Mat(new Color(.23f,.46f,.43f)));
            // Places four sconces at x ±12.75 and z -10 and 7. The yaw follows the sign of x, -90
            // on the left and 90 on the right, so the two rows mirror each other.
            foreach(float x in new[] {-12.75f,12.75f}) foreach(float z in new[] {-10f,7f}) WallSconce(V(x,3.05f,z),x<0?-90:90,deepGreen);
            BorderedRug(V(0,.016f,-27),7.2f,20,deepGreen);
            foreach(float x in new[] {-12.7f,12.7f}) foreach(float z in new[] {-32f,-24f}) WallSconce(V(x,2.9f,z),x<0?-90:90,deepGreen);
            // The portal root and the crown both get yaw 180. PortalCrown takes only the root's
            // position and makes its own LayeredPortal root instead of parenting to this one.
            var portal=SetRoot("PalazzoArrivalPortal",V(0,0,-39.45f),180); PortalCrown(portal.position,6,4.8f,deepGreen,180);
            foreach(float x in new[] {-3.5f,3.5f}) StagecraftMesh.Prop(portal,"StoneArrivalPilaster",V(x,2.8f,.15f),V(.54f,5.6f,.58f),ivory);
            foreach(float x in new[] {-9f,9f})
            {
                var planter=SetRoot("CourtyardOrangePlanter",V(x,.05f,6)); StagecraftMesh.Turned(planter,"OrangeTreePlanter",Vector3.zero,"orange-tree-planter",new[] {new Vector2(.002f,0),new Vector2(.48f,0),new Vector2(.65f,.77f),new Vector2(.71f,.8f),new Vector2(.71f,.91f),new Vector2(.59f,.91f),new Vector2(.55f,.74f),new Vector2(.002f,.74f)},ivory);
                StagecraftMesh.Turned(planter,"TreeStem",Vector3.zero,"courtyard-tree-stem",new[] {new Vector2(.14f,.5f),new Vector2(.11f,1.65f),new Vector2(.065f,2.5f)},darkWood);
                // Each step turns the angle by 2.399 radians, about 137 degrees, so the seven
                // spheres scatter around the stem instead of lining up. The value i%3 staggers
                // their heights at 2.2, 2.5 and 2.8, and the 1.2 scale on x and z widens each
                // sphere.
                for(int i=0;i<7;i++){float angle=i*2.399f; Sph("OrangeTreeCrown",planter.position+V(Mathf.Cos(angle)*.52f,2.2f+i%3*.3f,Mathf.Sin(angle)*.52f),.59f,Mat(new Color(.19f,.33f,.22f))).transform.localScale=V(1.2f,1,1.2f);} 
                for(int i=0;i<4;i++){float angle=i*2.4f; Sph("SmallOrange",planter.position+V(Mathf.Cos(angle)*.8f,2.16f+i%2*.36f,Mathf.Sin(angle)*.8f),.1f,Mat(new Color(.71f,.42f,.17f)));}
            }
            foreach(float z in new[] {21f,31f}) WallSconce(V(-39.64f,9.6f,z),-90,deepGreen);
            foreach(float z in new[] {19f,29f}) WallSconce(V(-39.58f,-3.4f,z),-90,deepGreen);
            BorderedRug(V(-24,7.04f,26),9,12.5f,deepGreen);
            for(int i=0;i<4;i++)
            {
                // Plinths are looked up as BallroomLotPlinth_0 to _3, and an absent one is
                // skipped.
                var lot=_root.Find("BallroomLotPlinth_"+i); if(lot==null)continue;
                Detail(lot,"VelvetLotPad",V(0,.952f,0),V(1.55f,.04f,.92f),deepGreen);
                StagecraftMesh.Turned(lot,"DisplayUrn",V(0,.98f,0),"palazzo-display-urn",new[] {new Vector2(.002f,0),new Vector2(.18f,0),new Vector2(.12f,.12f),new Vector2(.29f,.38f),new Vector2(.27f,.63f),new Vector2(.14f,.79f),new Vector2(.18f,.86f),new Vector2(.13f,.86f)},ivory);
            }
        }
        /// <summary>
        /// Builds a window wall in the YZ plane at x, spanning z-8 to z+8, with three 2.8-wide
        /// openings centred at z-4.6, z and z+4.6. The sill fills 0 to 2.09 in height, the header
        /// fills 3.91 to 5.6, and the piers fill 2.09 to 3.91.
        /// </summary>
        private void BuildCarriageWindowWall(string name,float x,float z,Material shell)
        {
            Box(name+"_SillWall",V(x,1.045f,z),V(.28f,2.09f,BEAM),shell); Box(name+"_WindowHeader",V(x,4.755f,z),V(.28f,1.69f,BEAM),shell);
            float start=z-8;
            // start tracks the far edge of the last opening. Beginning at z-8, the piers cover z-8
            // to z-6 (width 2), then z-3.2 to z-1.4 and z+1.4 to z+3.2 (width 1.8 each). This
            // leaves start at z+6 for the end pier, which closes the run at z+8.
            for(int i=0;i<3;i++){float c=z-4.6f+i*4.6f,split0=c-1.4f,split1=c+1.4f;Box(name+"_Pier_"+i,V(x,3,(start+split0)*.5f),V(.28f,1.82f,split0-start),shell);start=split1;}
            Box(name+"_Pier_End",V(x,3,(start+z+8)*.5f),V(.28f,1.82f,z+8-start),shell);
        }
        /// <summary>
        /// Lays a plaster plane at p and a grid of beams under it. The number of beams comes from
        /// the bay size, not from a fixed spacing.
        /// </summary>
        private void CofferedCeiling(string name,Vector3 p,float width,float depth,Material plaster,Material beam,float bay)
        {
            var root=SetRoot(name+"FinishedCeiling",p); StagecraftMesh.Prop(root,"CeilingPlane",V(0,.06f,0),V(width,.14f,depth),plaster);
            // The bay count is width/bay rounded, with at least one. For example, 32/5.5 gives
            // a beam spacing that divides the width exactly, so the edge beams land on both
            // borders. The loops run to the count inclusive, which gives count+1 beams.
            int xCount=Mathf.Max(1,Mathf.RoundToInt(width/bay)), zCount=Mathf.Max(1,Mathf.RoundToInt(depth/bay));
            // For the arrival ceiling, 27.7/6 rounds to 5, so six beams sit 5.54 apart. The depth,
            // 25.7/6, rounds to 4, which gives five cross beams 6.425 apart.
            for(int i=0;i<=xCount;i++) Detail(root,"CeilingCrossbeam",V(-width*.5f+i*width/xCount,-.035f,0),V(.14f,.19f,depth),beam);
            // Both beam sets are centred at y -.035 and are .19 tall, so they reach from .06 down
            // to -.13. That puts them below the plane's underside at -.01.
            for(int i=0;i<=zCount;i++) Detail(root,"CeilingCrossbeam",V(0,-.035f,-depth*.5f+i*depth/zCount),V(width,.19f,.14f),beam);
        }
        /// <summary>
        /// Builds a dome shell from 17 rings of 65 vertices. The last column repeats the first
        /// angle, so the seam has its own vertices. The radius is 13.5, the rise is 5.3 above y
        /// 5.35, and the centre is x 0, z 29. At ring 16 the cosine is zero, so that whole ring
        /// meets at the apex.
        /// </summary>
        private void ObservatoryDome(Material material)
        {
            var vertices=new List<Vector3>();var triangles=new List<int>();
            for(int ring=0;ring<=16;ring++)for(int slice=0;slice<=64;slice++)
            {
                float elevation=ring*Mathf.PI*.5f/16f,angle=slice*Mathf.PI*2/64;
                vertices.Add(V(Mathf.Sin(angle)*13.5f*Mathf.Cos(elevation),5.35f+Mathf.Sin(elevation)*5.3f,29f+Mathf.Cos(angle)*13.5f*Mathf.Cos(elevation)));
                // Each quad joins a, its neighbour d, b one ring up (a+65), and c beside b. Quads
                // for slice 4 are left out, so the strip between slices 4 and 5 has no faces from
                // rim to apex.
                if(ring<16&&slice<64&&slice!=4){int a=ring*65+slice,d=a+1,b=a+64+1,c=b+1;triangles.AddRange(new[] {a,b,d,d,b,c});}
            }
            var mesh=new Mesh();mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);mesh.RecalculateNormals();
            // The vertex list is copied once, and the copies get the front normals negated.
            // firstBackFace is the index where the copies start.
            var normals=new List<Vector3>(mesh.normals);int firstBackFace=vertices.Count;vertices.AddRange(vertices.ToArray());foreach(Vector3 n in mesh.normals) normals.Add(-n);
            // Swapping the last two indices reverses the winding, so the copied triangles face
            // into the dome and the shell renders from inside as well.
            int[] front=triangles.ToArray();for(int i=0;i<front.Length;i+=3)triangles.AddRange(new[] {front[i]+firstBackFace,front[i+2]+firstBackFace,front[i+1]+firstBackFace});
            // Normals are set from the list instead of recalculated, so the copies keep exactly
            // the negated front normals.
            mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);mesh.SetNormals(normals);mesh.RecalculateBounds();
            mesh=StagecraftMesh.Share("caelum-dome-shell",mesh);
            var roof=new GameObject("CaelumDomeRoof",typeof(MeshFilter),typeof(MeshRenderer));roof.transform.SetParent(_root,false);roof.GetComponent<MeshFilter>().sharedMesh=mesh;roof.GetComponent<MeshRenderer>().sharedMaterial=material;roof.AddComponent<MeshCollider>().sharedMesh=mesh;roof.isStatic=true;
        }
        private void BorderedRug(Vector3 p,float width,float depth,Material field)
        {
            // Stacks a border slab, a field .009 higher and .16 smaller each way, and two stripes.
            // For the 7.2 by 20 rug, the field is 7.04 by 19.84 and the stripes sit at x ±3.37,
            // each 19.58 long.
            var root=SetRoot("InsetRunner",p); Detail(root,"RunnerBorder",Vector3.zero,V(width,.012f,depth),Mat(new Color(.4f,.34f,.24f))); Detail(root,"RunnerField",V(0,.009f,0),V(width-.16f,.012f,depth-.16f),field);
            foreach(float edge in new[] {-width*.5f+.23f,width*.5f-.23f}) Detail(root,"WovenEdge",V(edge,.018f,0),V(.018f,.006f,depth-.42f),Mat(new Color(.6f,.54f,.4f)));
        }
        private void CompassInlay(Vector3 p,float radius,Material field)
        {
            var root=SetRoot("CompassFloorInlay",p); Ring(root,"OuterInlay",Vector3.zero,radius,.035f,Brass); Ring(root,"InnerInlay",V(0,.005f,0),radius*.84f,.018f,field);
            var vertices=new List<Vector3>();var triangles=new List<int>();
            for(int point=0;point<8;point++)
            {
                // Points at multiples of 90 degrees reach .73 of the radius and the others reach
                // .4. With radius 10.7, that is 7.81 and 4.28.
                float heading=point*Mathf.PI/4,length=point%2==0?radius*.73f:radius*.4f;int first=vertices.Count;
                // Each blade is one triangle: the centre, the tip, and a base vertex at .17 of the
                // radius turned .2 radians. Every blade therefore widens to one side only.
                vertices.Add(V(0,.012f,0));vertices.Add(V(Mathf.Sin(heading)*length,.012f,Mathf.Cos(heading)*length));vertices.Add(V(Mathf.Sin(heading+.2f)*radius*.17f,.012f,Mathf.Cos(heading+.2f)*radius*.17f));
                triangles.AddRange(new[] {first,first+1,first+2});
            }
            // The share key includes the radius, so inlays of different sizes get different keys.
            var mesh=new Mesh();mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);mesh.RecalculateNormals();mesh.RecalculateBounds();mesh=StagecraftMesh.Share("compass-inlay-"+radius,mesh);
            var rose=Anchor(root,"CompassRose",Vector3.zero).gameObject; rose.AddComponent<MeshFilter>().sharedMesh=mesh;rose.AddComponent<MeshRenderer>().sharedMaterial=field;rose.GetComponent<Renderer>().shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;rose.isStatic=true;
        }
        /// <summary>
        /// Builds a sconce from a backplate, a glowing column, two brass collars, and a warm point
        /// light .48 out. Each piece is offset along local -z from the yawed root.
        /// </summary>
        private void WallSconce(Vector3 p,float yaw,Material enamel)
        {
            var root=SetRoot("ArchitecturalSconce",p,yaw);
            Detail(root,"EnamelBackplate",Vector3.zero,V(.48f,1.1f,.09f),enamel);Detail(root,"BrassBackplateEdge",V(0,0,-.055f),V(.055f,1.22f,.04f),Brass);
            Detail(root,"OpalColumn",V(0,0,-.19f),V(.25f,.74f,.21f),Glow(new Color(.62f,.54f,.39f)));
            foreach(float y in new[] {-.42f,.42f}) Detail(root,"LampCollar",V(0,y,-.18f),V(.34f,.09f,.28f),Brass);
            var wash=Anchor(root,"SconceWash",V(0,.1f,-.48f)).gameObject.AddComponent<Light>();wash.type=LightType.Point;wash.color=new Color(1f,.84f,.62f);wash.intensity=3.2f;wash.range=7.5f;
        }
        private void PortalCrown(Vector3 p,float width,float height,Material enamel,float yaw=0)
        {
            var root=SetRoot("LayeredPortal",p,yaw);
            for(int layer=0;layer<3;layer++)
            {
                // Layers o = 0, .13 and .26 push the jambs outward and toward -z and widen the
                // lintel by 2o; only the middle layer is brass. For width 6, the jambs sit at x
                // ±3.1, ±3.23 and ±3.36, and the lintels are 6.28, 6.54 and 6.8 wide.
                float o=layer*.13f;
                foreach(float side in new[] {-1,1}) Detail(root,"PortalJamb",V(side*(width*.5f+.1f+o),height*.5f,-.08f-o*.3f),V(.09f,height,.17f),layer==1?Brass:enamel);
                Detail(root,"PortalLintel",V(0,height+.08f+o,-.08f-o*.3f),V(width+.28f+o*2,.09f,.17f),layer==1?Brass:enamel);
            }
        }
        private void ClockFace(Vector3 p,float yaw,float radius,Material enamel)
        {
            // The turned face and rim go under a disk tilted -90 about X. The marks and hands are
            // parented to the root and laid in its XY plane, in front of the face at z -.095 to
            // -.13.
            var root=SetRoot("VenueClock",p,yaw);var disk=Anchor(root,"ClockDisk",Vector3.zero);disk.localRotation=Quaternion.Euler(-90,0,0);
            StagecraftMesh.Turned(disk,"ClockEnamel",Vector3.zero,"clock-face-"+radius,new[] {new Vector2(.001f,0),new Vector2(radius,0),new Vector2(radius,.08f),new Vector2(.001f,.08f)},enamel);
            Ring(disk,"ClockRim",V(0,.08f,0),radius+.04f,.035f,Brass);
            // Hour h sits 30h degrees from the top. Hour 3 lands at (.82r, 0), and its -90 z
            // rotation lays the mark's long side along the radius.
            for(int hour=0;hour<12;hour++){float angle=hour*30*Mathf.Deg2Rad;Detail(root,"HourMark",V(Mathf.Sin(angle)*radius*.82f,Mathf.Cos(angle)*radius*.82f,-.095f),V(.025f,radius*.14f,.015f),couch).transform.localRotation=Quaternion.Euler(0,0,-hour*30);}
            Detail(root,"MinuteHand",V(0,radius*.25f,-.12f),V(.025f,radius*.5f,.025f),couch);Detail(root,"HourHand",V(radius*.12f,radius*.1f,-.13f),V(.028f,radius*.38f,.025f),Brass).transform.localRotation=Quaternion.Euler(0,0,STERN_Z);
        }
        private void PotteryCluster(Vector3 p,Material glaze)
        {
            var root=SetRoot("CeramicVessels",p);
            foreach(float x in new[] {-1f,1f})
            {
                // The jar at x -1 is full size and the other is scaled to .65. The band's height
                // and radius use the same factor, so the band stays at the same place on the
                // smaller jar.
                float scale=x<0?1:.65f;
                StagecraftMesh.Turned(root,"StorageJar",V(x*.43f,0,0),"storage-jar",new[] {new Vector2(.005f,0),new Vector2(.3f,0),new Vector2(.41f,.17f),new Vector2(.47f,.64f),new Vector2(.32f,.91f),new Vector2(.2f,1.02f),new Vector2(.21f,1.13f),new Vector2(.16f,1.13f),new Vector2(.16f,1f)},glaze).transform.localScale=Vector3.one*scale;
                Ring(root,"JarBand",V(x*.43f,.71f*scale,0),.42f*scale,.022f*scale,Brass);
            }
        }
        private void Lantern(Transform parent,Vector3 p,Material enamel,bool lit)
        {
            var lantern=Anchor(parent,"FieldLantern",p);Detail(lantern,"LanternFoot",V(0,.04f,0),V(.4f,.08f,.36f),enamel);Detail(lantern,"AmberLens",V(0,.27f,0),V(.28f,.38f,.25f),Glow(new Color(.65f,.44f,.21f)));Detail(lantern,"LanternCap",V(0,.5f,0),V(.42f,.1f,.38f),enamel);
            foreach(float x in new[] {-.17f,.17f}) Detail(lantern,"LanternCage",V(x,.28f,-.13f),V(.025f,.44f,.025f),Brass);
            var handle=Anchor(lantern,"LanternHandle",V(0,.58f,0));handle.localRotation=Quaternion.Euler(90,0,0);Ring(handle,"CarryLoop",Vector3.zero,.14f,.02f,Brass);
            // Unlit lanterns return here, so they get the whole model but no Light.
            if(!lit)return;var light=Anchor(lantern,"LanternPool",V(0,.32f,0)).gameObject.AddComponent<Light>();light.type=LightType.Point;light.color=new Color(1f,.77f,.49f);light.intensity=2.5f;light.range=6;
        }
        /// <summary>
        /// Approximates a half ellipse with 32 straight boxes. As the angle runs from -pi/2 to
        /// pi/2, x goes from -halfWidth to +halfWidth. The height rises from spring to spring+rise
        /// at the middle and falls back.
        /// </summary>
        private void ArcStroke(Transform root,string name,float halfWidth,float spring,float rise,float thickness,Material mat)
        {
            for(int i=0;i<32;i++)
            {
                float a=-Mathf.PI*.5f+i*Mathf.PI/32,b=a+Mathf.PI/32;
                var from=V(Mathf.Sin(a)*halfWidth,spring+Mathf.Cos(a)*rise,0);var to=V(Mathf.Sin(b)*halfWidth,spring+Mathf.Cos(b)*rise,0);
                // Each box is centred on its chord and turned so its local z follows the chord.
                // The extra .025 of length overlaps the neighbours to close the joints.
                Detail(root,name,(from+to)*.5f,V(thickness,thickness,Vector3.Distance(from,to)+.025f),mat).transform.localRotation=Quaternion.LookRotation(to-from,Vector3.forward);
            }
        }
        /// <summary>
        /// Extrudes the same curve as ArcStroke (half-width 6.79, spring 4.75, rise .76) along z
        /// from -7.85 to 7.85. Unlike the dome, the mesh is one-sided, and it also feeds the
        /// collider.
        /// </summary>
        private void VaultedCeiling(Transform root,Material mat)
        {
            var v=new List<Vector3>();var t=new List<int>();
            // Each of the 33 curve points adds a near vertex and a far vertex, at indices 2i and
            // 2i+1. Each pair of neighbouring points is joined by two triangles.
            for(int i=0;i<=32;i++){float a=-Mathf.PI*.5f+i*Mathf.PI/32;v.Add(V(Mathf.Sin(a)*6.79f,4.75f+Mathf.Cos(a)*.76f,-7.85f));v.Add(V(Mathf.Sin(a)*6.79f,4.75f+Mathf.Cos(a)*.76f,7.85f));if(i<32){int n=i*2;t.AddRange(new[] {n,n+2,n+1,n+1,n+2,n+3});}}
            var m=new Mesh();m.SetVertices(v);m.SetTriangles(t,0);m.RecalculateNormals();m.RecalculateBounds();m=StagecraftMesh.Share("carriage-vault",m);
            var go=Anchor(root,"CreamVaultedCeiling",Vector3.zero).gameObject;go.AddComponent<MeshFilter>().sharedMesh=m;go.AddComponent<MeshRenderer>().sharedMaterial=mat;go.AddComponent<MeshCollider>().sharedMesh=m;go.isStatic=true;
        }
        /// <summary>
        /// Decorates transforms whose names start with ServerRack_, GeneratorSet_ or
        /// MeridianCrate_. The child array is taken before any craft root is added, so new roots
        /// are not visited. Each root sits at the object's position lowered by half its y scale and
        /// copies its rotation. front lies .035 past the -z face. Crates get straps and latches.
        /// Racks and generators get seven vents from .35 up in .17 steps, plus a fascia, gauges and
        /// a pull.
        /// </summary>
        private void CraftUtilityProps() { foreach(Transform child in _root.GetComponentsInChildren<Transform>()) { bool rack=child.name.StartsWith("ServerRack_",StringComparison.Ordinal), generator=child.name.StartsWith("GeneratorSet_",StringComparison.Ordinal), crate=child.name.StartsWith("MeridianCrate_",StringComparison.Ordinal); if(rack||generator||crate){Vector3 scale=child.localScale;Transform root=SetRoot(child.name+"_Craft",child.position-Vector3.up*scale.y*.5f);root.rotation=child.rotation;var dark=Mat(new Color(.2f,.32f,.33f));float front=-scale.z*.5f-.035f;
                if(crate)foreach(float side in new[] {-scale.x*.34f,scale.x*.34f}){Detail(root,"CrateStrap",V(side,scale.y*.5f,front),V(.07f,scale.y,.04f),Brass);Detail(root,"CrateLatch",V(side,scale.y*.61f,front-.045f),V(.15f,.23f,.04f),dark);} else{for(int ventRow=0;ventRow<7;ventRow++)Detail(root,"VentSlot",V(0,.35f+ventRow*.17f,front),V(scale.x*.74f,.045f,.032f),Mat(new Color(.065f,.1f,.11f)));Detail(root,"InstrumentFascia",V(0,scale.y*.81f,front),V(scale.x*.8f,.47f,.07f),dark);foreach(float side in new[] {-.48f,.48f}){var gauge=Anchor(root,"InstrumentGauge",V(side,scale.y*.82f,front-.05f));gauge.localRotation=Quaternion.Euler(-90,0,0);Ring(gauge,"GaugeRim",Vector3.zero,.15f,.028f,Brass);Detail(root,"GaugeNeedle",V(side,scale.y*.82f,front-.09f),V(.014f,.18f,.016f),couch);}Detail(root,"CabinetPull",V(scale.x*.42f,1.2f,front-.06f),V(.035f,.42f,.055f),Brass);}}}}
        public string ActiveEnvironmentKey => _activeEnvironmentKey;

        /// <summary>
        /// Rebuilds only when there is no scene yet, when the key differs (compared without regard
        /// to case), or when the current scene has too few slots.
        /// </summary>
        public void PrepareEnvironment(
            string environmentKey,
            NpcDto[] roster = null,
            int expectedNpcCount = 0)
        {
            bool recognized = EpisodeEnvironmentRegistry.TryResolve(
                environmentKey,
                out EpisodeEnvironmentRegistry.Definition definition);
            // When TryResolve leaves the definition null, Resolve supplies a fallback for the same
            // key.
            if (definition == null)
                definition = EpisodeEnvironmentRegistry.Resolve(environmentKey);
            // Blank keys fall back silently. Only a non-blank unrecognised key is logged, together
            // with the key used instead.
            if (!recognized && !string.IsNullOrWhiteSpace(environmentKey))
            {
                Debug.LogWarning("[Environment] Unknown key '" + environmentKey + "', using '" +
                                 definition.Key + "'.");
            }

            int requiredSlots = RequiredNpcSlots(definition, roster, expectedNpcCount);
            // A scene with the same key and enough slots is kept. Needing more slots forces a full
            // rebuild, not extra spawns.
            if (_root != null
                && string.Equals(_activeEnvironmentKey, definition.Key,
                                 StringComparison.OrdinalIgnoreCase)
                && _spawnSlotCount >= requiredSlots)
            {
                // The same scene is already authoritative; keep positions and state stable.
                return;
            }

            RebuildEnvironment(definition, requiredSlots);
        }

        private static int RequiredNpcSlots(
            EpisodeEnvironmentRegistry.Definition definition,
            NpcDto[] roster,
            int expectedNpcCount)
        {
            int expected = Mathf.Max(0, expectedNpcCount);
            // Without a roster, the default is 35 for the yacht and 30 elsewhere, raised to the
            // expected count if that is larger. Negative counts were already clamped to 0.
            if (roster == null || roster.Length == 0)
                return Mathf.Max(definition.Key == "yacht" ? 35 : 30, expected);

            // With a roster, the result covers the roster length, the expected count, and each
            // position_index+1; null entries are ignored. Indices 0, 1 and 7 with an expected
            // count of 0 give 8.
            int highestIndex = Mathf.Max(roster.Length, expected);
            foreach (var npc in roster)
            {
                if (npc != null)
                    highestIndex = Mathf.Max(highestIndex, npc.position_index + 1);
            }
            return Mathf.Max(1, highestIndex);
        }

        private void RebuildEnvironment(
            EpisodeEnvironmentRegistry.Definition definition,
            int slotCount)
        {
            // Destroy a previously built environment.
            if (_root != null)
            {
                // Destroy takes effect at the end of the frame. Deactivating first takes the old
                // scene out of rendering and physics at once, while the new one is built.
                _root.gameObject.SetActive(false);
                Destroy(_root.gameObject);
            }

            _activeEnvironmentKey = definition.Key;
            _spawnSlotCount = 0;
            _environmentNpcSpawns.Clear();
            _root = new GameObject("Environment_" + definition.Key).transform;

            // Any key not listed here, including yacht, builds the yacht.
            switch (definition.Key)
            {
            case "alpine_observatory":
                BuildAlpineObservatory();
                break;
            case "art_deco_theatre":
                BuildArtDecoTheatre();
                break;
            case "desert_excavation":
                BuildDesertExcavation();
                break;
            case "sleeper_train":
                BuildSleeperTrain();
                break;
            case "venetian_palazzo":
                BuildVenetianPalazzo();
                break;
            default:
                BuildYachtWorld();
                break;
            }

            FinishEnvironment(definition.Key);
            // Batching runs after the builder and FinishEnvironment, so the spaces and signs added
            // after it are not part of the combined batch.
            StaticBatchingUtility.Combine(_root.gameObject);
            BuildExplorationSpaces(definition.Key);
            BuildEnvironmentSigns(definition.Key);
            // Pushes the new transforms to physics before NPCs and the player are spawned.
            Physics.SyncTransforms();

            // SpawnNPCs provides the yacht's first 35 NPCs. Witness slots start at index 35, so
            // they stay empty unless more than the default 35 slots were asked for.
            if (definition.Key == "yacht")
            {
                SpawnNPCs();
                _spawnSlotCount = 35;
                for (int i = 35; i < slotCount; i++)
                    SpawnWitnessSlot(i);
            }
            else
            {
                // Other environments fill every index from 0 to slotCount-1 with a witness.
                for (int i = 0; i < slotCount; i++)
                    SpawnWitnessSlot(i);
            }

            SpawnPlayer();
            SetupEpisodeLighting(definition.Key);
            PresentationAtmosphere.Apply(_root, definition.Key, RenderSettings.sun);

            // The visibility component gets the four sun-deck box colliders, found by name, and
            // every mesh renderer under _root at this point.
            if (definition.Key == "yacht")
            {
                var deckVolumes = new List<BoxCollider>();
                foreach (var name in new[] {
                    "SunD_W","SunD_E","SunD_MidBow","SunD_MidStern"})
                    deckVolumes.Add(_root.Find(name).GetComponent<BoxCollider>());
                _root.gameObject.AddComponent<DeckSurfaceVisibility>()
                    .Configure(deckVolumes.ToArray(),
                               _root.GetComponentsInChildren<MeshRenderer>());
            }

            Debug.Log("[Environment] Prepared " + definition.DisplayName + " with " +
                      _spawnSlotCount + " NPC slots.");
        }

        private void BuildYachtWorld()
        {
            // Sets the player start, then builds the main deck, upper deck, sun deck, lower deck,
            // stairs, hull, ocean, lighting and paintings in that order.
            _playerSpawn = V(0, 0, 10);


            BuildMainDeckShell();
            BuildGrandSalon();
            BuildDiningRoom();
            BuildGalley();
            BuildBar();
            BuildLibrary();
            BuildSmokingRoom();
            BuildCasino();
            BuildBowLounge();
            BuildSternDeck();
            BuildForedeck();

            BuildUpperDeck();
            BuildSuperstructure();
            BuildSkyLounge();
            BuildGymAndSpa();
            BuildStudyAndCaptainsCabin();
            BuildWheelhouse();
            BuildAftDeck();
            BuildUpperForedeck();

            BuildSunDeck();

            BuildLowerDeck();
            BuildGuestCabins();
            BuildEngineRoom();
            BuildMedicalBay();
            BuildCrewQuarters();

            BuildMainToUpperStairs();
            BuildUpperToSunStairs();
            BuildMainToLowerStairs();

            BuildExteriorHull();
            BuildYachtOcean();
            BuildInteriorLighting();
            BuildPaintings();
        }

        private void SpawnWitnessSlot(int zeroBasedIndex)
        {
            var pos = EnvironmentSpawnPosition(zeroBasedIndex);
            var colors = new[]
            {
                new Color(.22f,.36f,.62f), new Color(.62f,.24f,.22f),
                new Color(.20f,.52f,.40f), new Color(.58f,.34f,.62f),
                new Color(.72f,.55f,.20f), new Color(.32f,.34f,.38f),
            };
            // Index 7 becomes "Witness 08", number 8, with the second colour, because the colours
            // cycle every six.
            NPC("Witness " + (zeroBasedIndex + 1).ToString("00"), "Witness",
                zeroBasedIndex + 1, pos, colors[zeroBasedIndex % colors.Length]);
            // Keeps the count at the highest index+1 spawned so far, even when slots are spawned
            // out of order.
            _spawnSlotCount = Mathf.Max(_spawnSlotCount, zeroBasedIndex + 1);
        }

    }
}
