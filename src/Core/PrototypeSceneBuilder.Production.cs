using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering.Universal.Internal;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        /// <summary>
        /// Places the venue's name signs; each call passes the label text, a position and, for most
        /// signs, a trailing 180, 90 or -90.
        /// </summary>
        void BuildEnvironmentSigns(string environmentKey)
        {
            // Keys with no case here, such as "desert_excavation", leave the switch without
            // placing any sign.
            switch (environmentKey)
            {
                // The yacht keeps its own sign routine, so its signs are not listed here.
                case "yacht": BuildSigns(); break;
                case "alpine_observatory":
                    Sign("CAELUM OBSERVATORY", V(0,LD_H,-58.82f),180); Sign("CABLE RAILWAY",V(0,4.1f,-42.18f)); Sign("DONOR MAP ROOM",V(0,4.2f,-30.82f),180);
                    Sign("GENERATOR GALLERY",V(-31.18f,4,-23),-90); Sign("SPECTROGRAPH CLEAN ROOM",V(-22.82f,4,-8),-90); Sign("SERVICE VESTIBULE",V(-15.18f,4,-4),90);
                    Sign("DATA SERVER",V(15.18f,4,-7),90); Sign("PLATE ARCHIVE",V(15.18f,4,11),90); Sign("CALIBRATION TUNNEL",V(-18,2.7f,5.18f)); Sign("PRIMARY TELESCOPE DOME",V(0,4.2f,15.65f));
                    Sign("WEATHER STATION",V(31.18f,3.9f,24),90); break;
                case "art_deco_theatre":
                    Sign("THE LYRIC",V(0,6,-52.82f),180); Sign("GRAND LOBBY",V(0,5,-37.18f)); Sign("AUDITORIUM",V(0,5,-36.82f),180);
                    Sign("PROJECTION / CONTROL",V(0,7.4f,-34.82f),180); Sign("LYRIC STAGE",V(0,6,7.82f),180); Sign("FLY RAIL",V(-25.18f,4.4f,20),-90);
                    Sign("PROP VAULT",V(25.18f,4.2f,14),90); Sign("DRESSING / COSTUME",V(35.78f,4.3f,30),-90); Sign("THEATRE ARCHIVE",V(-29,4.2f,49.82f));
                    Sign("LOWER CROSSOVER",V(0,-1.2f,27.82f)); break;
                case "sleeper_train":
                    // Cars 1 to 9 share x 2.18, height 4.2 and -90, and step 18 along z from 72
                    // down to -72, so car 5 sits at z 0.
                    Sign("NACHTSTERN EXPRESS",V(0,LD_H,-79.82f)); Sign("CAR 1  CAB / CONVERTER",V(2.18f,4.2f,72),-90); Sign("CAR 2  TELEPHONE SALON",V(2.18f,4.2f,54),-90);
                    Sign("CAR 3  FIRST CLASS SLEEPER",V(2.18f,4.2f,36),-90); Sign("CAR 4  COMPARTMENT FOUR",V(2.18f,4.2f,18),-90); Sign("CAR 5  SLEEPER / PANTRY",V(2.18f,4.2f,0),-90);
                    Sign("CAR 6  CONDUCTOR / BAGGAGE",V(2.18f,4.2f,-18),-90); Sign("CAR 7  DINING / KITCHEN",V(2.18f,4.2f,-36),-90); Sign("CAR 8  BAR / LOUNGE",V(2.18f,4.2f,-54),-90); Sign("CAR 9  OBSERVATION / REAR",V(2.18f,4.2f,-72),-90); break;
                case "venetian_palazzo":
                    Sign("BELLANDI PALAZZO",V(0,5.4f,-39.78f),180); Sign("GRAND AUCTION BALLROOM",V(-14.18f,LD_H,-10),-90); Sign("DRY MAP ROOM",V(-14.18f,LD_H,26),-90);
                    Sign("COURTYARD",V(0,5.95f,-15.45f),180); Sign("BLACKGLASS AUTHENTICATION",V(14.18f,LD_H,-9),90); Sign("MERIDIAN REGISTER VAULT",V(25,LD_H,21.18f)); Sign("TIDAL ARCHIVE / CRYPT",V(-13.68f,-2.2f,24),-90);
                    Sign("FLOOD MACHINERY",V(7.65f,-2.2f,25),90); Sign("SERVICE WATER GATE",V(28,-2.2f,-39.68f),180); Sign("MANUSCRIPT ROOM / LOGGIA",V(-8.18f,10,26),-90); break;
            }
        }

        /// <summary>
        /// Sets trilight ambient colour, exponential fog and one directional "moonlight" for a
        /// venue; the yacht takes a separate path.
        /// </summary>
        void SetupEpisodeLighting(string environmentKey)
        {
            // The early return skips everything below, so the yacht gets neither this fog nor the
            // EpisodeMoonlight object.
            if (environmentKey == "yacht") { SetupYachtLighting(); return; }
            // Every switch branch, default included, assigns all eight locals, which the compiler
            // requires before they are read below.
            Color ambientHigh, ambientEquator, ambientLow, fogColor, moon; float fogDensity, moonIntensity; Vector3 moonRotation;
            switch (environmentKey)
            {
                case "alpine_observatory": ambientHigh=new Color(.16f,.23f,.34f); ambientEquator=new Color(.14f,.19f,.25f); ambientLow=new Color(.07f,.09f,.12f); fogColor=new Color(.42f,.51f,.62f); moon=new Color(.66f,.78f,1); fogDensity=.003f; moonIntensity=.52f; moonRotation=V(24,-38,0); break;
                case "art_deco_theatre": ambientHigh=new Color(.045f,.035f,.055f); ambientEquator=new Color(.06f,.04f,.045f); ambientLow=new Color(.018f,.014f,.018f); fogColor=new Color(.06f,.025f,.03f); moon=new Color(1,.70f,.38f); fogDensity=.001f; moonIntensity=.16f; moonRotation=V(55,-25,0); break;
                case "desert_excavation": ambientHigh=new Color(.12f,.11f,.18f); ambientEquator=new Color(.20f,.10f,.08f); ambientLow=new Color(.10f,.055f,.04f); fogColor=new Color(.26f,.16f,.12f); moon=new Color(.50f,.62f,.90f); fogDensity=.0025f; moonIntensity=.40f; moonRotation=V(18,32,0); break;
                case "sleeper_train": ambientHigh=new Color(.025f,.045f,.08f); ambientEquator=new Color(.025f,.035f,.055f); ambientLow=new Color(.008f,.012f,.020f); fogColor=new Color(.035f,.055f,.085f); moon=new Color(.44f,.56f,.82f); fogDensity=.004f; moonIntensity=.22f; moonRotation=V(32,-60,0); break;
                // The default palette serves every key not listed above, "venetian_palazzo"
                // included.
                default: ambientHigh=new Color(.055f,.08f,.15f); ambientEquator=new Color(.10f,.07f,.11f); ambientLow=new Color(.035f,.025f,.04f); fogColor=new Color(.055f,.085f,.12f); moon=new Color(.46f,.58f,.86f); fogDensity=.0025f; moonIntensity=.30f; moonRotation=V(35,-42,0); break;
            }
            // Each ambient colour is lerped most of the way toward a fixed neutral, so the venue
            // tint keeps only 22%, 16% or 18% of its weight; for example, the alpine sky red
            // becomes .16 + (.56 - .16) × .78 = .472.
            RenderSettings.ambientMode=AmbientMode.Trilight; RenderSettings.ambientSkyColor=Color.Lerp(ambientHigh,new Color(.56f,.61f,.66f),.78f); RenderSettings.ambientEquatorColor=Color.Lerp(ambientEquator,new Color(.49f,.48f,.44f),.84f); RenderSettings.ambientGroundColor=Color.Lerp(ambientLow,new Color(.34f,.31f,.27f),.82f);
            // Exponential fog fades with distance at the per-venue density, .001 for the theatre
            // up to .004 for the train.
            RenderSettings.fog=true; RenderSettings.fogMode=FogMode.Exponential; RenderSettings.fogDensity=fogDensity; RenderSettings.fogColor=fogColor;
            // The moon light is parented to `_root` and set as `RenderSettings.sun`; clearing bits
            // 29 and 30 of its culling mask keeps it off those two layers, and the desert gets
            // lighter shadows (.48 against .72).
            GameObject go=new GameObject("EpisodeMoonlight"); go.transform.SetParent(_root); var l=go.AddComponent<Light>(); l.type=LightType.Directional; l.color=moon; l.intensity=moonIntensity; l.shadows=LightShadows.Soft; l.shadowStrength=environmentKey=="desert_excavation"?.48f:.72f; l.cullingMask&=~((1<<29)|(1<<30)); l.transform.rotation=Quaternion.Euler(moonRotation); RenderSettings.sun=l;
        }

        /// <summary>
        /// Builds an eight-sided, flat-shaded peak from a base ring, a lower shoulder ring and one
        /// summit point, then passes it to `EpisodeMesh`.
        /// </summary>
        void EpisodeMountainPeak(string name,Vector3 basePosition,float radius,float height,Material material,float yRotation)
        {
            // Odd sides are pulled in to .82 of the radius, making an uneven outline; shoulder
            // height cycles through .28, .335 and .39 of `height` by side % 3, and shoulder insets
            // alternate between .42 and .48 on each axis.
            const int sides=8; var ring=new Vector3[sides]; var shoulder=new Vector3[sides]; for(int side=0;side<sides;side++){float angle=side*Mathf.PI*2f/sides; float shear=side%2==0?1:.82f; ring[side]=V(Mathf.Cos(angle)*radius*shear,0,Mathf.Sin(angle)*radius*shear); float ledge=height*(.28f+(side%3)*.055f); shoulder[side]=V(ring[side].x*(.42f+(side%2)*.06f),ledge,ring[side].z*(.42f+((side+1)%2)*.06f));}
            // The summit is pushed off centre (+.16 radius in x, -.11 in z), so the peak leans.
            Vector3 summit=V(radius*.16f,height,-radius*.11f);
            // Three facets of three vertices per side gives exactly sides × 9 entries (72 here) in
            // both lists.
            var vertices=new List<Vector3>(sides*9); var triangles=new List<int>(sides*9);
            // Each side makes a base-to-shoulder triangle, a second triangle closing the quad, and
            // a shoulder-to-summit triangle; no bottom cap is built, so the mesh is open
            // underneath.
            for(int side=0;side<sides;side++){int next=(side+1)%sides; AddEpisodeFacet(vertices,triangles,ring[side],shoulder[side],ring[next]); AddEpisodeFacet(vertices,triangles,ring[next],shoulder[side],shoulder[next]); AddEpisodeFacet(vertices,triangles,shoulder[side],summit,shoulder[next]);}
            EpisodeMesh(name,basePosition,yRotation,vertices.ToArray(),triangles.ToArray(),material);
        }

        /// <summary>
        /// Same three-band layout as the peak, but with ten sides on an ellipse of `length` by
        /// `depth`, giving a long, low dune.
        /// </summary>
        void EpisodeDuneMound(string name,Vector3 basePosition,float length,float depth,float height,Material material,float yRotation)
        {
            const int sides=10; var ring=new Vector3[sides]; var crest=new Vector3[sides];
            // Odd sides shrink to .91, the crest ring sits at .47 of the base ring, and crest
            // height cycles through .48, .525 and .57 of `height`.
            for(int side=0;side<sides;side++){float angle=side*Mathf.PI*2f/sides; float shear=side%2==0?1:.91f; ring[side]=V(Mathf.Cos(angle)*length*.5f*shear,0,Mathf.Sin(angle)*depth*.5f*shear); crest[side]=V(ring[side].x*.47f,height*(.48f+(side%3)*.045f),ring[side].z*.47f);}
            Vector3 summit=V(length*.07f,height,-depth*.05f);
            var vertices=new List<Vector3>(sides*9); var triangles=new List<int>(sides*9);
            for(int side=0;side<sides;side++){int next=(side+1)%sides; AddEpisodeFacet(vertices,triangles,ring[side],crest[side],ring[next]); AddEpisodeFacet(vertices,triangles,ring[next],crest[side],crest[next]); AddEpisodeFacet(vertices,triangles,crest[side],summit,crest[next]);}
            EpisodeMesh(name,basePosition,yRotation,vertices.ToArray(),triangles.ToArray(),material);
        }

        /// <summary>
        /// Appends three new vertices and one triangle that indexes them, starting from the vertex
        /// count before the add; because no vertex is shared, `RecalculateNormals` later gives each
        /// facet its own flat normal.
        /// </summary>
        static void AddEpisodeFacet(List<Vector3> vertices,List<int> triangles,Vector3 a,Vector3 b,Vector3 c)
        {
            int start=vertices.Count; vertices.Add(a); vertices.Add(b); vertices.Add(c); triangles.Add(start); triangles.Add(start+1); triangles.Add(start+2);
        }

        /// <summary>
        /// Wraps the facet lists in a new mesh on a child of `_root`, turned about Y only.
        /// </summary>
        void EpisodeMesh(string name,Vector3 position,float yRotation,Vector3[] vertices,int[] triangles,Material material)
        {
            // The position is set after `SetParent`, so it is a world position; normals and bounds
            // must be recalculated because the mesh is built from raw arrays.
            var go=new GameObject(name); go.transform.SetParent(_root); go.transform.position=position; go.transform.rotation=Quaternion.Euler(0,yRotation,0); var mesh=new Mesh{name=name+"_Mesh",vertices=vertices,triangles=triangles}; mesh.RecalculateNormals(); mesh.RecalculateBounds(); go.AddComponent<MeshFilter>().sharedMesh=mesh; go.AddComponent<MeshRenderer>().sharedMaterial=material;
            // The runtime mesh is handed to `GeneratedEpisodeMesh` through `OwnedMesh`, and the
            // object is flagged static.
            go.AddComponent<GeneratedEpisodeMesh>().OwnedMesh=mesh; go.isStatic=true;
        }

        /// <summary>
        /// Builds a wall along z at a fixed x, from z0 to z1, leaving a gap of `doorWidth` at each
        /// door centre with a header above it. For example, with z0 = 0, z1 = 10, door 4, width 2,
        /// height 3 and door height 2.2, it makes a segment over z 0 to 3, a .8-high header over z
        /// 3 to 5, and an end segment over z 5 to 10.
        /// </summary>
        void EpisodeWallX(string name,float x,float z0,float z1,float yBase,float height,float doorWidth,float doorHeight,float[] doors,Material material,float thickness=.24f)
        {
            // The sort puts door centres in ascending order so `start` only moves forward; it
            // reorders the caller's array in place.
            Array.Sort(doors); float start=z0;
            for(int index=0;index<doors.Length;index++)
            {
                float left=doors[index]-doorWidth*.5f,right=doors[index]+doorWidth*.5f;
                // When a gap overlaps the previous one or lies before z0, `left` is not past
                // `start`, so no segment is made.
                if(left>start)Box(name+"_Segment_"+index,V(x,yBase+height*.5f,(start+left)*.5f),V(thickness,height,left-start),material,true);
                // A door as tall as the wall gets no header.
                if(doorHeight<height)Box(name+"_Header_"+index,V(x,yBase+(doorHeight+height)*.5f,doors[index]),V(thickness,height-doorHeight,doorWidth),material,true);
                start=right;
            }
            // The remaining wall after the last gap; if there are no doors, this is the whole
            // wall.
            if(start<z1)Box(name+"_Segment_End",V(x,yBase+height*.5f,(start+z1)*.5f),V(thickness,height,z1-start),material,true);
        }

        /// <summary>
        /// Mirror of the x-wall for a wall at fixed z running from x0 to x1; segment lengths go on
        /// the x scale instead of z.
        /// </summary>
        void EpisodeWallZ(string name,float z,float x0,float x1,float yBase,float height,float doorWidth,float doorHeight,float[] doors,Material material,float thickness=.24f)
        {
            Array.Sort(doors); float start=x0;
            for(int index=0;index<doors.Length;index++)
            {
                float left=doors[index]-doorWidth*.5f,right=doors[index]+doorWidth*.5f;
                if(left>start)Box(name+"_Segment_"+index,V((start+left)*.5f,yBase+height*.5f,z),V(left-start,height,thickness),material,true);
                if(doorHeight<height)Box(name+"_Header_"+index,V(doors[index],yBase+(doorHeight+height)*.5f,z),V(doorWidth,height-doorHeight,thickness),material,true);
                start=right;
            }
            if(start<x1)Box(name+"_Segment_End",V((start+x1)*.5f,yBase+height*.5f,z),V(x1-start,height,thickness),material,true);
        }

        // The named form the later venues call, from the floor up: "thickness" is the doorway width,
        // "depth" the doorway height, "apertures" the doorway centres and "doorYOffset" the wall's
        // own thickness (.24 like the plain walls, .12 for glass).
        void EpisodeWallX(string name,float x,float z0,float z1,float height,float thickness,float depth,Material material,float doorYOffset,float[] apertures=null)=>EpisodeWallX(name,x,z0,z1,0,height,thickness,depth,apertures??new float[0],material,doorYOffset);
        /// <summary>
        /// A null aperture list becomes an empty array, so the wall is built as a single end
        /// segment; both short forms always start the wall at a base height of 0.
        /// </summary>
        void EpisodeWallZ(string name,float z,float x0,float x1,float height,float thickness,float depth,Material material,float doorYOffset,float[] apertures=null)=>EpisodeWallZ(name,z,x0,x1,0,height,thickness,depth,apertures??new float[0],material,doorYOffset);

        /// <summary>
        /// Uses the authored WritingDesk model tinted with the material's colour when
        /// `AtelierModels.Place` returns one; only on null does it build a primitive desk with its
        /// top at about .92.
        /// </summary>
        void EpisodeDesk(string name,Vector3 position,Material material,float yRotation=0)
        {
            var desk=AtelierModels.Place("WritingDesk",_root,name,position,yRotation,"Walnut",material.color); if(desk!=null)return;
            Transform root=new GameObject(name).transform; root.SetParent(_root); root.position=position; root.rotation=Quaternion.Euler(0,yRotation,0);
            EpisodeFurniturePart(root,"Top",V(0,.85f,0),V(3.5f,.14f,1.5f),material);
            foreach(float x in new[]{-1.45f,1.45f}) foreach(float z in new[]{-.56f,.56f}) EpisodeFurniturePart(root,"TaperedLeg",V(x,.41f,z),V(.13f,.82f,.13f),material);
            Detail(root,"DrawerApron",V(0,.7f,-.52f),V(3.15f,.22f,.18f),material); foreach(float x in new[]{-.9f,.9f}) Detail(root,"DrawerHandle",V(x,.7f,-.63f),V(.27f,.025f,.035f),Brass);
            Detail(root,"WritingMat",V(-.40f,.925f,0),V(1.35f,.012f,.82f),Mat(new Color(.10f,.21f,.20f)));
            Detail(root,"CaseFolio",V(.73f,.952f,-.02f),V(.46f,.052f,.62f),darkWood);
            Detail(root,"FolioPages",V(.73f,.954f,-.028f),V(.435f,.027f,.57f),couch);
            Detail(root,"FolioCover",V(.73f,.985f,-.02f),V(.46f,.016f,.62f),darkWood);
            Detail(root,"BrassPen",V(-.16f,.942f,.16f),V(.022f,.02f,.26f),Brass);
        }
        /// <summary>
        /// Books are added to the authored cabinet as well, on four rows .85 apart, 11 per row.
        /// </summary>
        void EpisodeShelf(string name,Vector3 position,Material material,float yRotation=0)
        {
            var shelf=AtelierModels.Place("ArchiveCabinet",_root,name,position,yRotation,"Walnut",material.color);
            if(shelf!=null){for(int shelfIndex=0;shelfIndex<4;shelfIndex++) Books(shelf,V(-1.4f,.37f+shelfIndex*.85f,.4f),11); return;}
            Transform root=new GameObject(name).transform; root.SetParent(_root); root.position=position; root.rotation=Quaternion.Euler(0,yRotation,0);
            EpisodeFurniturePart(root,"Back",V(0,1.7f,0),V(3.5f,3.4f,.25f),material); for(int shelfIndex=0;shelfIndex<4;shelfIndex++){float y=.3f+shelfIndex*.85f; EpisodeFurniturePart(root,"Shelf_"+shelfIndex,V(0,y,.35f),V(3.5f,.12f,.8f),material); Books(root,V(-1.4f,.37f+shelfIndex*.85f,.4f),11);}
        }
        void EpisodeBench(string name,Vector3 position,Material burgundy,float yRotation)
        {
            // Names containing "Berth", and the exact name "ConradBed", skip the authored bench
            // and always get the primitive build.
            var bench=name.Contains("Berth")||name=="ConradBed"?null:AtelierModels.Place("ChannelBench",_root,name,position,yRotation,"Velvet",burgundy.color);
            if(bench==null){
                Transform root=new GameObject(name).transform; root.SetParent(_root); root.position=position; root.rotation=Quaternion.Euler(0,yRotation,0);
                // Three cushions 1.1 apart at x -1.1, 0 and 1.1 cover the 3.4-wide frame.
                EpisodeFurniturePart(root,"Frame",V(0,.45f,0),V(3.4f,.14f,1.2f),darkWood); for(int seat=0;seat<3;seat++) EpisodeFurniturePart(root,"SeatCushion",V(-1.1f+seat*1.1f,.59f,.02f),V(1.06f,.22f,1.12f),burgundy);
                EpisodeFurniturePart(root,"Back",V(0,1.1f,-.5f),V(3.4f,.95f,.2f),burgundy); foreach(float x in new[]{-1.5f,1.5f}) foreach(float z in new[]{-.42f,.42f}) EpisodeFurniturePart(root,"Leg",V(x,.22f,z),V(.12f,.44f,.12f),Brass);
            }
        }
        void EpisodeCanopy(string name,Vector3 position,Material canvasMaterial,Material poleMaterial)
        {
            Transform root=new GameObject(name).transform; root.SetParent(_root); root.position=position;
            // pole % 2 picks x (-4 or 4) and pole < 2 picks z (-3 or 3), which gives the four
            // corners; the 9 × 7 roof overhangs them by .5 on each side.
            for(int pole=0;pole<4;pole++){float x=pole%2==0?-4:4,z=pole<2?-3:3; EpisodeFurniturePart(root,"Pole_"+pole,V(x,2,z),V(.2f,4,.2f),poleMaterial);} EpisodeFurniturePart(root,"Roof",V(0,4,0),V(9,.22f,7),canvasMaterial);
        }

        void EpisodeGondola(string name,Vector3 position,Material material,float yRotation)
        {
            Transform root=new GameObject(name).transform; root.SetParent(_root); root.position=position; root.rotation=Quaternion.Euler(0,yRotation,0);
            // The hull runs 10 units along local z, so the prow post at z 5 stands on its end.
            EpisodeFurniturePart(root,"Hull",V(0,.25f,0),V(2.2f,.5f,10),material); EpisodeFurniturePart(root,"Seat",V(0,.75f,1),V(1.8f,.35f,2),velvet); EpisodeFurniturePart(root,"Prow",V(0,1.1f,5),V(.2f,2.2f,.2f),chrome);
        }
        /// <summary>
        /// Every primitive furniture part goes through `StagecraftMesh.Prop` with local position
        /// and scale under `parent`.
        /// </summary>
        void EpisodeFurniturePart(Transform parent,string name,Vector3 localPosition,Vector3 localScale,Material material)
        { StagecraftMesh.Prop(parent,name,localPosition,localScale,material); }
        void FinishEpigraphyWorkshop(string key)
        {
            // The whole pass is all-or-nothing: if any of the four Atelier prefabs is missing from
            // Resources, it returns before anything is retired or added.
            if(key!="desert_excavation")return; string[] authored={"EpigraphyDraftingTable","OverheadDigitizer","RubbingDryingRack","MessCanvasBay"}; foreach(string asset in authored)if(Resources.Load<GameObject>("Atelier/"+asset)==null)return;
            string[] jumbled={"NouraTranslationDesk","BlackwoodDigitizer","AminaVersionDesk","EpigraphyRoof"}; foreach(string name in jumbled)RetireProp(name); for(int Panel=0;Panel<5;Panel++)RetireProp("TranslationPanel_"+Panel);
            // Only the awning whose XZ position is within .1 of (-31, -8) is hidden; awnings with
            // the same name elsewhere stay active.
            foreach(Transform child in _root)if(child.name=="CampCanvasAwning"&&Vector2.Distance(new Vector2(child.position.x,child.position.z),new Vector2(-31,-8))<.1f)child.gameObject.SetActive(false);
            // Moves only the vessels found at (-39, .07, -3), clearing the north end for the copy
            // stand placed at z -2.7.
            foreach(Transform child in _root)if(child.name=="CeramicVessels"&&Vector3.Distance(child.position,V(-39,.07f,-3))<.1f)child.position=V(-39.80f,.07f,-14);
            WorkroomProp("EpigraphyDraftingTable","EpigraphyNorthDrawing",V(-26,.07f,-4.70f),180);WorkroomProp("EpigraphyDraftingTable","EpigraphySouthDrawing",V(-26,.07f,-13.60f),0);
            WorkroomProp("OverheadDigitizer","EpigraphyCopyStand",V(-38,.07f,-2.70f),180);WorkroomProp("RubbingDryingRack","EpigraphyDryingRackNorth",V(-21.65f,.07f,-6.40f),270);
            WorkroomProp("RubbingDryingRack","EpigraphyDryingRackSouth",V(-21.65f,.07f,-11.20f),270);
            Transform finishes=SetRoot("EpigraphyFinishes",Vector3.zero,0f);
            Material linen=Mat(new Color(.24f,.23f,.34f)),paper=Mat(new Color(.73f,.69f,.57f)),walnut=Mat(new Color(.43f,.33f,.22f)),brass=Mat(new Color(.34f,.34f,.30f));
            // Expects a child named EpigraphyFloor directly under `_root`; `Find` returns null
            // otherwise, and the next call would then throw.
            Transform floor=_root.Find("EpigraphyFloor");floor.GetComponent<Renderer>().sharedMaterial=Mat(new Color(.46f,.46f,.40f));
            // The five x-joints run 15.7 long about z -8 (about -15.85 to -.15), and the three
            // z-joints below run 20.7 wide about x -31.
            foreach(float x in new[]{-38f,-34.50f,-31f,-27.50f,-24f})Detail(finishes,"FloorJoint",V(x,.073f,-8f),V(.012f,.004f,15.7f),brass);
            foreach(float z in new[]{-12f,-8f,-4f}){Detail(finishes,"FloorJoint",V(-31,.073f,z),V(20.7f,.004f,.012f),brass);}
            // Four canvas bays at 4-unit spacing along z, each widened slightly in x.
            foreach(float z in new[]{-14,-10,-6,-2}){WorkroomProp("MessCanvasBay","EpigraphyCanvasBay",V(-31,4.44f,z),0).localScale=V(1.0388349f,1,1);}
            // The eave pieces sit at -31 ± 10.32, and the corner posts sit just inside the z ends
            // at -15.75 and -.25.
            foreach(float x in new[]{-41.32f,-20.68f}){Detail(finishes,"EaveLedger",V(x,4.46f,-8),V(.18f,.18f,16.10f),walnut);Detail(finishes,"CanvasEaveValance",V(x,4.64f,-8),V(.045f,.22f,16.10f),paper);
                foreach(float z in new[]{-15.75f,-.25f}){Detail(finishes,"CornerPost",V(x,2.27f,z),V(.18f,4.4f,.18f),walnut);Detail(finishes,"PostShoe",V(x,.16f,z),V(.24f,.18f,.24f),linen);}}
            foreach(float end in new[]{-15.97f,-.03f}){GameObject gable=new GameObject("EpigraphyGable");gable.transform.SetParent(finishes,false);
                // The second triangle repeats the same three points in reverse order, so the gable
                // infill faces both ways; its apex is 5.41 over x -31 and its base is 4.59 at x
                // -41.5 and -20.5.
                Mesh triangle=new Mesh{name="Epigraphy sewn end infill",vertices=new[]{V(-41.50f,4.59f,end),V(-31,5.41f,end),V(-20.50f,4.59f,end),V(-41.50f,4.59f,end),V(-31,5.41f,end),V(-20.50f,4.59f,end)},triangles=new[]{0,1,2,5,4,3}};triangle.RecalculateNormals();triangle.RecalculateBounds();gable.AddComponent<MeshFilter>().sharedMesh=triangle;gable.AddComponent<MeshRenderer>().sharedMaterial=paper;Detail(finishes,"GableBaseRail",V(-31,4.56f,end),V(21,.12f,.14f),walnut);}
            // Three pin boards at x -38, -31 and -24 along z -.22, turned 180, each holding two
            // blank sheets with clips and a weight.
            for(int index=0;index<3;index++){float x=-38+index*7f;Transform board=SetRoot("EpigraphyPaperBoard",V(x,2.80f,-.22f),180);Detail(board,"LinenBacking",Vector3.zero,V(2.6f,2.15f,.06f),linen);foreach(float side in new[]{-1,1})Detail(board,"TimberFrame",V(side*1.30f,0,0),V(.08f,2.24f,.10f),walnut);foreach(float edge in new[]{-1.075f,1.075f})Detail(board,"TimberFrame",V(0,edge,0),V(2.65f,.08f,.10f),walnut);
                foreach(float side in new[]{-1,1}){Detail(board,"BlankWorkingPaper",V(side*.61f,-.02f,.047f),V(.97f,1.57f,.016f),paper);foreach(float clip in new[]{-.32f,.32f})Detail(board,"PaperClip",V(side*.61f+clip,.74f,.06f),V(.12f,.04f,.022f),Brass);Detail(board,"PaperWeight",V(side*.61f,-.82f,.064f),V(1.04f,.04f,.038f),walnut);}}
            // Each fixture hangs over a drafting table or the copy stand; `scissorTop` follows a
            // roof line that peaks over x -31. For the table at x -26, it is 4.61 + (1 - 5/10.7) ×
            // .8 ≈ 5.04, giving a drop of about 1.49 above the 3.55 housing.
            foreach(Vector3 table in new[]{V(-26,3.55f,-4.7f),V(-26,3.55f,-13.6f),V(-38,3.55f,-2.7f)})
            {Transform task=SetRoot("EpigraphyTaskFixture",table,0);float scissorTop=4.61f+(1-Mathf.Abs(table.x+31f)/10.7f)*.8f;float drop=scissorTop-table.y;
             Detail(task,"Suspension",V(0,drop*.5f,0),V(.035f,drop,.035f),chrome);Detail(task,"LinearHousing",Vector3.zero,V(1.70f,.10f,.24f),linen);Detail(task,"SoftDiffuser",V(0,-.06f,0),V(1.58f,.025f,.19f),Glow(new Color(.79f,.77f,.65f)));
             // The light is placed .1 below the housing, and the renderer on the `PtLight` object
             // is switched off so only the light remains.
             Light task_light=PtLight("EpigraphyTaskLight",table+V(0,-.1f,0),.03f,new Color(1f,.96f,.85f),.62f,5.5f).GetComponent<Light>();
             // The Euler X rotation of 90 turns the light's forward axis straight down, giving a
             // wide 105° cone with a 75° inner core and no shadows.
             task_light.GetComponent<Renderer>().enabled=false;task_light.type=LightType.Spot;task_light.transform.rotation=Quaternion.Euler(90,0,0);task_light.spotAngle=105;task_light.innerSpotAngle=75;task_light.shadows=LightShadows.None;}
        }
    }
}
