/*
 * Builds the furnishings that dress the generated scene: lamps, curtains, tableware, vases, palms
 * and book rows, mostly as procedural meshes or simple boxes under a given parent or the shared
 * _root. It also moves story NPCs when a story event fires and swaps the yacht's sun-deck blockout
 * for authored models. Where an authored model can be placed through AtelierModels.Place, the
 * procedural fallback is skipped, and the old blockout objects are hidden by name rather than
 * destroyed. Story placement forwards the event to discovery and puzzle components first, then
 * picks NPC slots and floor positions by the active environment key.
 */
using System;
using System.Collections.Generic;
using MurderMystery.NPC;
using MurderMystery.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

namespace MurderMystery.Core
{
    public sealed partial class PrototypeSceneBuilder : MonoBehaviour
    {
        void FloorLamp(Vector3 p)
        {
            // A non-null result means the authored lamp was placed; it still needs the same
            // collider and light the procedural lamp gets, so both paths end with the same two
            // calls.
            Transform authored=AtelierModels.Place("PleatedLamp",_root,"ReadingLamp",p);
            if(authored!=null)
            {
                FloorLampClearance(authored);
                ReadingLight(authored);
                return;
            }
            var r=new GameObject("ReadingLamp").transform;r.SetParent(_root,false);r.position=p;
            StagecraftMesh.Turned(r,"LampStand",Vector3.zero,"lamp-stand",
                new[]{new Vector2(.002f,.025f),new Vector2(.33f,.025f),new Vector2(.33f,.08f),new Vector2(.055f,.14f),new Vector2(.037f,1.72f),new Vector2(.13f,1.75f)},
                Brass);
            StagecraftMesh.Turned(r,"LinenShade",Vector3.zero,"floor-shade",
                new[]{new Vector2(.45f,1.56f),new Vector2(.46f,1.6f),new Vector2(.29f,2.14f),new Vector2(.27f,2.15f)},Mat(new Color(.92f,.79f,.55f)));
            FloorLampClearance(r);ReadingLight(r);
        }
        /// <summary>
        /// The box spans 0 to 2.16 in local height (centre 1.08, size 2.16) and .96 on each side,
        /// so it blocks the whole lamp from the floor up.
        /// </summary>
        void FloorLampClearance(Transform root)
        {var c=root.gameObject.AddComponent<BoxCollider>();c.center=V(0,1.08f,0);c.size=V(.96f,2.16f,.96f);}
        /// <summary>
        /// The glow child is parented with worldPositionStays false, so its local height of 1.7 is
        /// measured from the lamp root and sits near the shade on either lamp path.
        /// </summary>
        void ReadingLight(Transform root)
        {var g=new GameObject("ReadingGlow").transform;g.SetParent(root,false);g.localPosition=V(0,1.7f,0);
            var l=g.gameObject.AddComponent<Light>();l.type=LightType.Point;l.color=new Color(1f,.77f,.44f);l.intensity=3.5f;l.range=5f;}
        /// <summary>
        /// Builds a 33 by 17 vertex grid (32 by 16 quads, 3072 indices), then copies it into a back
        /// face so the drape is visible and lit from both sides.
        /// </summary>
        void Curtain(Transform parent,Vector3 p,float width,float height,Material material)
        {
            var pts=new Vector3[33*17];var uv=new Vector2[pts.Length];var tris=new int[16*32*6];int ti=0;
            for(int y=0;y<=16;y++)for(int x=0;x<=32;x++)
            {
                float u=x/32f,v=y/16f;
                // Narrows the drape toward its middle: pull is 1 at the top and bottom (v 0 and 1)
                // and .75 at v .5, so the middle row is three quarters as wide.
                float pull=1-.25f*Mathf.Sin(v*Mathf.PI);
                // The depth term runs 12 half-waves of cosine across the width, which gives six
                // pleats of .09 depth; v grows downward, so the curtain hangs below p.
                pts[y*33+x]=V((u-.5f)*width*pull,-v*height,.09f*Mathf.Cos(u*Mathf.PI*12));
                uv[y*33+x]=new Vector2(u,v);
                // The last row and column have no quad to their right or below, so they add
                // vertices only.
                if(y==16||x==32)continue;
                // For x 0, y 0 this gives a 0, b 1, c 33, d 34, which are two triangles covering
                // the top-left quad.
                int a=y*33+x,b=a+1,c=a+33,d=c+1;
                tris[ti++]=a;tris[ti++]=c;tris[ti++]=b;tris[ti++]=b;tris[ti++]=c;tris[ti++]=d;
            }
            // Normals are calculated here, before doubling, so the front face gets smooth normals
            // that are then copied and negated for the back copy.
            var authored=new Mesh{name="PleatedCurtain"};authored.vertices=pts;authored.uv=uv;authored.triangles=tris;authored.RecalculateNormals();authored.RecalculateBounds();
            var doubled=new Vector3[pts.Length*2];var normals=new Vector3[pts.Length*2];var doubledUv=new Vector2[pts.Length*2];
            var doubledTris=new int[tris.Length*2];var meshNormals=authored.normals;
            for(int i=0;i<pts.Length;i++){doubled[i]=pts[i];doubled[i+pts.Length]=pts[i];normals[i]=meshNormals[i];normals[i+pts.Length]=-meshNormals[i];doubledUv[i]=uv[i];doubledUv[i+pts.Length]=uv[i];}
            Array.Copy(tris,doubledTris,tris.Length);
            // The back copy offsets each index by the vertex count and swaps the second and third
            // index, reversing the winding so the back face faces the other way.
            for(int i=0;i<tris.Length;i+=3){doubledTris[tris.Length+i]=tris[i]+pts.Length;doubledTris[tris.Length+i+1]=tris[i+2]+pts.Length;doubledTris[tris.Length+i+2]=tris[i+1]+pts.Length;}
            // Normals are assigned directly and not recalculated, because a recalculation would
            // not keep the negated back-face normals set above.
            authored.vertices=doubled;authored.uv=doubledUv;authored.triangles=doubledTris;authored.normals=normals;authored.RecalculateBounds();
            // The key includes width and height, so curtains of equal size pass the same key to
            // Share and use whatever mesh it returns.
            authored=StagecraftMesh.Share("curtain-"+width+"-"+height,authored);
            var curtain=new GameObject("VelvetDrape",typeof(MeshFilter),typeof(MeshRenderer));curtain.transform.SetParent(parent,false);
            curtain.transform.localPosition=p;curtain.GetComponent<MeshFilter>().sharedMesh=authored;
            curtain.GetComponent<MeshRenderer>().sharedMaterial=material;curtain.GetComponent<MeshRenderer>().shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            curtain.isStatic=true;
            // The tie sits just below mid-height (55 percent of the drop) and slightly forward of
            // the pleats, spanning 85 percent of the width.
            Detail(parent,"CurtainTie",p+V(0,-height*.55f,.07f),V(width*.85f,.07f,.1f),Brass);
        }
        void Plate(Transform parent,Vector3 p)
        {
            StagecraftMesh.Turned(parent,"PorcelainPlate",p,"plate",
                new[]{new Vector2(.002f,0),new Vector2(.2f,0),new Vector2(.29f,.035f),new Vector2(.29f,.052f),new Vector2(.22f,.033f),new Vector2(.002f,.025f)},couch);
        }
        void Goblet(Transform parent,Vector3 p)
        {
            StagecraftMesh.Turned(parent,"CrystalGoblet",p,"goblet",new[]{new Vector2(.002f,0),new Vector2(.105f,0),new Vector2(.1f,.025f),new Vector2(.018f,.04f),new Vector2(.018f,.18f),new Vector2(.08f,.23f),new Vector2(.115f,.35f),new Vector2(.108f,.4f),new Vector2(.095f,.4f),new Vector2(.07f,.25f)},glass);
        }
        void Vase(Transform parent,Vector3 p)
        {
            StagecraftMesh.Turned(parent,"CeramicVase",p,"vase",new[]{new Vector2(.002f,0),new Vector2(.16f,0),new Vector2(.2f,.2f),new Vector2(.12f,.43f),new Vector2(.13f,.46f),new Vector2(.105f,.46f)},Mat(new Color(.13f,.33f,.3f)));
            // Five stems spread around the vase at 2.4 radian steps; blossoms sit on a wider ring
            // (.14 against .1) and step up .025 each, from .82 to .92.
            for(int i=0;i<5;i++)
            {
                float angle=i*2.4f;
                var stem=Detail(parent,"Stem",p+V(Mathf.Sin(angle)*.1f,.6f,Mathf.Cos(angle)*.1f),V(.016f,.5f,.016f),Mat(new Color(.18f,.28f,.13f)));
                // Tilts fan out with the index: i 0 gives (-8,0,-10) degrees and i 4 gives
                // (8,0,10).
                stem.transform.localRotation=Quaternion.Euler(i*4-8,0,i*5-10);
                var blossom=GameObject.CreatePrimitive(PrimitiveType.Sphere);blossom.name="IvoryBlossom";blossom.transform.SetParent(parent,false);
                blossom.transform.localPosition=p+V(Mathf.Sin(angle)*.14f,.82f+i*.025f,Mathf.Cos(angle)*.14f);blossom.transform.localScale=V(.14f,.1f,.14f);
                // The sphere primitive's collider is destroyed so the blossoms add no physics.
                blossom.GetComponent<Renderer>().sharedMaterial=couch;Destroy(blossom.GetComponent<Collider>());blossom.isStatic=true;
            }
        }
        void Palm(Vector3 p)
        {
            // Raises the palm onto any thin floor surface it stands on, so the planter doesn't
            // sink into a raised floor or deck.
            float floorY=p.y;
            // Iterating a Transform visits only its direct children, so only floors parented
            // straight under _root are considered.
            foreach(Transform child in _root)
            {
                if(!(child.name.Contains("Floor")||child.name.Contains("Deck")||child.name=="CourtyardMosaic"))continue;
                Renderer surface=child.GetComponent<Renderer>();if(surface==null)continue;
                var b=surface.bounds;
                // Only surfaces at most .3 thick whose top lies within .16 of p.y count; for p.y 0
                // and a .2 thick slab with top .1, floorY becomes .1.
                if(b.size.y>.3f||Mathf.Abs(b.max.y-p.y)>.16f)continue;
                if(p.x>=b.min.x&&p.x<=b.max.x&&p.z>=b.min.z&&p.z<=b.max.z)floorY=Mathf.Max(floorY,b.max.y);
            }
            p.y=floorY;
            // The raised position is used both for the authored palm and for the procedural
            // fallback below.
            if(AtelierModels.Place("FeatherPalm",_root,"SalonPalm",p)!=null)return;
            var r=new GameObject("SalonPalm").transform;r.SetParent(_root,false);r.position=p;
            StagecraftMesh.Turned(r,"Planter",Vector3.zero,"palm-planter",new[]{new Vector2(.002f,.05f),new Vector2(.36f,.05f),new Vector2(.49f,.66f),new Vector2(.51f,.71f),new Vector2(.43f,.72f),new Vector2(.41f,.63f)},Brass);
            StagecraftMesh.Turned(r,"Trunk",Vector3.zero,"palm-trunk",new[]{new Vector2(.1f,.55f),new Vector2(.07f,1.9f),new Vector2(.035f,2.45f)},wood);
            var frond=Mat(new Color(.11f,.26f,.15f));
            // Nine fronds, 40 degrees apart, each built as its own mesh.
            for(int i=0;i<9;i++)
            {
                float a=i*Mathf.PI*2/9;
                var verts=new List<Vector3>();var tris=new List<int>();
                // A rigid three-rib palm blade.
                for(int s=0;s<=16;s++)
                {
                    // Each of 17 cross-sections adds three vertices, left edge, raised midrib and
                    // right edge; the blade reaches 1.35 out at the tip and starts at height 2.2,
                    // bulging up mid-length and ending at 1.55.
                    float v=s/16f,radius=v*1.35f;
                    Vector3 center=V(Mathf.Sin(a)*radius,2.2f+Mathf.Sin(v*Mathf.PI)*.45f-v*.65f,Mathf.Cos(a)*radius);
                    // Half-width is sin(v pi) times .19 plus .003, so it is .003 at both ends and
                    // .193 at the middle.
                    Vector3 side=V(Mathf.Cos(a),0,-Mathf.Sin(a))*(Mathf.Sin(v*Mathf.PI)*.19f+.003f);
                    verts.Add(center-side);
                    verts.Add(center+V(0,.04f*Mathf.Sin(v*Mathf.PI),0));
                    verts.Add(center+side);
                    if(s==16)continue;
                    int j=s*3;
                    // Links section s to s+1 with four triangles, two on each side of the midrib;
                    // the last section has no next one, so it is skipped above.
                    tris.AddRange(new[]{j,j+3,j+1,j+1,j+3,j+4,j+1,j+4,j+2,j+2,j+4,j+5});
                }
                var mesh=new Mesh{name="PalmFrond"};mesh.SetVertices(verts);mesh.SetTriangles(tris,0);mesh.RecalculateNormals();
                // The key carries the frond index, so each of the nine angles keeps a separate
                // mesh.
                mesh=StagecraftMesh.Share("palm-frond-"+i,mesh);
                var blade=new GameObject("Frond",typeof(MeshFilter),typeof(MeshRenderer));blade.transform.SetParent(r,false);
                blade.GetComponent<MeshFilter>().sharedMesh=mesh;blade.GetComponent<MeshRenderer>().sharedMaterial=frond;
                blade.GetComponent<MeshRenderer>().shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.TwoSided;blade.isStatic=true;
            }
        }
        void Books(Transform parent,Vector3 start,int count)
        {
            var colors=new[]{new Color(.13f,.24f,.26f),new Color(.36f,.12f,.12f),new Color(.39f,.28f,.14f),new Color(.16f,.18f,.25f),new Color(.32f,.34f,.23f)};
            for(int i=0;i<count;i++)
            {
                // Heights follow i*7%5, which for i 0 to 4 gives 0,2,4,1,3, that is .37, .48, .59,
                // .425 and .535; p.y is half the height so every book stands on start.y, spaced
                // .245 apart.
                float h=.37f+(i*7%5)*.055f;Vector3 p=start+V(i*.245f,h*.5f,0);
                Detail(parent,"Book",p,V(.21f,h,.42f),Mat(colors[i%colors.Length]));
                // The foil sits .215 forward, just past the book's .21 half-depth, so it shows on
                // the front face.
                Detail(parent,"SpineFoil",p+V(0,h*.28f,.215f),V(.17f,.027f,.009f),Brass);
            }
        }
        public void ApplyStoryEventPlacement(string eventKey)
        {
            // Does nothing without a built scene or with an empty or whitespace key.
            if(_root==null||string.IsNullOrWhiteSpace(eventKey))return;
            // Every CaseDiscovery receives the event whatever the environment, and before any NPC
            // is moved.
            foreach(var discovery in _root.GetComponentsInChildren<CaseDiscovery>())discovery.ApplyStoryEvent(eventKey);
            // Keys not listed for the active environment move no NPC; only the yacht also forwards
            // events to manifest and laundry components.
            switch(ActiveEnvironmentKey)
            {
                case"yacht":
                    foreach(var manifest in _root.GetComponentsInChildren<TornManifestDiscovery>())
                        manifest.ApplyStoryEvent(eventKey);
                    foreach(var laundry in _root.GetComponentsInChildren<LaundryMachinePuzzle>())
                        laundry.ApplyStoryEvent(eventKey);
                    if(eventKey=="wanda_found_injured")
                    {
                        // Slot 33 is zero-based, so it matches the NPC with NpcId 34.
                        var npc=PlaceStoryNpc(33,V(-12,-6.89f,BEAM),eventKey);
                        if(npc!=null)
                        {
                            // The world rotation is reset before the rest pose is applied; the
                            // forward and up vectors given are perpendicular unit vectors, so
                            // LookRotation gets a well-defined orientation.
                            npc.transform.rotation=Quaternion.identity;
                            npc.SetInjuredRestPose(V(-.15f,.48f,0),Quaternion.LookRotation(V(.342f,.94f,0),V(-.94f,.342f,0)));
                        }
                    }
                    break;
                case"alpine_observatory":
                    if(eventKey=="whiteout_lockdown")
                        PlaceStoryNpc(2,V(-8,0,25),eventKey);
                    else if(eventKey=="server_room_fire")
                        PlaceStoryNpc(4,V(20,0,-3),eventKey);
                    else if(eventKey=="niko_murdered")
                    {
                        PlaceStoryNpc(3,V(51.5f,.1f,29),eventKey);
                        PlaceStoryNpc(1,V(48,.1f,25),eventKey);
                        PlaceStoryNpc(6,V(48,.1f,29),eventKey);
                    }
                    else if(eventKey=="dome_runaway")
                        PlaceStoryNpc(0,V(-7.8f,0,34.8f),eventKey);
                    else if(eventKey=="uplink_restored")
                        PlaceStoryNpc(5,V(11,0,SUN),eventKey);
                    break;
                case"art_deco_theatre":
                    if(eventKey=="ghost_light_blackout")
                        PlaceStoryNpc(21,V(4,.25f,20),eventKey);
                    else if(eventKey=="nell_attacked")
                        PlaceStoryNpc(5,V(29,0,17),eventKey);
                    else if(eventKey=="fly_rail_fire")
                    {
                        PlaceStoryNpc(21,V(-29,.25f,23),eventKey);
                        PlaceStoryNpc(7,V(-27,.25f,20),eventKey);
                    }
                    else if(eventKey=="chandelier_release")
                    {
                        PlaceStoryNpc(1,V(0,0,-43),eventKey);
                        PlaceStoryNpc(5,V(6,0,-45),eventKey);
                        PlaceStoryNpc(21,V(-4,0,-45),eventKey);
                        PlaceStoryNpc(29,V(-10,0,-47),eventKey);
                    }
                    else if(eventKey=="final_projection")
                    {
                        PlaceStoryNpc(9,V(0,0,-4),eventKey);
                        PlaceStoryNpc(0,V(-6,0,-4),eventKey);
                        PlaceStoryNpc(2,V(6,0,-4),eventKey);
                    }
                    break;
                case"desert_excavation":
                    if(eventKey=="oxygen_logger_recovered")
                        PlaceStoryNpc(3,V(7,0,34),eventKey);
                    else if(eventKey=="trench_attack")
                        PlaceStoryNpc(3,V(-27,0,20),eventKey);
                    else if(eventKey=="tablet_decrypted")
                        PlaceStoryNpc(7,V(-17,0,-30),eventKey);
                    else if(eventKey=="crate_xray_exposed")
                    {
                        PlaceStoryNpc(1,V(33,0,-7),eventKey);
                        PlaceStoryNpc(5,V(28,0,-7),eventKey);
                    }
                    else if(eventKey=="emergency_purge_started")
                    {
                        PlaceStoryNpc(0,V(4,0,BEAM),eventKey);
                        PlaceStoryNpc(3,V(-4,0,BEAM),eventKey);
                        PlaceStoryNpc(8,V(SS_X,0,31),eventKey);
                    }
                    break;
                case"sleeper_train":
                    if(eventKey=="service_panel_opened")
                        PlaceStoryNpc(4,V(3.2f,0,BEAM),eventKey);
                    else if(eventKey=="second_body_under_train")
                        PlaceStoryNpc(4,V(0,-1.2f,-83),eventKey);
                    else if(eventKey=="courier_case_opened")
                    {
                        PlaceStoryNpc(6,V(-2,0,-23),eventKey);
                        PlaceStoryNpc(1,V(-.3f,0,-18),eventKey);
                    }
                    else if(eventKey=="rear_car_uncoupling")
                        PlaceStoryNpc(1,V(0,0,-82),eventKey);
                    break;
                case"venetian_palazzo":
                    if(eventKey=="tidal_crypt_reopened")
                        PlaceStoryNpc(8,V(0,-6,26),eventKey);
                    else if(eventKey=="ferri_attacked_at_water_gate")
                    {
                        PlaceStoryNpc(6,V(25,-6,-33),eventKey);
                        PlaceStoryNpc(3,V(29,-6,-33),eventKey);
                    }
                    else if(eventKey=="art_lift_replayed")
                        PlaceStoryNpc(9,V(-18,0,26),eventKey);
                    else if(eventKey=="master_register_opened")
                    {
                        PlaceStoryNpc(0,V(20,0,27),eventKey);
                        PlaceStoryNpc(5,V(23,0,23),eventKey);
                    }
                    else if(eventKey=="rook_escape_attempt")
                    {
                        PlaceStoryNpc(5,V(27,-6,-34),eventKey);
                        PlaceStoryNpc(3,V(29,-6,-32),eventKey);
                    }
                    break;
            }
        }

        /// <summary>
        /// Slots are zero-based while NpcId is one-based, so slot 3 matches NpcId 4. The search
        /// includes inactive NPCs, the first match is moved one unit above the floor position and
        /// returned, and when none matches a warning is logged and null is returned.
        /// </summary>
        NPCController PlaceStoryNpc(int zeroBasedSlot,Vector3 floorPosition,string eventKey)
        {
            var npcs=_root.GetComponentsInChildren<NPCController>(true);
            for(int i=0;i<npcs.Length;i++)
            {
                var npc=npcs[i];if(npc.NpcId-1!=zeroBasedSlot)continue;
                // Placement sets the world position only; rotation is left as it was.
                npc.transform.position=floorPosition+Vector3.up;
                Debug.Log($"[Environment] Story event '{eventKey}' moved slot "+
                          $"{zeroBasedSlot} ({npc.NpcName}) to {floorPosition}.");
                return npc;
            }
            Debug.LogWarning($"[Environment] Story event '{eventKey}' could not find "+
                             $"NPC slot {zeroBasedSlot}; placement was skipped.");
            return null;
        }
        void FinishSunDeck(string key)
        {
            // Applies only to the yacht, and returns before changing anything if any of the five
            // deck models is missing, so the deck is never half-replaced.
            if(key!="yacht")return;
            var deckAssets=new[]{"DeckRecliningLounger","DeckHydroSpa","DeckRadarCanopy","DeckMarineBar","DeckPathLantern"};
            foreach(var asset in deckAssets)if(Resources.Load<GameObject>("Atelier/"+asset)==null)return;
            // This call checks its own three models and may skip on its own, while the rest of the
            // deck still goes ahead.
            FinishDeckMarineDetails();
            FinishDeckConversationAreas();
            // Four loungers at x -9, z 16 to 28 in steps of 4, and four stools at x -2 to 4 turned
            // 180 degrees.
            for(int i=0;i<4;i++)
            {
                AtelierModels.Place("DeckRecliningLounger",_root,"AureliaDeckLounger",V(-9,14.1f,16+i*4),0,null,null);
                foreach(var legacyName in new[]{"SunLounge_"+i,"SunLBack_"+i})
                {var legacyObject=_root.Find(legacyName);HideRenderers(legacyObject);foreach(var collider in legacyObject.GetComponents<Collider>())collider.enabled=false;}
                // The old stool blockout is hidden only if the new stool was placed, whereas the
                // old lounger blockout is hidden regardless.
                if(AtelierModels.Place("UpholsteredBarStool",_root,"AureliaDeckStool",V(-2+i*2,14.1f,32.5f),180,"Velvet",new Color(.23f,.43f,.4f))!=null)
                    foreach(var legacyName in new[]{"SunStool_"+i,"SunSLeg_"+i})
                    {var legacyObject=_root.Find(legacyName);HideRenderers(legacyObject);foreach(var collider in legacyObject.GetComponents<Collider>())collider.enabled=false;}
            }
            // Deactivated rather than hidden, which also removes its colliders and behaviours.
            foreach(Transform child in _root)if(child.name=="SunLoungerFrame")child.gameObject.SetActive(false);
            AtelierModels.Place("DeckHydroSpa",_root,"AureliaHydroSpa",V(-7,14.1f,8),0,null,null);
            HideRenderers(_root.Find("HT_Rim"));HideRenderers(_root.Find("HT_Inner"));
            // The spa keeps the old water renderer and only swaps its material, and only if the
            // fountain shader loads; the ripple origin is set to the water's world position.
            var original=_root.Find("HT_Water").GetComponent<Renderer>();var shader=Resources.Load<Shader>("Presentation/Shaders/FountainWater");
            if(shader!=null)
            {
                var spa=new Material(shader){name="AureliaSpaWater"};
                spa.SetVector("_RippleOrigin",original.transform.position);
                spa.SetColor("_BaseColor",new Color(.10f,.34f,.39f,.86f));
                original.sharedMaterial=spa;
            }
            AtelierModels.Place("DeckMarineBar",_root,"AureliaDeckBar",V(1,14.1f,34),0,null,null);
            HideRenderers(_root.Find("SunBar"));HideRenderers(_root.Find("SunBarBase"));
            
            var radar=AtelierModels.Place("DeckRadarCanopy",_root,"AureliaRadarCanopy",V(0,14.1f,37),0,null,null);
            foreach(var legacyName in new[]{"Radar_PostP","Radar_PostS","Radar_Bar","Radar_Dome"})
                HideRenderers(_root.Find(legacyName));
            // The loop value feeds the first coordinate of V, so the three downlights sit at -6, 0
            // and 6 along it under the canopy.
            foreach(float z in new float[]{-6,0,6})DeckPool(radar,"CanopyDownlight",V(z,3,-1.45f),1.4f,4.2f,100);
            for(int i=0;i<7;i++)RetireProp("SunBulb_"+i);
            RetireProp("Sun_L1");RetireProp("Sun_L2");
            // Six lanterns, each placed and handed straight to DeckPool together with its wash
            // light settings.
            foreach(var point in new[]{V(-11,14.1f,0),V(-11,14.1f,SS_X),V(-11,14.1f,24),V(11,14.1f,SS_X),V(11,14.1f,24),V(11,14.1f,36)})
                DeckPool(AtelierModels.Place("DeckPathLantern",_root,"AureliaDeckLantern",point,0,null,null),"DeckLanternWash",V(0,.67f,0),1.1f,1.5f,125);
        }
        void FinishDeckMarineDetails()
        {
            // Returns before any rail is touched if any of the three models is missing.
            foreach(var name in new[]{"DeckMarineGuard","DeckServiceTable","DeckTowelStation"})
                if(Resources.Load<GameObject>("Atelier/"+name)==null)return;
            foreach(var name in new[]{"SunG_P","SunG_S","SunG_Aft","SunG_Fwd","SunSG_West","SunSG_East","SunSG_Stern"})
            {
                var rail=_root.Find(name);var collider=rail.GetComponent<BoxCollider>();
                // World bounds come from the collider's centre in world space and its size scaled
                // by lossyScale.
                var bounds=new Bounds(rail.TransformPoint(collider.center),
                    Vector3.Scale(collider.size,rail.lossyScale));
                // When the x extent is the larger one, posts are spaced along x and placed
                // unrotated; otherwise they run along z and are turned 90 degrees.
                bool alongZ=bounds.size.x>bounds.size.z;var span=alongZ?bounds.size.x:bounds.size.z;
                // Posts are spaced at most 4 apart and centred in equal segments: a span of 10
                // gives 3 posts, step 3.33, centres at 1.67, 5 and 8.33 from the start, each
                // scaled to .83 in x.
                int posts=Mathf.CeilToInt(span/4f);float step=span/posts;
                for(int i=0;i<posts;i++)
                {
                    var p=bounds.center;p.y=bounds.min.y;
                    if(alongZ)p.x=bounds.min.x+step*(i+.5f);else p.z=bounds.min.z+step*(i+.5f);
                    var post=AtelierModels.Place("DeckMarineGuard",_root,"AureliaMarineGuard_"+name,p,alongZ?0:90,null,null);
                    post.localScale=new Vector3(step/4f,1,1);
                }
                // Both the rail and its matching name_Rail child of _root are hidden once the
                // posts stand in for them.
                HideRenderers(rail);HideRenderers(_root.Find(name+"_Rail"));
            }
            foreach(float z in new float[]{18,22,26})
                AtelierModels.Place("DeckServiceTable",_root,"AureliaDeckServiceTable",V(-9,14.1f,z),0,null,null);
            AtelierModels.Place("DeckTowelStation",_root,"AureliaDeckTowelStation",V(-3.65f,14.1f,8),0,null,null);
        }
    }
}
