/*
 * Produces a one-off portrait image of a witness. It copies the NPC's visible meshes, or those of
 * a temporary avatar built from name and role, onto an isolated stage far from the scene. A
 * private camera and lights render that stage once into a RenderTexture shown in a RawImage, and
 * then the stage is destroyed. Create wires up the image and data, and OnEnable starts the capture
 * a frame later. The texture then lives until destruction, or is dropped on disable if the capture
 * never finished.
 */
using MurderMystery.Core;
using MurderMystery.NPC;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    public sealed class NpcPortrait : MonoBehaviour
    {
        /// <summary>
        /// The copied meshes, the camera's culling mask and the lights all use this layer, so the
        /// render shows only the copies.
        /// </summary>
        const int PortraitLayer = 30;
        /// <summary>
        /// A counter shared by every portrait; each capture takes the next value to pick its stage
        /// height.
        /// </summary>
        static int _nextStage;

        NPCController _npc;
        string _characterName;
        string _role;
        RawImage _image;
        RenderTexture _texture;
        GameObject _stage;
        bool _ready;
        /// <summary>
        /// Meshes baked from skinned renderers are owned here and destroyed in ClearStage; shared
        /// MeshFilter meshes are only referenced.
        /// </summary>
        readonly System.Collections.Generic.List<Mesh> _bakedMeshes = new System.Collections.Generic.List<Mesh>();

        /// <summary>
        /// Builds a non-raycast RawImage under parent and attaches the portrait. Explicit name and
        /// role override the NPC's own values; with no NPC they come only from the arguments.
        /// </summary>
        public static RectTransform Create(Transform parent, NPCController npc, string characterName = null, string role = null)
        {
            var image = new GameObject("Portrait", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
            image.transform.SetParent(parent, false);
            image.raycastTarget = false;

            var portrait = image.gameObject.AddComponent<NpcPortrait>();
            portrait._image = image;
            portrait._npc = npc;
            portrait._characterName = characterName ?? npc?.NpcName;
            portrait._role = role ?? npc?.NpcRole;
            return image.rectTransform;
        }

        /// <summary>
        /// A server id match wins over any name match. Ids of zero or below skip the id pass, and
        /// names compare case-sensitively. Returns null when neither pass matches.
        /// </summary>
        public static NPCController FindWitness(int serverId, string characterName)
        {
            var npcs = FindObjectsByType<NPCController>(FindObjectsSortMode.None);
            foreach (var npc in npcs)
                if (serverId > 0 && npc.ServerNpcId == serverId)
                    return npc;
            foreach (var npc in npcs)
                if (string.Equals(npc.NpcName, characterName, System.StringComparison.Ordinal))
                    return npc;
            return null;
        }

        void OnEnable() =>
            StartCoroutine(Capture());

        System.Collections.IEnumerator Capture()
        {
            // Waiting a frame lets Create finish setting _image, _npc and the names, because
            // AddComponent on an active object runs OnEnable before those assignments.
            yield return null;
            // A portrait already captured is not redone when the object is re-enabled.
            if (_ready)
                yield break;

            // Stages are stacked 30 units apart above a distant point so that captures do not
            // overlap. The slot wraps at 1000: the 1001st capture reuses slot 1.
            int slot = ++_nextStage % 1000;
            _stage = new GameObject("WitnessPortraitStage");
            _stage.transform.position = new Vector3(10000,
                10000 + 30 * slot,
                10000);

            // Looks for the NPC's meshes under a child named Visual; without one, a temporary
            // avatar is built on the stage and used instead.
            var source = _npc != null ? _npc.transform.Find("Visual") : null;
            GameObject temporaryWitness = null;
            if (source == null)
            {
                temporaryWitness = new GameObject("PortraitWitness");
                temporaryWitness.transform.SetParent(_stage.transform, false);
                CharacterAvatarBuilder.Build(temporaryWitness.transform,
                    CastWardrobe.ForCharacter(_characterName, _role),
                    PortraitLayer, false, true);
                var witness = temporaryWitness.AddComponent<NPCController>();
                witness.Configure(0, _characterName, _role, Color.white);
                source = temporaryWitness.transform.Find("Visual");
            }

            // Copying needs the source intact, so the temporary witness is removed only
            // afterwards. It is deactivated first because Destroy completes later.
            float headTop = CopyAppearance(source);
            if (temporaryWitness != null)
            {
                temporaryWitness.SetActive(false);
                Destroy(temporaryWitness);
            }

            _texture = new RenderTexture(192, 192, 24, RenderTextureFormat.ARGB32);
            _texture.name = "WitnessPortrait";
            _texture.antiAliasing = 1;
            _texture.filterMode = FilterMode.Bilinear;
            _texture.Create();
            _image.texture = _texture;

            var cameraObject = new GameObject("WitnessPortraitCamera");
            var camera = cameraObject.AddComponent<Camera>();
            cameraObject.transform.SetParent(_stage.transform, false);
            // The distance makes the vertical field of view exactly span the framed height. With
            // the minimum head top of 1.216, framedHeight is 1.28 and distance = 1.28 / (2·tan
            // 12.5°) ≈ 2.89.
            float fieldOfView = 25f * Mathf.Deg2Rad;
            float framedHeight = headTop + 0.064f;
            float centre = framedHeight * 0.5f;
            float distance = framedHeight / (2f * Mathf.Tan(fieldOfView * 0.5f));
            cameraObject.transform.localPosition = new Vector3(0, centre, distance);
            // The camera sits on +z, level with the middle of the framed height, looking back at
            // the stage's vertical axis.
            cameraObject.transform.LookAt(_stage.transform.TransformPoint(
                new Vector3(0, centre, 0)));
            // Disabled so it draws only through the single explicit Render call below.
            camera.enabled = false;
            camera.targetTexture = _texture;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = ArtDecoTheme.Ink;
            camera.fieldOfView = 25f;
            camera.aspect = 1f;
            camera.nearClipPlane = 0.1f;
            camera.farClipPlane = 10f;
            camera.cullingMask = 1 << PortraitLayer;

            AddLight(new Vector3(-1.7f, 2.3f, 2.6f), new Color(1f, 0.94f, 0.86f), 12f);
            AddLight(new Vector3(1.9f, 1f, 2.2f), new Color(0.88f, 0.91f, 1f), 4f);
            // One render followed by detaching the target leaves a static image in the texture,
            // after which the stage is no longer needed.
            camera.Render();
            camera.targetTexture = null;

            _ready = true;
            ClearStage();
        }

        /// <summary>
        /// Copies each enabled, mesh-bearing renderer under source onto the stage, keeping its pose
        /// relative to source. Returns the highest point of the non-skinned copies plus 0.06, never
        /// lower than 1.216.
        /// </summary>
        float CopyAppearance(Transform source)
        {
            float headTop = 1.216f;
            // Renderers found only in lower LOD levels of groups under source's parent are
            // skipped, so parts are copied at full detail once; a renderer that is also in LOD 0
            // is kept.
            var supportRenderers = new System.Collections.Generic.HashSet<Renderer>();
            foreach (var group in source.parent.GetComponentsInChildren<LODGroup>())
            {
                var levels = group.GetLODs();
                for (int i = 1; i < levels.Length; i++)
                    foreach (var renderer in levels[i].renderers)
                        supportRenderers.Add(renderer);

                if (levels.Length > 0)
                    foreach (var renderer in levels[0].renderers)
                        supportRenderers.Remove(renderer);
            }

            foreach (var renderer in source.GetComponentsInChildren<Renderer>())
            {
                if (!renderer.enabled || supportRenderers.Contains(renderer))
                    continue;

                Mesh mesh = null;
                if (renderer is SkinnedMeshRenderer skinned)
                {
                    mesh = new Mesh { name = "WitnessPortraitSkin" };
                    // Baking captures the skinned mesh in its current pose.
                    skinned.BakeMesh(mesh, true);
                    _bakedMeshes.Add(mesh);
                }
                else if (renderer.TryGetComponent(out MeshFilter meshFilter))
                {
                    mesh = meshFilter.sharedMesh;
                }
                if (mesh == null)
                    continue;

                var copy = new GameObject(renderer.name, typeof(MeshFilter), typeof(MeshRenderer))
                {
                    layer = PortraitLayer
                };
                copy.transform.SetParent(_stage.transform, false);
                // The renderer's transform expressed in source's local space, so each copy keeps
                // its offset from the character root wherever the NPC stands.
                var local = source.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
                copy.transform.localPosition = local.GetColumn(3);
                copy.transform.localRotation = local.rotation;
                copy.transform.localScale = local.lossyScale;
                var bounds = mesh.bounds;
                // The top of the transformed bounding box is the centre's y plus each extent
                // weighted by the absolute y row of the matrix, giving the maximum y after
                // rotation and scale.
                float top = local.MultiplyPoint3x4(bounds.center).y
                    + Mathf.Abs(local.m10) * bounds.extents.x
                    + Mathf.Abs(local.m11) * bounds.extents.y
                    + Mathf.Abs(local.m12) * bounds.extents.z;
                // Skinned copies are drawn but do not raise the framing height.
                if (renderer is not SkinnedMeshRenderer)
                    headTop = Mathf.Max(headTop, top + 0.06f);

                copy.GetComponent<MeshFilter>().sharedMesh = mesh;
                var target = copy.GetComponent<MeshRenderer>();
                target.sharedMaterials = renderer.sharedMaterials;
                // Copying the property block carries per-renderer overrides that the shared
                // materials alone do not hold.
                var block = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(block);
                target.SetPropertyBlock(block);
                target.shadowCastingMode = ShadowCastingMode.Off;
            }
            return headTop;
        }

        void AddLight(Vector3 position, Color color, float intensity)
        {
            var lightObject = new GameObject("PortraitLight");
            var light = lightObject.AddComponent<Light>();
            lightObject.transform.SetParent(_stage.transform, false);
            lightObject.transform.localPosition = position;
            light.type = LightType.Point;
            light.color = color;
            light.intensity = intensity;
            light.range = 6f;
            // Limited to the portrait layer. A range of 6 reaches the character from offsets of
            // about 3 to 4 units but falls well short of the 30-unit gap between stages.
            light.cullingMask = 1 << PortraitLayer;
        }

        void ClearStage()
        {
            if (_stage != null)
            {
                // Deactivating hides the stage at once, since Destroy takes effect only at the end
                // of the frame.
                _stage.SetActive(false);
                Destroy(_stage);
                _stage = null;
            }
            // Baked meshes are assets, not stage children, so they are destroyed separately.
            foreach (var mesh in _bakedMeshes)
                Destroy(mesh);
            _bakedMeshes.Clear();
        }

        void OnDisable()
        {
            StopAllCoroutines();
            ClearStage();
            // An interrupted capture leaves no usable image, so its texture is freed. A finished
            // texture is kept for re-enabling, since Capture skips work once _ready is set.
            if (!_ready)
                ClearTexture();
        }

        void ClearTexture()
        {
            if (_image != null)
                _image.texture = null;
            if (_texture == null)
                return;
            // Release frees the GPU memory before the texture object itself is destroyed.
            _texture.Release();
            Destroy(_texture);
            _texture = null;
        }

        void OnDestroy()
        {
            ClearStage();
            ClearTexture();
        }
    }
}
