/*
 * Gives a skinned mascot body a second, lower-detail renderer and switches between the two with an
 * LODGroup on this object. Configure creates the distance renderer once, as a sibling of the near
 * one with the same local transform and layer. On every call it then refreshes that renderer's
 * mesh, materials, skeleton, bounds and shadow settings from the near renderer. It also copies the
 * near renderer's current property block, so later changes to that block are not carried over
 * until Configure runs again.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace MurderMystery.Core
{
    public sealed class MascotBodyDetail : MonoBehaviour
    {
        SkinnedMeshRenderer _distance;
        LODGroup _group;

        public SkinnedMeshRenderer DistanceBody => _distance;

        public void Configure(SkinnedMeshRenderer near, Mesh mesh)
        {
            if (_distance == null)
            {
                var go = new GameObject("MeshyMascotDistanceBody");
                go.layer = near.gameObject.layer;
                go.transform.SetParent(near.transform.parent, false);
                go.transform.SetLocalPositionAndRotation(near.transform.localPosition, near.transform.localRotation);
                go.transform.localScale = near.transform.localScale;
                _distance = go.AddComponent<SkinnedMeshRenderer>();
            }
            _distance.sharedMesh = mesh;
            _distance.sharedMaterials = near.sharedMaterials;
            _distance.bones = near.bones;
            _distance.rootBone = near.rootBone;
            _distance.localBounds = near.localBounds;
            _distance.updateWhenOffscreen = near.updateWhenOffscreen;
            _distance.quality = near.quality;
            _distance.shadowCastingMode = near.shadowCastingMode;
            _distance.receiveShadows = near.receiveShadows;
            var properties = new MaterialPropertyBlock();
            near.GetPropertyBlock(properties);
            _distance.SetPropertyBlock(properties);
            _group ??= gameObject.AddComponent<LODGroup>();
            // The near body shows while the object fills at least 22% of screen height and the
            // distance body down to 0.1%; below that neither renders. Both heights are measured
            // against the 2-unit size set below.
            _group.SetLODs(new LOD[]
            {
                new LOD(0.22f, new Renderer[] { near }),
                new LOD(0.001f, new Renderer[] { _distance }),
            });
            _group.localReferencePoint = Vector3.zero;
            _group.size = 2f;
        }
    }
}
