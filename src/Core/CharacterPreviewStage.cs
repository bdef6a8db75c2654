/*
 * Renders a character avatar, on a dedicated layer, into a RenderTexture shown by a RawImage, and
 * lets the user spin, tilt and zoom the view. CharacterPreviewStage.Initialize builds the camera
 * and three lights and, for full previews, a plinth and backdrop. It then calls Apply, which
 * rebuilds the avatar only when its appearance indices change. CharacterPreviewDrag turns UI drags
 * into Orbit calls, and two-touch pinches or scroll-wheel input into Zoom calls on its Stage.
 * CharacterContactShadow raycasts down only after its object moves and lays a quad on the nearest
 * upward-facing surface.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using System.Collections.Generic;

namespace MurderMystery.Core
{
    public sealed class CharacterPreviewStage : MonoBehaviour
    {
        /// <summary>
        /// Culling layer for the camera, the lights, the plinth, the backdrop and the built avatar.
        /// </summary>
        private const int PreviewLayer = 30;
        public const float DefaultCameraDistance = 6.15f;
        public const float MinimumCameraDistance = 2.45f;
        public const float MaximumCameraDistance = 6.4f;
        public const float DefaultCameraElevation = 0.8f;
        public const float MinimumCameraElevation = -18f;
        public const float MaximumCameraElevation = 24f;
        public const float DefaultCameraFocusY = 0.1f;
        public const float MinimumCameraFocusY = -0.72f;
        public const float MaximumCameraFocusY = 0.72f;
        private const float RotationDegreesPerPixel = 0.55f;
        private const float ElevationDegreesPerPixel = 0.1f;
        private const float ZoomDistancePerUnit = 0.36f;
        private RenderTexture _texture;
        private RawImage _target;
        /// <summary>
        /// Key built from the appearance indices; Apply compares it to skip rebuilding an unchanged
        /// avatar.
        /// </summary>
        private string _appearance;
        private Transform _avatar;
        private Camera _camera;
        /// <summary>
        /// Unscaled time accumulator for the idle sway shown before any interaction.
        /// </summary>
        private float _phase;
        private float _manualYaw;
        /// <summary>
        /// Once set, the idle sway stops and the avatar holds the manual yaw.
        /// </summary>
        private bool _hasInteracted;
        private float _cameraDistance = DefaultCameraDistance;
        private float _cameraElevation = DefaultCameraElevation;
        private float _cameraFocusY = DefaultCameraFocusY;
        private bool _portraitIcon;
        /// <summary>
        /// Number of LateUpdate passes a portrait icon renders before its camera is switched off.
        /// </summary>
        private int _portraitFrames;
        /// <summary>
        /// Materials created here; OnDestroy destroys them, because assigning a material as
        /// sharedMaterial does not tie its lifetime to the object.
        /// </summary>
        private readonly System.Collections.Generic.List<Material> _stageMaterials = new System.Collections.Generic.List<Material>();

        public float ManualYaw => _manualYaw;
        public float CameraDistance => _cameraDistance;
        public float CameraElevation => _cameraElevation;
        public float CameraFocusY => _cameraFocusY;

        public void Initialize(RawImage target, PlayerCharacterProfile profile, bool portraitIcon = false)
        {
            gameObject.name = "CharacterPreviewStage";
            _portraitIcon = portraitIcon;
            _portraitFrames = 2;
            // Portrait icons use a fixed close framing at head height. They also count as already
            // interacted, so they never sway.
            if (portraitIcon) { _cameraDistance = 2.6f; _cameraFocusY = .64f; _cameraElevation = 0; _hasInteracted = true; }
            // Moves the stage far from the world origin. With the camera's 20-unit far plane, any
            // layer-30 object near the origin falls outside its view.
            _target = target; transform.localPosition = new Vector3(10000, 10000, 10000);
            // Icons get a 192×192 target without MSAA; full previews get 960×1080 with 4× MSAA.
            // HideAndDontSave means the texture must be released explicitly in OnDestroy.
            _texture = new RenderTexture(portraitIcon ? 192 : 960, portraitIcon ? 192 : 1080, 24, RenderTextureFormat.ARGB32) { name = "InvestigatorStudioPreview",
                antiAliasing = portraitIcon ? 1 : 4, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
            _texture.Create();
            target.texture = _texture;

            var cameraObject = new GameObject("PortraitCamera"); cameraObject.transform.SetParent(transform, false);
            _camera = cameraObject.AddComponent<Camera>();
            _camera.targetTexture = _texture; _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = portraitIcon ? new Color(0.075f, 0.112f, 0.132f) : new Color(0.62f,0.57f,0.54f,1);
            _camera.fieldOfView = 25; _camera.nearClipPlane = .1f; _camera.farClipPlane = 20;
            _camera.cullingMask = 1 << PreviewLayer; _camera.allowHDR = true; _camera.allowMSAA = true;
            UpdateCameraPose();
            AddLight("Key", new Vector3(-1.7f, 2.3f, 2.6f), new Color(1,.94f,.86f), 12, 6);
            AddLight("Fill", new Vector3(1.9f, 1.0f, 2.2f), new Color(.88f,.91f,1), 4, 5);
            AddLight("Rim", new Vector3(.7f, 2, -2.0f), new Color(1,.88f,.74f), 5.0f, 6);

            // Icons skip the plinth and backdrop and show only the solid clear colour behind the
            // avatar.
            if (portraitIcon) { Apply(profile); return; }

            var disc = GameObject.CreatePrimitive(PrimitiveType.Cylinder); disc.name = "StudioPlinth"; disc.layer = PreviewLayer;
            disc.transform.SetParent(transform, false); disc.transform.localPosition = new Vector3(0, -1.02f, 0);
            // Primitives come with colliders, which are removed because the stage only needs to be
            // seen.
            disc.transform.localScale = new Vector3(1.64f, .035f, 1.64f); Dispose(disc.GetComponent<Collider>());
            var shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            // Sets both the color property and _BaseColor, so the tint shows whether the URP Lit
            // shader or the Standard fallback was found.
            var material = new Material(shader){color=new Color(.48f,.43f,.40f)}; material.SetColor("_BaseColor",material.color);
            material.SetFloat("_Metallic",0); material.SetFloat("_Smoothness",.1f); disc.GetComponent<Renderer>().sharedMaterial = material;
            _stageMaterials.Add(material);
            var back = GameObject.CreatePrimitive(PrimitiveType.Quad); back.name = "StudioBackdrop"; back.layer = PreviewLayer;
            // Rotated 180° so the quad's visible face points at the camera, which sits on the +Z
            // side.
            back.transform.SetParent(transform, false); back.transform.localPosition = new Vector3(0, .05f, -1.1f); back.transform.localRotation = Quaternion.Euler(0,180,0);
            back.transform.localScale = new Vector3(14, 14, 1); Dispose(back.GetComponent<Collider>());
            var backMaterial = new Material(shader){color=new Color(.62f,.57f,.54f)}; backMaterial.SetColor("_BaseColor",backMaterial.color);
            backMaterial.SetFloat("_Smoothness",.12f); back.GetComponent<Renderer>().sharedMaterial = backMaterial; back.GetComponent<Renderer>().receiveShadows=false;
            _stageMaterials.Add(backMaterial);
            Apply(profile);
        }

        public void Apply(PlayerCharacterProfile profile)
        {
            // For example, indices 2, 1, 0, 3, 1 produce "2:1:0:3:1". The display name is not part
            // of the key, so name-only changes never rebuild the avatar.
            var appearance = $"{profile.SilhouetteIndex}:{profile.HatIndex}:{profile.HatColorIndex}:{profile.OutfitIndex}:{profile.TrouserIndex}";
            if (_avatar != null && _appearance == appearance) return;
            _appearance = appearance;
            // Deactivated first because Destroy in play mode is deferred to the end of the frame;
            // otherwise the old avatar would still render beside the new one this frame.
            if (_avatar != null) { _avatar.gameObject.SetActive(false); Dispose(_avatar.gameObject); }
            _avatar = new GameObject("StudioAvatar").transform; _avatar.SetParent(transform, false); _avatar.localPosition = Vector3.zero;
            CharacterAvatarBuilder.Build(_avatar, profile, PreviewLayer, true, true);
            // Applies the current yaw at once, so the new avatar does not show its default
            // rotation until the next LateUpdate.
            UpdateAvatarPose(0f);
        }

        private void LateUpdate()
        {
            if (_avatar == null) return;
            // The counter starts at 2, so LateUpdate renders two frames. On the third it disables
            // the camera, and the texture keeps the last image.
            if (_portraitIcon && _portraitFrames-- <= 0) { _camera.enabled = false; return; }
            // Matches the camera aspect to the RawImage. The height check avoids dividing by zero
            // while the layout is collapsed.
            if (_target != null && _target.rectTransform.rect.height > 1f)
                _camera.aspect = _target.rectTransform.rect.width / _target.rectTransform.rect.height;
            // Unscaled time keeps the sway going while timeScale is 0. The result is a ±4° swing
            // with a period of about 15 s.
            _phase += Time.unscaledDeltaTime * .42f;
            var targetYaw = _hasInteracted ? 0f : Mathf.Sin(_phase) * 4f;
            UpdateAvatarPose(targetYaw);
        }
        public void Rotate(float delta) => Orbit(new Vector2(delta, 0));
        /// <summary>
        /// Wraps the yaw into [-180, 180): 170 + 20 gives 370 after the +180 shift, which repeats
        /// to 10 and ends as -170.
        /// </summary>
        public void Turn(float degrees) { _manualYaw = Mathf.Repeat(_manualYaw + degrees + 180, 360) - 180; _hasInteracted = true; UpdateAvatarPose(0); }

        public void Orbit(Vector2 dragDelta)
        {
            // A 100-pixel drag to the right turns the avatar by -55°.
            _manualYaw = Mathf.Repeat(_manualYaw - dragDelta.x * RotationDegreesPerPixel + 180f, 360f) - 180f;
            // A 50-pixel upward drag raises the camera 5°, within the -18° to 24° range.
            _cameraElevation = Mathf.Clamp(_cameraElevation + dragDelta.y * ElevationDegreesPerPixel, MinimumCameraElevation, MaximumCameraElevation);
            _hasInteracted = true;
            UpdateAvatarPose(0);
            UpdateCameraPose();
        }

        /// <summary>
        /// Zooms toward the vertical middle of the view.
        /// </summary>
        public void Zoom(float units) => Zoom(units, 0.5f);

        /// <summary>
        /// Positive units move the camera closer, at 0.36 world units per unit of input. Zooming in
        /// also pulls the focus height toward the pointer's vertical position, mapped onto
        /// -0.72..0.72; zooming out eases it back to 0.1. The blend is 0.18 per unit, reaching 1 at
        /// about 5.6 units. From the defaults, 2 units aimed at the top give distance 5.43 and
        /// blend .36, so the focus moves from .1 to .1 + .36 × .62 ≈ .32.
        /// </summary>
        public void Zoom(float units, float normalizedFocusY)
        {
            // Near-zero input leaves everything unchanged, including the interacted flag.
            if (Mathf.Approximately(units, 0f)) return;
            _cameraDistance = Mathf.Clamp(_cameraDistance - units * ZoomDistancePerUnit, MinimumCameraDistance, MaximumCameraDistance);
            var focusBlend = Mathf.Clamp01(Mathf.Abs(units) * .18f);
            if (units > 0f)
            {
                var targetFocus = Mathf.Lerp(MinimumCameraFocusY, MaximumCameraFocusY, Mathf.Clamp01(normalizedFocusY));
                _cameraFocusY = Mathf.Lerp(_cameraFocusY, targetFocus, focusBlend);
            }
            else _cameraFocusY = Mathf.Lerp(_cameraFocusY, DefaultCameraFocusY, focusBlend);
            _hasInteracted = true;
            UpdateCameraPose();
        }

        public void ResetView()
        {
            _manualYaw = 0f;
            _cameraDistance = DefaultCameraDistance;
            _cameraElevation = DefaultCameraElevation;
            _cameraFocusY = DefaultCameraFocusY;
            _hasInteracted = true;
            UpdateAvatarPose(0f);
            UpdateCameraPose();
        }

        private void UpdateAvatarPose(float idleYaw)
        {
            if (_avatar != null)
                _avatar.localRotation = Quaternion.Euler(0, _manualYaw - 7f + idleYaw, 0);
        }

        /// <summary>
        /// Places the camera on a vertical circle around the focus point. At elevation e and
        /// distance d, the offset is (0, d·sin e, d·cos e), so positive elevation raises the
        /// camera. The defaults put it about 0.19 up and 6.15 out on +Z. LookAt needs a world
        /// point, hence TransformPoint.
        /// </summary>
        private void UpdateCameraPose()
        {
            if (_camera == null) return;
            var focus = new Vector3(0f, _cameraFocusY, 0f);
            var orbitRotation = Quaternion.Euler(-_cameraElevation, 0f, 0f);
            _camera.transform.localPosition = focus + orbitRotation * (Vector3.forward * _cameraDistance);
            _camera.transform.LookAt(transform.TransformPoint(focus));
        }
        /// <summary>
        /// "Key" becomes a spot light aimed at the stage origin and is the only light casting soft
        /// shadows; the others are shadowless point lights. All of them are masked to the preview
        /// layer.
        /// </summary>
        private void AddLight(string name, Vector3 position, Color color, float intensity, float range)
        {
            var obj = new GameObject(name); obj.transform.SetParent(transform, false); obj.transform.localPosition = position;
            var light = obj.AddComponent<Light>(); var isKey = name == "Key"; light.type = isKey ? LightType.Spot : LightType.Point;
            if (isKey) {
                obj.transform.LookAt(transform.position);
                light.spotAngle = 95f; light.innerSpotAngle = 70f;
            }
            light.color = color; light.intensity = intensity; light.range = range;
            light.cullingMask = 1 << PreviewLayer; light.shadows = isKey ? LightShadows.Soft : LightShadows.None;
        }

        /// <summary>
        /// Destroy is used in play mode; DestroyImmediate is used outside play mode, where Destroy
        /// is not permitted.
        /// </summary>
        private static void Dispose(Object value)
        {
            if (value == null) return;
            if (Application.isPlaying) Destroy(value);
            else DestroyImmediate(value);
        }
        private void OnDestroy()
        {
            foreach (var material in _stageMaterials)
                if (material != null)
                    Dispose(material);
            if (_texture == null) return;
            // Release frees the GPU surface before the texture object is destroyed.
            _texture.Release(); Dispose(_texture); _texture = null;
        }
    }

    /// <summary>
    /// Tracks touch pointers by id so that two fingers pinch-zoom while one finger or the mouse
    /// orbits.
    /// </summary>
    public sealed class CharacterPreviewDrag : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IScrollHandler
    {
        /// <summary>
        /// A 90-pixel change in finger spread equals one zoom unit, which moves the camera 0.36
        /// world units.
        /// </summary>
        private const float PinchPixelsPerZoomUnit = 90f;
        private readonly Dictionary<int, Vector2> _touchPositions = new Dictionary<int, Vector2>();
        private bool _pinching;
        private float _previousPinchDistance;
        public CharacterPreviewStage Stage { get; set; }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Non-touch pointers are never stored, so mouse drags always fall through to Orbit.
            if (!IsTouchPointer(eventData)) return;
            _touchPositions[eventData.pointerId] = eventData.position;
            // Re-measures the finger spread whenever a finger is added or lifted, so the zoom does
            // not jump by the gap between old and new fingers.
            RebaselinePinch();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsTouchPointer(eventData)) return;
            _touchPositions.Remove(eventData.pointerId);
            RebaselinePinch();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (IsTouchPointer(eventData) && _touchPositions.ContainsKey(eventData.pointerId))
            {
                _touchPositions[eventData.pointerId] = eventData.position;
                // With two or more tracked touches, movement drives zoom rather than orbit; only
                // the first two enumerated touches are measured.
                if (_touchPositions.Count >= 2)
                {
                    ApplyPinch();
                    eventData.Use();
                    return;
                }
            }

            Stage?.Orbit(eventData.delta);
            eventData.Use();
        }

        public void OnScroll(PointerEventData eventData)
        {
            var scrollUnits = eventData.scrollDelta.y;
            // Values above 10 are treated as raw wheel deltas in steps of 120, so 240 becomes 2
            // units. The result is clamped to ±4 units.
            if (Mathf.Abs(scrollUnits) > 10f) scrollUnits /= 120f;
            Stage?.Zoom(Mathf.Clamp(scrollUnits, -4f, 4f), NormalizedVerticalPosition(eventData.position));
            eventData.Use();
        }

        private void ApplyPinch()
        {
            if (!TryGetPinch(out var first, out var second))
            {
                ResetPinch();
                return;
            }

            var distance = Vector2.Distance(first, second);
            // A pinch baseline is set by RebaselinePinch as soon as the second finger lands.
            // Spreading from 200 to 290 pixels then gives +1 unit, which zooms in.
            if (_pinching)
            {
                var focusScreen = (first + second) * 0.5f;
                Stage?.Zoom((distance - _previousPinchDistance) / PinchPixelsPerZoomUnit,
                    NormalizedVerticalPosition(focusScreen));
            }

            _previousPinchDistance = distance;
            _pinching = true;
        }

        private void RebaselinePinch()
        {
            if (!TryGetPinch(out var first, out var second))
            {
                ResetPinch();
                return;
            }

            _previousPinchDistance = Vector2.Distance(first, second);
            _pinching = true;
        }

        private bool TryGetPinch(out Vector2 firstPosition, out Vector2 secondPosition)
        {
            firstPosition = default;
            secondPosition = default;
            if (_touchPositions.Count < 2) return false;

            var index = 0;
            // Returns the first two positions enumerated from the dictionary.
            foreach (var position in _touchPositions.Values)
            {
                if (index == 0) firstPosition = position;
                else if (index == 1)
                {
                    secondPosition = position;
                    return true;
                }

                index++;
            }

            return false;
        }

        private void OnDisable()
        {
            // Clears tracked touches so that touches which ended while disabled do not linger as
            // stale pinch fingers.
            _touchPositions.Clear();
            ResetPinch();
        }

        private void ResetPinch()
        {
            _pinching = false;
            _previousPinchDistance = 0f;
        }

        /// <summary>
        /// For Input System events the pointer type is checked directly. Otherwise non-negative ids
        /// count as touches, because the legacy input module gives mouse buttons negative ids.
        /// </summary>
        private static bool IsTouchPointer(PointerEventData eventData) =>
            eventData is ExtendedPointerEventData extended
                ? extended.pointerType == UIPointerType.Touch
                : eventData.pointerId >= 0;

        /// <summary>
        /// Maps a screen point to 0 at the bottom and 1 at the top of this rect, or 0.5 when the
        /// rect or the mapping is unavailable. The null camera treats the canvas as screen-space
        /// overlay.
        /// </summary>
        private float NormalizedVerticalPosition(Vector2 screenPosition)
        {
            var area = transform as RectTransform;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
                area, screenPosition, null, out var localPoint))
                return 0.5f;

            return Mathf.InverseLerp(area.rect.yMin, area.rect.yMax, localPoint.y);
        }
    }

    /// <summary>Ground contact card without a per-frame raycast after the object settles.</summary>
    public sealed class CharacterContactShadow : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and created once from the first successfully loaded shader. If
        /// the shader is missing, each component disables itself.
        /// </summary>
        private static Material _material;
        private Transform _shadow;
        /// <summary>
        /// Starts at infinity so the first LateUpdate always raycasts.
        /// </summary>
        private Vector3 _lastPosition = Vector3.positiveInfinity;
        /// <summary>
        /// Reused buffer for the raycast; hits beyond twelve are dropped.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[12];

        private void Awake()
        {
            if (_material == null)
            {
                var shader = Resources.Load<Shader>("Presentation/Shaders/ContactShadow");
                if (shader == null) { enabled = false; return; }
                _material = new Material(shader) { name = "MascotContactShadow", hideFlags = HideFlags.HideAndDontSave };
            }

            var o = GameObject.CreatePrimitive(PrimitiveType.Quad);
            o.name = "ContactShadow";
            o.layer = 2; // Ignore Raycast: the shadow watches the scene, not vice versa.
            Destroy(o.GetComponent<Collider>());
            o.transform.SetParent(transform, false);
            _shadow = o.transform;
            var meshRenderer = o.GetComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = _material;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
        }

        private void LateUpdate()
        {
            // Skips work while the shadow is visible and the object has moved less than 1 cm
            // (squared 0.0001). A hidden shadow retries every frame.
            if (_shadow == null
                || (_shadow.gameObject.activeSelf && (transform.position - _lastPosition).sqrMagnitude < 0.0001f))
                return;
            _lastPosition = transform.position;

            // Casts 4 units down from 0.3 above the pivot, ignoring triggers and layers 2, 29 and
            // 30.
            var hitCount = Physics.RaycastNonAlloc(transform.position + Vector3.up * 0.3f, Vector3.down, _hits,
                4f, ~((1 << 2) | (1 << 29) | (1 << 30)), QueryTriggerInteraction.Ignore);
            var closest = float.PositiveInfinity;
            var found = default(RaycastHit);
            for (var i = 0; i < hitCount; i++)
            {
                // Keeps the nearest hit that is not part of this object and whose normal has y ≥
                // .6, which means slopes up to about 53°.
                if (_hits[i].transform.IsChildOf(transform) || _hits[i].normal.y < .6f || _hits[i].distance >= closest)
                    continue;
                closest = _hits[i].distance;
                found = _hits[i];
            }

            // Hits under 2 units from the ray origin, meaning up to 1.7 below the pivot, count as
            // ground.
            var found_ground = closest < 2f;
            _shadow.gameObject.SetActive(found_ground);
            if (!found_ground) return;
            // Lifted 0.018 along the normal so the quad sits just above the surface. The rotation
            // turns the visible face up along the normal and aligns the quad's width across the
            // character's facing, making it 1.16 wide by 0.84 deep in local units.
            _shadow.position = found.point + found.normal * .018f;
            _shadow.rotation = Quaternion.LookRotation(-found.normal, transform.forward);
            _shadow.localScale = new Vector3(1.16f, .84f, 1f);
        }
    }
}
