/*
 * Renders a planar reflection of the main camera into a render texture that the mirror's own
 * material samples. Awake builds that material and a disabled child camera. LateUpdate runs a
 * series of cheap checks before calling RenderReflection: the time throttle, which side of the
 * glass the viewer is on, distance, frustum, and walls passed in through SetOpaqueOccluders.
 * RenderReflection mirrors the main camera across the glass plane, clips with an oblique near
 * plane, crops to the glass, and submits a single-camera render request. The texture, material and
 * the reused plane and corner buffers are shared state kept across frames.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MurderMystery.Core
{
    // Planar reflection is throttled to 30 renders per second, and the camera is
    // rendered only while the mirror glass is inside the main camera's frustum.
    [DefaultExecutionOrder(1000)]
    public sealed class RoomMirror : MonoBehaviour
    {
        /// <summary>
        /// Stays null if Awake finds no shader, which is why LateUpdate checks it before doing any
        /// work.
        /// </summary>
        private Camera _reflection;
        private Renderer _surface;
        private RenderTexture _texture;
        private Material _material;
        /// <summary>
        /// Reused every frame so the frustum test allocates nothing.
        /// </summary>
        private readonly Plane[] _planes = new Plane[6];
        /// <summary>
        /// Compared against unscaled time, so the throttle keeps working while Time.timeScale is
        /// zero.
        /// </summary>
        private float _nextRender;
        /// <summary>
        /// Starts empty, so the occlusion test returns false until SetOpaqueOccluders is called.
        /// </summary>
        private BoxCollider[] _opaqueOccluders = System.Array.Empty<BoxCollider>();
        /// <summary>
        /// Scratch buffer filled by IsCoveredByOpaqueStructure on each call.
        /// </summary>
        private readonly Vector3[] _glassCorners = new Vector3[4];
        /// <summary>
        /// Counts submitted render requests only; frames skipped by any check leave it unchanged.
        /// </summary>
        public int RenderCount {get; private set;}
        public RenderTexture ReflectionTexture => _texture;

        /// <summary>
        /// When the shader is missing, the component disables itself before creating a material or
        /// camera, so OnDestroy has nothing to release.
        /// </summary>
        private void Awake()
        {
            _surface = GetComponent<Renderer>();
            var shader = Resources.Load<Shader>("Presentation/Shaders/RoomMirror");
            if (shader == null) {enabled = false; return;}
            _material = new Material(shader) {name = "Silvered room mirror"};
            _surface.sharedMaterial = _material;
            _surface.shadowCastingMode = ShadowCastingMode.Off;
            _surface.receiveShadows = false;
            var rig = new GameObject("MirrorReflectionCamera");
            rig.transform.SetParent(transform, false);
            _reflection = rig.AddComponent<Camera>();
            // Kept disabled so the camera renders only through the explicit request in
            // RenderReflection.
            _reflection.enabled = false;
            var data = _reflection.GetUniversalAdditionalCameraData();
            data.SetRenderer(1);
            data.renderPostProcessing = false;
            data.renderShadows = true;
            data.requiresColorOption = CameraOverrideOption.Off;
            data.requiresDepthOption = CameraOverrideOption.Off;
        }

        private void LateUpdate()
        {
            var source = Camera.main;
            if (source == null || _reflection == null || Time.unscaledTime < _nextRender) return;
            // The reflecting side faces local minus-forward, so a viewer 2 units out along that
            // side gives a dot of 2 and passes; anything within 0.05 of the plane, behind it, or
            // more than 24 units away is skipped.
            var normal = -transform.forward;
            if (Vector3.Dot(source.transform.position - transform.position, normal) <= 0.05f ||
                Vector3.Distance(source.transform.position, transform.position) > 24f) return;
            GeometryUtility.CalculateFrustumPlanes(source, _planes);
            if (!GeometryUtility.TestPlanesAABB(_planes, _surface.bounds)) return;
            if (IsCoveredByOpaqueStructure(source.transform.position)) return;
            RenderReflection(source, normal);
            // Set only after a real render, so frames skipped by a failed check do not delay the
            // next render.
            _nextRender = Time.unscaledTime + 1f / 30f;
        }

        public void SetOpaqueOccluders(params BoxCollider[] occluders)
        {
            // A null argument resets to empty; otherwise the caller's array itself is kept, so
            // later edits to its elements take effect.
            _opaqueOccluders = occluders ?? System.Array.Empty<BoxCollider>();
        }

        // If a single wall hides all glass corners from the eye, rendering is skipped.
        private bool IsCoveredByOpaqueStructure(Vector3 eye)
        {
            if (_opaqueOccluders.Length == 0) return false;
            // Fills corners of the local unit quad at ±0.5 in x and y with z 0, in the order
            // (-1,-1), (-1,1), (1,-1), (1,1).
            int index = 0;
            for (int side = -1; side <= 1; side += 2)
                for (int vertical = -1; vertical <= 1; vertical += 2)
                    _glassCorners[index++] = transform.TransformPoint(new Vector3(side * .5f, vertical * .5f, 0f));
            foreach (var wall in _opaqueOccluders)
            {
                // Colliders that are destroyed, disabled or inactive cannot block the view.
                if (wall == null || !wall.enabled || !wall.gameObject.activeInHierarchy) continue;
                bool covered = true;
                foreach (var corner in _glassCorners)
                {
                    var delta = corner - eye;
                    float distance = delta.magnitude;
                    // The ray stops 0.02 short of each corner so a wall touching the glass edge
                    // does not count as a hit; a corner within 0.02 of the eye counts as visible.
                    // One visible corner clears the wall, and walls are tested one at a time, so
                    // two walls that each hide half the glass do not skip the render.
                    if (distance <= .02f || !wall.Raycast(new Ray(eye, delta / distance), out _, distance - .02f))
                    {covered = false; break;}
                }
                if (covered) return true;
            }
            return false;
        }

        private void RenderReflection(Camera source, Vector3 normal)
        {
            // Example: a 1920-pixel view with glass scaled 2 wide by 1 high gives width 1024 and
            // aspect 0.5, so height 512; height is then clamped to 64..1024.
            int width = Mathf.Min(1024, source.pixelWidth);
            float aspect = Mathf.Abs(transform.lossyScale.y / transform.lossyScale.x);
            int height = Mathf.Clamp(Mathf.RoundToInt(width * aspect), 64, 1024);
            // The texture is reallocated and rebound to the material only when its size changes.
            if (_texture == null || _texture.width != width || _texture.height != height)
            {
                if (_texture != null) {_texture.Release(); Destroy(_texture);}
                _texture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGBHalf)
                    {name = "Gym mirror HDR", antiAliasing = 1, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp};
                _texture.Create();
                _material.SetTexture("_ReflectionTex", _texture);
            }

            // CopyFrom also copies enabled, target and culling settings, so those are overridden
            // on the lines that follow.
            _reflection.CopyFrom(source);
            _reflection.enabled = false;
            _reflection.targetTexture = _texture;
            _reflection.allowMSAA = false;
            _reflection.useOcclusionCulling = false;
            _reflection.cullingMask = source.cullingMask & ~(1 << 5); // Never reflect UI.
            var mirrorPoint = transform.position;
            // Describes the plane as n·x + d = 0, with d = -n·p for the glass centre p.
            var reflection = ReflectionMatrix(normal, -Vector3.Dot(normal, mirrorPoint));
            _reflection.transform.SetPositionAndRotation(reflection.MultiplyPoint(source.transform.position),
                Quaternion.LookRotation(reflection.MultiplyVector(source.transform.forward),
                reflection.MultiplyVector(source.transform.up)));
            // World points are reflected first and then viewed by the source camera, so this
            // matches the mirrored transform set above.
            _reflection.worldToCameraMatrix = source.worldToCameraMatrix * reflection;
            // Offsetting the plane 0.025 along the normal clips geometry behind or flush with the
            // glass out of the reflection.
            var pointInCamera = _reflection.worldToCameraMatrix.MultiplyPoint(mirrorPoint + normal * 0.025f);
            var normalInCamera = _reflection.worldToCameraMatrix.MultiplyVector(normal).normalized;
            var clipPlane = new Vector4(normalInCamera.x, normalInCamera.y, normalInCamera.z,
                -Vector3.Dot(pointInCamera, normalInCamera));
            _reflection.projectionMatrix = MirrorCrop(source) * source.CalculateObliqueMatrix(clipPlane);
            // Passes the view-projection of the reflection, in GPU convention for
            // render-to-texture, so the shader can project the glass into the texture.
            _material.SetMatrix("_ReflectionVP", GL.GetGPUProjectionMatrix(_reflection.projectionMatrix, true) *
                _reflection.worldToCameraMatrix);
            // The saved values are restored in finally even if submission throws.
            bool wasSurfaceEnabled = _surface.enabled;
            bool wasCullingInverted = GL.invertCulling;
            try
            {
                // The mirror surface is hidden so it does not appear in its own reflection.
                _surface.enabled = false;
                // The reflected view flips triangle winding, so culling is inverted to match.
                GL.invertCulling = !wasCullingInverted;
                RenderPipeline.SubmitRenderRequest(_reflection, new UniversalRenderPipeline.SingleCameraRequest {destination = _texture});
                RenderCount++;
            }
            finally
            {
                _surface.enabled = wasSurfaceEnabled;
                GL.invertCulling = wasCullingInverted;
            }
        }

        // Crops the projection to the mirror quad's screen-space bounds, with a
        // small margin, so that region fills the reflection texture.
        private Matrix4x4 MirrorCrop(Camera source)
        {
            // Projects the four glass corners into the source camera's normalized device
            // coordinates.
            var srcViewProjection = source.projectionMatrix * source.worldToCameraMatrix;
            float xMin = 1f, yMin = 1f, xMax = -1f, yMax = -1f;
            for (int side = -1; side <= 1; side += 2)
            {
                for (int vertical = -1; vertical <= 1; vertical += 2)
                {
                    var corner = transform.TransformPoint(new Vector3(side * .5f, vertical * .5f, 0f));
                    var clip = srcViewProjection * new Vector4(corner.x, corner.y, corner.z, 1f);
                    // A corner at or behind the camera cannot be projected, so no crop is applied.
                    if (clip.w <= .01f) return Matrix4x4.identity;
                    xMin = Mathf.Min(xMin, clip.x / clip.w);
                    xMax = Mathf.Max(xMax, clip.x / clip.w);
                    yMin = Mathf.Min(yMin, clip.y / clip.w);
                    yMax = Mathf.Max(yMax, clip.y / clip.w);
                }
            }
            // Adds a 0.01 NDC margin on each side, clamped to the -1..1 screen range.
            xMin = Mathf.Max(-1f, xMin - .01f); xMax = Mathf.Min(1f, xMax + .01f);
            yMin = Mathf.Max(-1f, yMin - .01f); yMax = Mathf.Min(1f, yMax + .01f);
            // A nearly zero-size region would make the scale blow up, so no crop is applied.
            if (xMax - xMin < .01f || yMax - yMin < .01f) return Matrix4x4.identity;
            var crop = Matrix4x4.identity;
            // Example: xMin -0.5 and xMax 0.5 give m00 2 and m03 0, stretching that span to fill
            // -1..1.
            crop.m00 = 2f / (xMax - xMin); crop.m03 = -(xMax + xMin) / (xMax - xMin);
            crop.m11 = 2f / (yMax - yMin); crop.m13 = -(yMax + yMin) / (yMax - yMin);
            return crop;
        }

        /// <summary>
        /// Builds I - 2nnᵀ with -2dn in the last column, which assumes a unit normal. Example:
        /// normal (0,0,1) and distance -3 map z 5 to 5 - 2(5 - 3) = 1.
        /// </summary>
        public static Matrix4x4 ReflectionMatrix(Vector3 normal, float distance)
        {
            var plane = new Vector4(normal.x, normal.y, normal.z, distance);
            var matrix = Matrix4x4.identity;
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 4; column++)
                    matrix[row, column] -= 2f * plane[row] * plane[column];
            return matrix;
        }

        /// <summary>
        /// Releases the texture and material created by this component.
        /// </summary>
        private void OnDestroy()
        {
            if (_texture != null) {_texture.Release(); Destroy(_texture);}
            if (_material != null) Destroy(_material);
        }
    }
}
