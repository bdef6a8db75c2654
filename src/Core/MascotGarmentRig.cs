/*
 * Dresses a rigged mascot for a player profile by trimming its skinned body and attaching
 * generated portrait and garment meshes to its bones. The first Apply records each bone's rest
 * pose relative to the root, plus the body renderer, its original mesh and its shirt and pants
 * colors. Later calls reuse that state, destroy the pieces added last time and rebuild from the
 * original mesh. SilhouetteIndex 1 selects the feminine outfit: a mask-trimmed body, mittens, a
 * blouse and a pleated skirt, with the mascot's own shirt and hands hidden. ApplyUniformCore
 * relies on the body found by Apply.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    public sealed class MascotGarmentRig : MonoBehaviour
    {
        readonly List<Transform> _pieces = new(); SkinnedMeshRenderer _body;
        Mesh _source; readonly Dictionary<string,Matrix4x4> _rest = new();
        Color _shirt, _lower; bool _initialized;
        // Keyed by the raw body mesh and whether the feminine garment is intended for it.
        static readonly Dictionary<(Mesh,bool),Mesh> TailoredBodies = new();
        public void Apply(PlayerCharacterProfile profile, int layer)
        {
            // Each rest matrix maps root-local space into the bone's local space at capture time.
            // Only the first transform with a given name is kept, and the root itself is included.
            if(!_initialized){foreach(var bone in GetComponentsInChildren<Transform>())if(!_rest.ContainsKey(bone.name))_rest[bone.name]=bone.worldToLocalMatrix*transform.localToWorldMatrix;
                _body=GetComponentInChildren<SkinnedMeshRenderer>();_source=_body==null?null:_body.sharedMesh;var currentProperties=new MaterialPropertyBlock();
                if(_body!=null)_body.GetPropertyBlock(currentProperties);
                // The profile value is a fallback, not an authored color.
                _shirt=_body==null?profile.OutfitColor:currentProperties.GetColor("_ShirtColor");
                _lower=_body==null?profile.TrouserColor:currentProperties.GetColor("_PantsColor");
                _initialized=true;}
            // Pieces are hidden before they are destroyed because Destroy only takes effect at the
            // end of the frame. Edit mode uses DestroyImmediate instead.
            foreach(var piece in _pieces)
            {
                if(piece!=null)
                {
                    piece.gameObject.SetActive(false);
                    if(Application.isPlaying)Destroy(piece.gameObject);
                    else DestroyImmediate(piece.gameObject);
                }
            }
            _pieces.Clear();
            // Restoring the original mesh first makes each call start untailored, so TailoredBody
            // bakes vertices that line up with the source UVs. The feminine outfit forces a fixed
            // dark pants color.
            if(_body!=null){_body.sharedMesh=_source;var saved=new MaterialPropertyBlock();_body.GetPropertyBlock(saved);saved.SetColor("_PantsColor",profile.SilhouetteIndex==1?new Color(.11f,.095f,.087f):_lower);_body.SetPropertyBlock(saved);}
            // Renderers are matched by name prefix. Shoes and head parts are always hidden, while
            // shirt, collar, sleeves, waist and hands are hidden only for SilhouetteIndex 1.
            foreach(var renderer in GetComponentsInChildren<MeshRenderer>())
            {
                if(renderer.name.StartsWith("MascotShoe"))renderer.enabled=false;
                if(renderer.name.StartsWith("MascotHand"))renderer.enabled=profile.SilhouetteIndex!=1;
                // The old head, eye and ear meshes are replaced by the portrait pieces below.
                if(renderer.name.StartsWith("MascotHead")||renderer.name.StartsWith("MascotEye")||renderer.name.StartsWith("MascotEar"))renderer.enabled=false;
                if(renderer.name.StartsWith("MascotShirt")||renderer.name.StartsWith("ShirtCollar")||renderer.name.StartsWith("MascotSleeve")||renderer.name.StartsWith("MascotWaist"))renderer.enabled=profile.SilhouetteIndex!=1;
            }
            if(_body!=null)
            {
                // The trimmed body replaces the original mesh. When the material has no _ColorMask
                // texture, the original mesh is kept.
                _body.sharedMesh=TailoredBody(profile.SilhouetteIndex==1);
                // A lower-detail distance body is used where one is available.
                var distance=Resources.Load<Mesh>(profile.SilhouetteIndex==1?"Mascot/MascotDistanceFeminine":"Mascot/MascotDistanceOriginal");
                if(distance!=null){var detail=GetComponent<MascotBodyDetail>();if(detail==null)detail=gameObject.AddComponent<MascotBodyDetail>();detail.Configure(_body,distance);}
            }
            var blouseWhite=new Color(.94f,.88f,.73f);var skirtShadow=Color.Lerp(_lower,Color.black,.18f);
            var brass=new Color(.68f,.48f,.22f);
            // Bone lookups fall back along a chain. For example, a rig without Spine2 uses Spine1,
            // then Spine, then the root.
            var torso=Bone("Spine2")??Bone("Spine1")??Bone("Spine")??transform;var hips=Bone("Hips")??transform;
            var skin=new Color(0.92f,0.74f,0.6f);
            var head=Bone("Head")??torso;
            // The head ellipsoid's centre (y 0.578) and radii (0.413, 0.382, 0.375) are the same
            // figures EyePatch uses to project the eyes onto its surface.
            Add("PortraitHead",MascotWardrobe.Ellipsoid("portrait-head",new Vector3(0,.578f,0),new Vector3(.413f,.382f,.375f)),skin,head,layer);
            foreach(var side in new[]{-1,1})
            {
                Add("PortraitEye"+side,EyePatch(side),new Color(.035f,.025f,.018f),head,layer);
                Add("PortraitEar"+side,MascotWardrobe.Ellipsoid("portrait-ear"+side,new Vector3(side*.403f,.49f,0),new Vector3(.026f,.05f,.032f)),skin,head,layer);
                // The feminine outfit replaces the mascot hands with mittens.
                if(profile.SilhouetteIndex==1)
                {
                    var hand=Bone(side<0?"LeftHand":"RightHand")??Bone(side<0?"LeftArm":"RightArm")??torso;
                    Add("Mitten"+side,MascotWardrobe.Ellipsoid("mitten"+side,new Vector3(side*.43f,-.425f,.006f),new Vector3(.095f,.118f,.093f)),skin,hand,layer);
                    Add("MittenThumb"+side,MascotWardrobe.Ellipsoid("mitten-thumb"+side,new Vector3(side*.355f,-.44f,.056f),new Vector3(.038f,.052f,.04f)),skin,hand,layer);
                }
                Add("RoundedShoe"+side,Shoe(side),new Color(.075f,.048f,.029f),Bone(side<0?"LeftFoot":"RightFoot")??hips,layer);
            }
            Add("PortraitNeck",MascotWardrobe.Ellipsoid("blouse-neck",new Vector3(0,.22f,-.008f),new Vector3(.132f,.15f,.128f)),skin,torso,layer);
            // Every outfit gets the head, eyes, ears, shoes and neck. Only SilhouetteIndex 1 goes
            // on to the blouse and skirt.
            if(profile.SilhouetteIndex!=1)return;
            Add("Blouse",Rings("blouse",new[]{new Vector3(.300f,-.345f,.225f),new Vector3(.307f,-.28f,.23f),new Vector3(.326f,-.08f,.245f),new Vector3(.323f,.075f,.23f),new Vector3(.280f,.185f,.19f),new Vector3(.170f,.235f,.14f)}),_shirt,torso,layer);
            for(var side=-1;side<=1;side+=2)
            {
                // Two small lapel pieces leave the front of the neck open.
                Add("BlouseCollar"+side,MascotWardrobe.Ellipsoid("collar"+side,new Vector3(side*.1f,.154f,.214f),new Vector3(.106f,.067f,.033f)),blouseWhite,torso,layer);
                var armBone=Bone(side<0?"LeftArm":"RightArm")??torso;
                Add("BlouseSleeve"+side,MascotWardrobe.Ellipsoid("blouse-sleeve"+side,new Vector3(side*.365f,-.063f,0),new Vector3(.148f,.244f,.19f)),_shirt,armBone,layer);
                Add("BlouseCuff"+side,MascotWardrobe.Ellipsoid("blouse-cuff"+side,new Vector3(side*.405f,-.315f,.006f),new Vector3(.122f,.065f,.166f)),blouseWhite,armBone,layer);
            }
            // Three buttons run down the blouse front, 0.11 apart, at y 0.035, -0.075 and -0.185.
            for(var button=0;button<3;button++)Add("BlouseButton"+button,MascotWardrobe.Ellipsoid("blouse-button"+button,new Vector3(0,.035f-button*.11f,.251f),new Vector3(.018f,.019f,.011f)),brass,torso,layer);
            // The skirt profile flares from the waist out to the hem and then turns back inward
            // and up, giving the hem a visible thickness.
            Add("PleatedSkirt",Rings("pleated-skirt",new[]{new Vector3(.300f,-.295f,.230f),new Vector3(.340f,-.390f,.260f),new Vector3(.430f,-.580f,.345f),new Vector3(.500f,-.755f,.390f),new Vector3(.496f,-.782f,.388f),new Vector3(.476f,-.784f,.368f),new Vector3(.469f,-.754f,.362f)},true),_lower,hips,layer);
            Add("SkirtWaistband",Rings("skirt-waistband",new[]{new Vector3(.302f,-.282f,.234f),new Vector3(.318f,-.342f,.248f)}),skirtShadow,hips,layer);
            Add("SkirtHem",Rings("skirt-hem",new[]{new Vector3(.496f,-.739f,.388f),new Vector3(.502f,-.76f,.393f)},true),Color.Lerp(_lower,blouseWhite,.2f),hips,layer);
        }
        /// <summary>
        /// Swaps the body, and any distance body, for one shared empty mesh, so the skin renders
        /// nothing while the renderer and bones stay in place. It does nothing until Apply has
        /// found a body. A later Apply restores the original or trimmed mesh.
        /// </summary>
        public void ApplyUniformCore()
        {
            if(_body==null)return;
            if(_uniformCore==null)
            {
                _uniformCore=new Mesh { name="NpcUniformRigOnly", hideFlags=HideFlags.HideAndDontSave };
            }
            _body.sharedMesh=_uniformCore;
            var distance=GetComponent<MascotBodyDetail>()?.DistanceBody;
            if(distance!=null)distance.sharedMesh=_uniformCore;
            // Hide the mascot shirt, collar, sleeves, waist and hands for that role.
            foreach(var renderer in GetComponentsInChildren<MeshRenderer>())
                if(renderer.name.StartsWith("MascotShirt")||renderer.name.StartsWith("ShirtCollar")||renderer.name.StartsWith("MascotSleeve")||renderer.name.StartsWith("MascotWaist")||renderer.name.StartsWith("MascotHand"))renderer.enabled=false;
        }

        static Mesh _uniformCore;
        /// <summary>
        /// The shared core boot is instantiated before it is offset, so each side moves its own
        /// copy: x by ±0.205 and z forward by 0.038. The near-zero radius of the first and last
        /// rings closes the sole and the top.
        /// </summary>
        static Mesh Shoe(int side)=>MascotWardrobe.Cached("leather-shoe"+side,()=>{var shoe=Object.Instantiate(
            // An independent boot placed below the ankle.
            Rings("leather-shoe-core",new[]{new Vector3(.001f,-1,.001f),
                new Vector3(.135f,-1,.178f),new Vector3(.151f,-.975f,.195f),
                new Vector3(.151f,-.948f,.195f),new Vector3(.142f,-.860f,.183f),
                new Vector3(.082f,-.813f,.110f),new Vector3(.001f,-.805f,.001f)}));
            var vertices=shoe.vertices;for(var v=0;v<vertices.Length;v++)vertices[v]+=new Vector3(side*.205f,0,.038f);
            shoe.vertices=vertices;shoe.RecalculateBounds();return shoe;
        });

        static Mesh EyePatch(int side)=>MascotWardrobe.Cached("portrait-eye-surface"+side,()=>{
            var vertices=new List<Vector3>();var triangles=new List<int>();
            // Builds a disc of 9 rings of 49 points each around the eye centre. Ring 0 collapses
            // to the centre and ring 8 reaches the 0.045 by 0.060 ellipse.
            const int latSegments=8,lonSegments=48,stride=lonSegments+1;
            for(var lat=0;lat<=latSegments;lat++)for(var lon=0;lon<=lonSegments;lon++)
            {
                var angle=lon*Mathf.PI*2f/lonSegments;var ring=lat/(float)latSegments;
                var x=side*.164f+Mathf.Cos(angle)*.045f*ring;
                var y=.506f+Mathf.Sin(angle)*.060f*ring;
                // Depth is projected onto the head ellipsoid and lifted by 0.002 so the patch sits
                // just in front of it. For example, the centre (0.164, 0.506) gets z =
                // 0.375·sqrt(1 − 0.158 − 0.036) + 0.002 ≈ 0.339. Max(0, …) clamps points outside
                // the ellipsoid outline to z = 0.002.
                var z=.375f*Mathf.Sqrt(Mathf.Max(0,1-x*x/(.413f*.413f)-(y-.578f)*(y-.578f)/(.382f*.382f)))+.002f;
                vertices.Add(new Vector3(x,y,z));
            }
            for(var lat=0;lat<latSegments;lat++)for(var lon=0;lon<lonSegments;lon++)
            {
                var a=lat*stride+lon;var b=a+1;var c=a+stride;var d=c+1;
                triangles.AddRange(new[]{a,c,b,b,c,d});
            }
            var mesh=new Mesh();mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);
            mesh.RecalculateNormals();mesh.RecalculateBounds();return mesh;
        });


        /// <summary>
        /// Searches the root and all its descendants in order and returns the first name match, or
        /// null; callers then use a fallback bone.
        /// </summary>
        Transform Bone(string name)
        {
            foreach(var bone in GetComponentsInChildren<Transform>())
                if(bone.name==name)return bone;
            return null;
        }

        void Add(string name, Mesh mesh, Color color, Transform bone, int layer)
        {
            var piece=MascotWardrobe.Part(transform,name,mesh,color,layer);
            // Preserve the garment's crafted relationship to the source rig.
            AttachToRest(piece,bone);
            _pieces.Add(piece);
        }


        /// <summary>
        /// Places the piece on the bone where it would sit in the captured rest pose, whatever pose
        /// the bone is in now. The chain runs from piece local to world, then to root local, then
        /// to the bone's rest-local space. A bone missing from the rest table is attached with its
        /// current world placement kept.
        /// </summary>
        public void AttachToRest(Transform piece, Transform bone)
        {
            if(!_rest.TryGetValue(bone.name,out var restToRoot)){piece.SetParent(bone,true);return;}
            var localToBone=restToRoot*transform.worldToLocalMatrix*piece.localToWorldMatrix;
            piece.SetParent(bone,false);
            piece.localPosition=localToBone.GetColumn(3);
            piece.localRotation=localToBone.rotation;
            piece.localScale=localToBone.lossyScale;
        }


        Mesh TailoredBody(bool feminine)
        {
            // The null check also rejects a cached mesh that Unity has destroyed, which is then
            // rebuilt.
            if(TailoredBodies.TryGetValue((_source,feminine),out var cached)&&cached!=null)return cached;
            var source=_body.sharedMaterial.GetTexture("_ColorMask");
            if(source==null)return _source;
            // The mask is blitted into a 1024×1024 linear render target and read back, so its
            // pixels can be sampled on the CPU from the readable copy.
            var temporary=RenderTexture.GetTemporary(1024,1024,0,RenderTextureFormat.ARGB32,RenderTextureReadWrite.Linear);
            var previous=RenderTexture.active;var readback=new Texture2D(1024,1024,TextureFormat.RGBA32,false,true);
            var baked=new Mesh { indexFormat=UnityEngine.Rendering.IndexFormat.UInt32 };
            try
            {
                Graphics.Blit(source,temporary);RenderTexture.active=temporary;
                readback.ReadPixels(new Rect(0,0,1024,1024),0,0);readback.Apply(false);
                // Baking with scale gives the current posed vertices. Index v in the baked mesh
                // and in the source UVs refers to the same vertex.
                _body.BakeMesh(baked,true);
                var liveVertices=baked.vertices;var uvs=_source.uv;var delete=new bool[uvs.Length];
                for(var v=0;v<uvs.Length;v++)
                {
                    // The mask is sampled bilinearly at each source UV.
                    var color=readback.GetPixelBilinear(uvs[v].x,uvs[v].y);
                    var localVertex=transform.InverseTransformPoint(_body.transform.TransformPoint(liveVertices[v]));
                    // For example, a feminine vertex at x 0.4, y -0.5 with mask red 0.1 and green
                    // 0.1 is not bare, but it falls in the hip band and is deleted. Any vertex
                    // below y -0.875 is deleted for both outfits.
                    bool bare=feminine
                        ?(color.r>.38f||(color.g>.38f&&localVertex.y>-.785f)||localVertex.y>.1f)
                        :(localVertex.y>.36f||(localVertex.y>.1f&&color.r<.38f));
                    // Feminine outfits also drop the hip band covered by the skirt.
                    bool patch=feminine&&localVertex.y<-.305f&&localVertex.y>-.65f&&Mathf.Abs(localVertex.x)>.32f;
                    delete[v]=bare||localVertex.y<-.875f||patch;
                }
                var tailored=Object.Instantiate(_source);
                tailored.name=feminine?"Mascot_FeminineTailoredCore":"Mascot_OriginalPolishedCore";
                tailored.hideFlags=HideFlags.HideAndDontSave;
                for(var sub=0;sub<_source.subMeshCount;sub++)
                {
                    var input=_source.GetTriangles(sub);var output=new List<int>(input.Length);
                    // A triangle survives only when none of its three vertices is marked. The
                    // vertices themselves stay in the mesh, so all indices remain valid.
                    for(int t=0;t<input.Length;t+=3)if(!delete[input[t]]&&!delete[input[t+1]]&&!delete[input[t+2]])
                    {
                        output.Add(input[t]);output.Add(input[t+1]);output.Add(input[t+2]);
                    }
                    // Bounds are not recalculated, so the trimmed mesh keeps the source bounds
                    // copied by Instantiate.
                    tailored.SetTriangles(output,sub,false);
                }
                TailoredBodies[(_source,feminine)]=tailored;
                return tailored;
            }
            finally
            {
                // Runs on success and on failure. It restores the previously active render target
                // and frees the temporary texture and baked mesh.
                RenderTexture.active=previous;RenderTexture.ReleaseTemporary(temporary);
                if(Application.isPlaying){Destroy(readback);Destroy(baked);}
                else {DestroyImmediate(readback);DestroyImmediate(baked);}
            }
        }

        /// <summary>
        /// Sweeps each (x radius, y, z radius) entry into a 97-vertex ellipse around the Y axis,
        /// with the last vertex duplicating the first at the seam. Consecutive rings are joined
        /// with quads. At least two rings are needed, because rings[1] and a division by Length − 1
        /// are used.
        /// </summary>
        static Mesh Rings(string key,Vector3[] rings,bool pleats=false)=>MascotWardrobe.Cached(key,()=>
        {
            var vertices=new List<Vector3>();var uv=new List<Vector2>();var triangles=new List<int>();
            for(var ring=0;ring<rings.Length;ring++)
            {
                for(var i=0;i<=96;i++)
                {
                    var angle=Mathf.PI*2*i/96;
                    // Pleated meshes get 12 ripples of up to 0.007, faded in by height: none at y
                    // -0.300 and full depth at y -0.760 and below.
                    var rippleDepth=pleats?Mathf.Cos(angle*12f)*.007f*Mathf.InverseLerp(-.300f,-.760f,rings[ring].y):0;
                    vertices.Add(new Vector3(Mathf.Sin(angle)*(rings[ring].x+rippleDepth),rings[ring].y,Mathf.Cos(angle)*(rings[ring].z+rippleDepth)));
                    uv.Add(new Vector2(i/96f,ring/(rings.Length-1f)));
                }
            }
            // Reversing the winding when the second ring lies below the first keeps faces oriented
            // the same way, whichever direction the profile is listed in.
            var flip=rings[1].y<rings[0].y;
            for(var ring=0;ring<rings.Length-1;ring++)for(var i=0;i<96;i++)
            {
                int a=ring*97+i,b=a+1,c=a+97,d=c+1;
                triangles.AddRange(flip?new[]{a,c,b,b,c,d}:new[]{a,b,c,b,d,c});
            }
            var mesh=new Mesh();mesh.SetVertices(vertices);mesh.SetUVs(0,uv);mesh.SetTriangles(triangles,0);
            mesh.RecalculateNormals();mesh.RecalculateBounds();
            // Give each ring's seam duplicates one averaged normal.
            var normals=mesh.normals;
            for(var ring=0;ring<rings.Length;ring++)
            {
                var start=ring*97;var end=start+96;
                // Vertices 0 and 96 of a ring share a position but get separately computed
                // normals. Without this averaging, a shading seam would show where the ring
                // closes.
                normals[start]=normals[end]=(normals[start]+normals[end]).normalized;
            }
            mesh.normals=normals;
            return mesh;
        });
    }
}
