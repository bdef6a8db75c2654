/*
 * Drives a laundry-machine puzzle close-up. Configure builds an off-screen camera and render
 * texture. Each LateUpdate then re-frames the camera around the machine, hides the player's
 * renderers and renders into the RawImage on this object. Keyboard input in Update and pointer
 * presses on the image both end in the Tap methods, which check Ready, ask the puzzle to act and
 * answer with a synthesized sound or a timed notice. Once the hatch is open, a delayed Collect
 * awaits the puzzle's recovery and on success schedules the discovery callback, while Leave plays
 * the camera pull-back and then invokes the close callback once. Configure must run first, since
 * most methods return early while the puzzle is null.
 */
using System;
using MurderMystery.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>
    /// Shows the laundry machine through a dedicated close-up camera rendered
    /// into this image. Clicks on the image are mapped back onto the machine's
    /// controls.
    /// </summary>
    public sealed class LaundryMinigameView : MonoBehaviour,
        IPointerDownHandler, IPointerUpHandler
    {
        private LaundryMachinePuzzle _puzzle;
        private LaundryMachineMechanism _mechanism;
        private RenderTexture _texture;
        private TMPro.TMP_Text _notice;
        private RectTransform _noticePill;
        private AudioSource _audio;
        private AudioClip _clunk, _pumpSound, _rattle;
        /// <summary>
        /// Camera start position in world space: the entry animation lerps from it and the leave
        /// animation returns to it.
        /// </summary>
        private Vector3 _entry;
        /// <summary>
        /// Parent width the pill was last sized for; RefreshNotice re-measures when it changes even
        /// if the text has not.
        /// </summary>
        private float _noticeRoom;
        /// <summary>
        /// _noticeUntil is the unscaled time until which _message outranks the hint; _jacketLift is
        /// eased between 0 and 1 and copied onto the mechanism.
        /// </summary>
        private float _entryTime, _leaveTime, _noticeUntil, _jacketLift;
        /// <summary>
        /// Pixel height the overlay paints above the image, used by Frame to keep the machine below
        /// it.
        /// </summary>
        private float _chromeHeight;
        private string _message, _pressed;
        private Action _close, _showDiscovery;
        /// <summary>
        /// Scratch buffer for Frame's camera-space points; each Frame call fills eight of the
        /// sixteen slots.
        /// </summary>
        private readonly Vector3[] _framePoints = new Vector3[16];
        /// <summary>
        /// Unscaled times for a pending Collect and a pending discovery; -1 means nothing is
        /// scheduled.
        /// </summary>
        private float _collectAt = -1f, _discoveryAt = -1f;
        /// <summary>
        /// Id of the pointer whose press is tracked; int.MinValue means none, so only one press at
        /// a time counts.
        /// </summary>
        private int _pointerId = int.MinValue;
        private bool _leaving, _hint;
        private Renderer[] _playerRenderers = Array.Empty<Renderer>();
        /// <summary>
        /// Parallel to _playerRenderers: each renderer's own forceRenderingOff value, saved before
        /// the close-up render and restored after it.
        /// </summary>
        private bool[] _playerRenderingOff = Array.Empty<bool>();

        /// <summary>
        /// Text currently chosen for the notice, kept up to date by RefreshNotice even when no text
        /// component is configured.
        /// </summary>
        public string Notice { get; private set; } = string.Empty;
        public Camera ViewCamera { get; private set; }
        public bool HintVisible => _hint;

        /// <summary>Chrome height is the measured sum of everything the overlay
        /// paints above this image. Framing code must not silently assume it.</summary>
        public void Configure(LaundryMachinePuzzle puzzle, TMP_Text notice,
            float chromeHeight, Action close, Action showDiscovery)
        {
            _puzzle = puzzle;
            _mechanism = puzzle.GetComponent<LaundryMachineMechanism>();
            _notice = notice;
            _chromeHeight = chromeHeight;
            _close = close;
            _showDiscovery = showDiscovery;
            // The pill is the notice's parent and is sized around the text; when the text sits
            // directly under this object there is no pill to size.
            _noticePill = notice != null && notice.transform.parent != transform
                ? (RectTransform)notice.transform.parent : null;
            // All renderers under the player, inactive ones included, are collected so RenderFrame
            // can hide the player from the close-up.
            var player = FindFirstObjectByType<Player.PlayerController>();
            _playerRenderers = player != null ? player.GetComponentsInChildren<Renderer>(true)
                : Array.Empty<Renderer>();
            _playerRenderingOff = new bool[_playerRenderers.Length];

            // Initial size only; Frame resizes the texture to the on-screen pixel size whenever
            // they differ.
            _texture = new RenderTexture(1536, 768, 24)
            {
                name = "Laundry live close-up", antiAliasing = 2
            };
            _texture.Create();
            GetComponent<RawImage>().texture = _texture;

            ViewCamera = new GameObject("LaundryCloseUpCamera").AddComponent<Camera>();
            // Disabled so it never renders by itself; RenderFrame calls Render explicitly.
            ViewCamera.enabled = false;
            ViewCamera.targetTexture = _texture;
            ViewCamera.nearClipPlane = 0.03f;
            ViewCamera.farClipPlane = 8f;
            ViewCamera.fieldOfView = 44f;
            // Culls layer 5, Unity's built-in UI layer, so overlay elements stay out of the
            // close-up.
            ViewCamera.cullingMask = ~(1 << 5);
            ViewCamera.clearFlags = CameraClearFlags.SolidColor;
            ViewCamera.backgroundColor = ArtDecoTheme.Backdrop;
            // The entry point lies in front of and slightly left of the machine in its local
            // space; RenderFrame starts the camera there and eases it to the framed position.
            _entry = puzzle.transform.TransformPoint(new Vector3(-0.28f, 1.2f, -3.1f));
            _entryTime = Time.unscaledTime;

            // The audio source and clips exist only in play mode; Play does nothing while they are
            // null.
            if (Application.isPlaying)
            {
                _audio = gameObject.AddComponent<AudioSource>();
                _audio.playOnAwake = false;
                _audio.spatialBlend = 0f;
                _clunk = Sound("Lever clunk", 125, 0.16f, 0.12f);
                _pumpSound = Sound("Manual drain", 310, 0.28f, 0.22f);
                _rattle = Sound("Latch rattle", 75, 0.12f, 0.16f);
            }
            // An unavailable machine shows its interlock hint with no expiry, until another
            // message replaces it.
            if (!puzzle.Available)
                Say(puzzle.InterlockHint, float.PositiveInfinity);
            // Opening with the hatch already open but the item not yet recovered resumes
            // collection after 0.6 s; Update runs it.
            if (puzzle.HatchOpen && !puzzle.Recovered)
                _collectAt = Time.unscaledTime + 0.6f;
            // Draw the exact endpoint on the first composed frame, rather than
            // waiting for the next input/animation callback.
            RenderFrame(!Application.isPlaying);
        }

        private void Update()
        {
            if (_puzzle == null || _leaving) return;
            var keyboard = Keyboard.current;
            // Escape leaves and returns at once, so no other input is handled in the frame the
            // leave starts.
            if (keyboard?.escapeKey.wasPressedThisFrame == true) { Leave(); return; }
            if (keyboard?.hKey.wasPressedThisFrame == true) ToggleHint();
            // When a Button has focus, space and Enter are left to it, so one key press does not
            // trigger both the button and Next.
            bool onButton = EventSystem.current?.currentSelectedGameObject
                    ?.GetComponent<Button>() != null;
            if (keyboard != null && !onButton &&
                (keyboard.spaceKey.wasPressedThisFrame
                    || keyboard.enterKey.wasPressedThisFrame))
                Next();
            // Automatic steps run only while the machine is usable and idle, so a pending collect
            // waits while the puzzle is busy.
            if (_puzzle.Available && !_puzzle.Recovered && !_puzzle.Busy)
            {
                // Once the puzzle reports safe, the hatch releases by itself; the item is
                // collected 0.9 s later and the hint is hidden.
                if (!_puzzle.HatchOpen && _puzzle.IsSafe && _puzzle.ReleaseHatch())
                {
                    Play(_clunk);
                    _collectAt = Time.unscaledTime + 0.9f;
                    _hint = false;
                }
                if (_collectAt >= 0 && Time.unscaledTime >= _collectAt)
                {
                    _collectAt = -1f;
                    Collect();
                }
            }
            if (_mechanism != null && !_puzzle.Recovered)
            {
                // The jacket rises while the puzzle is busy and drops when idle, at 2.5 per
                // second, so a full travel takes 0.4 s.
                _jacketLift = Mathf.MoveTowards(_jacketLift,
                    _puzzle.Busy ? 1 : 0, Time.unscaledDeltaTime * 2.5f);
                _mechanism.JacketLift = _jacketLift;
            }
            // Returns after raising the discovery, so the notice is not refreshed in that frame.
            if (_discoveryAt >= 0f && Time.unscaledTime >= _discoveryAt)
            {
                _discoveryAt = -1f;
                _showDiscovery?.Invoke();
                return;
            }
            RefreshNotice();
        }

        private void LateUpdate()
        {
            // Rendering here runs after Update has changed puzzle state and the jacket lift, so
            // each frame shows the current state.
            RenderFrame();
            // After the 0.35 s pull-back the close callback runs; it is cleared before the call,
            // so it runs only once even if LateUpdate fires again.
            if (_leaving && Time.unscaledTime - _leaveTime >= 0.35f)
            {
                var done = _close;
                _close = null;
                done?.Invoke();
            }
        }

        public void RenderFrame(bool immediate = false)
        {
            if (_puzzle == null || ViewCamera == null || !isActiveAndEnabled) return;
            // t blends the camera from _entry (0) to the framed position (1), easing in over 0.65
            // s from Configure, or it is 1 at once for an immediate render or outside play mode;
            // 0.325 s in gives SmoothStep(0, 1, 0.5) = 0.5.
            float t = immediate || !Application.isPlaying ? 1f : Mathf.SmoothStep(0f, 1f,
                (Time.unscaledTime - _entryTime) / 0.65f);
            // Leaving overrides the entry blend and eases from 1 back to 0 over 0.35 s, so the
            // pull-back always starts from the framed position.
            if (_leaving)
                t = 1f - Mathf.SmoothStep(0f, 1f,
                    (Time.unscaledTime - _leaveTime) / 0.35f);

            var rect = ((RectTransform)transform).rect;
            // A zero-height rect falls back to a 2:1 aspect, the ratio of the initial 1536x768
            // texture.
            ViewCamera.aspect = rect.height > 0 ? rect.width / rect.height : 2f;
            // Frame also aims the camera and resizes the texture, so it must run before Render.
            var target = Frame(rect);
            ViewCamera.transform.position = Vector3.Lerp(_entry, target, t);
            if (_mechanism != null) _mechanism.Refresh(_puzzle);
            var canvas = GetComponentInParent<Canvas>();
            // Outside play mode the parent canvas is switched off for the duration of the render
            // and switched back on in finally.
            bool disableCanvasForPreview = !Application.isPlaying && canvas != null
                && canvas.enabled;
            if (disableCanvasForPreview) canvas.enabled = false;
            // Each renderer's own flag is saved before forcing it off, so the restore keeps hidden
            // any renderer the player had already hidden.
            for (int index = 0; index < _playerRenderers.Length; index++)
            {
                var renderer = _playerRenderers[index];
                if (renderer == null) continue;
                _playerRenderingOff[index] = renderer.forceRenderingOff;
                renderer.forceRenderingOff = true;
            }
            // try/finally restores the player and the canvas even if Render throws.
            try { ViewCamera.Render(); }
            finally
            {
                for (int index = 0; index < _playerRenderers.Length; index++)
                    if (_playerRenderers[index] != null)
                        _playerRenderers[index].forceRenderingOff = _playerRenderingOff[index];
                if (disableCanvasForPreview) canvas.enabled = true;
            }
            // The pill width depends on layout that can change with the rect, so the notice is
            // re-measured after each render.
            RefreshNotice();
        }

        private Vector3 Frame(Rect rect)
        {
            var machine = _puzzle.transform;
            // The camera looks from a fixed eye point 2.4 in front of the machine (local -z)
            // towards a focus on its front, using the machine's up; only distance and offsets are
            // solved below.
            var eye = machine.TransformPoint(new Vector3(0f, 0.85f, -2.4f));
            var focus = machine.TransformPoint(new Vector3(0f, 0.58f, -0.78f));
            var camera = ViewCamera.transform;
            camera.rotation = Quaternion.LookRotation(
                focus - eye, machine.up);

            // above and below are the viewport heights, measured from the bottom, that the machine
            // may reach; a 600 px rect under 120 px of chrome gives above = 1 - 0.2 - 0.02 = 0.78,
            // with a 4% bottom margin and 92% of the width usable.
            float above = 1f - _chromeHeight / Mathf.Max(1f, rect.height) - 0.02f;
            float below = 0.04f, widthFill = 0.92f;
            float tan = Mathf.Tan(ViewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float tanX = tan * ViewCamera.aspect;
            // a and b are those limits in normalised device coordinates (-1..1): above 0.78 and
            // below 0.04 give a = 0.56 and b = -0.92.
            float a = 2f * above - 1f, b = 2f * below - 1f;

            int count = 0;
            float distance = 0f;
            // Fit stores a machine-local point in camera axes relative to the focus and keeps
            // every point at least 0.1 in front of the camera.
            void Fit(Vector3 local)
            {
                var offset = machine.TransformPoint(local) - focus;
                var projected = new Vector3(Vector3.Dot(offset, camera.right),
                    Vector3.Dot(offset, camera.up), Vector3.Dot(offset, camera.forward));
                _framePoints[count++] = projected;
                distance = Mathf.Max(distance, 0.1f - projected.z);
            }
            // Frames the machine only: deliberately not the bed, wall or lamp.
            // Corners first, then silhouette extremes.
            foreach (float x in new[] { -0.64f, 0.64f })
                foreach (float y in new[] { 0.02f, 1.17f })
                    Fit(new Vector3(x, y, -0.72f));
            Fit(new Vector3(0f, 0.11f, -0.97f));
            Fit(new Vector3(0f, 0.95f, -0.97f));
            Fit(new Vector3(0.62f, 0.72f, -0.9f));
            Fit(new Vector3(-0.56f, 1f, -0.9f));
            // For each ordered pair the distance d must fit both points inside the band at their
            // own depths: p.x - q.x <= widthFill*tanX*(2d + p.z + q.z) horizontally, and p.y - q.y
            // <= tan*((a - b)d + a*p.z - b*q.z) vertically; each line solves one of these for d.
            for (int first = 0; first < count; first++)
                for (int second = 0; second < count; second++)
                {
                    var p = _framePoints[first]; var q = _framePoints[second];
                    distance = Mathf.Max(distance,
                        (p.x - q.x - tanX * widthFill * (p.z + q.z)) / (tanX * 2f * widthFill));
                    distance = Mathf.Max(distance, (p.y - q.y - tan * (a * p.z - b * q.z)) / (tan * (a - b)));
                }
            // At that distance each point limits the camera's sideways and vertical offset to an
            // interval; intersecting them all and taking the midpoint centres the machine in the
            // band. top holds the lowest allowed vertical offset and bottom the highest.
            float left = float.NegativeInfinity, right = float.PositiveInfinity;
            float top = float.NegativeInfinity, bottom = float.PositiveInfinity;
            for (int index = 0; index < count; index++)
            {
                var point = _framePoints[index];
                float depth = distance + point.z;
                left = Mathf.Max(left, point.x - widthFill * tanX * depth);
                right = Mathf.Min(right, point.x + widthFill * tanX * depth);
                top = Mathf.Max(top, point.y - a * tan * depth);
                bottom = Mathf.Min(bottom, point.y - b * tan * depth);
            }

            // The texture follows the rect's on-screen pixel size, scaled so its longer side is at
            // most 2048 and each side at least 16; a 1200x600 rect at scale factor 2 is 2400x1200,
            // giving previewScale 0.853 and a 2048x1024 texture.
            var renderCanvas = GetComponentInParent<Canvas>();
            float scale = renderCanvas != null ? renderCanvas.scaleFactor : 1f;
            float previewScale = Mathf.Min(1f, 2048f
                / Mathf.Max(1f, Mathf.Max(rect.width * scale, rect.height * scale)));
            int width = Mathf.Max(16, Mathf.RoundToInt(rect.width * scale * previewScale));
            int height = Mathf.Max(16, Mathf.RoundToInt(rect.height * scale * previewScale));
            // A created RenderTexture cannot change size, so it is detached from the camera,
            // released, resized and created again.
            if (_texture.width != width || _texture.height != height)
            {
                ViewCamera.targetTexture = null;
                _texture.Release();
                _texture.width = width; _texture.height = height;
                _texture.Create();
                ViewCamera.targetTexture = _texture;
            }
            // The camera backs off from the focus by the solved distance, then shifts to the
            // centre of the allowed offsets.
            return focus - camera.forward * distance + camera.right * ((left + right) * 0.5f)
                + camera.up * ((top + bottom) * 0.5f);
        }

        public void ToggleHint()
        {
            _hint = !_hint;
            // Expiring the timed message lets the hint appear at once instead of after the message
            // runs out.
            _noticeUntil = 0f;
            RefreshNotice();
            // Selecting this object takes focus off any Button, so Update lets space and Enter
            // reach Next again.
            if (Application.isPlaying && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        private void Say(string value, float seconds = 3f)
        {
            // The message shows until the given seconds pass; PositiveInfinity keeps it until
            // another Say replaces it.
            _message = value; _noticeUntil = Time.unscaledTime + seconds; RefreshNotice();
        }

        private void RefreshNotice()
        {
            if (_puzzle == null) return;
            // Priority is the busy text, then an unexpired message, then the hint while the item
            // is unrecovered, else empty, which hides the pill.
            string value = _puzzle.Busy ? "Saving…"
                : !string.IsNullOrEmpty(_message) && Time.unscaledTime < _noticeUntil ? _message
                : _hint && !_puzzle.Recovered ? _puzzle.InterlockHint : string.Empty;
            // Re-measure when the pill's parent width changes, not only the text.
            float room = _noticePill != null ? ((RectTransform)_noticePill.parent).rect.width
                : 0f;
            // When both the text and the available width match the last call, nothing is laid out
            // again.
            if (value == Notice && Mathf.Approximately(room, _noticeRoom)) return;
            // Notice is updated before the null checks, so it reflects the chosen text even
            // without a text component.
            Notice = value; _noticeRoom = room;
            if (_notice == null) return;
            _notice.text = value;
            if (_noticePill == null) return;
            _noticePill.gameObject.SetActive(!string.IsNullOrEmpty(value));
            if (string.IsNullOrEmpty(value)) return;
            var parent = ((RectTransform)_noticePill.parent).rect;
            // Padding is 1.1 font sizes per side, and the pill is capped at 86% of its parent and
            // 44 font sizes but never under 120; font size 20 in an 800-wide parent gives padding
            // 22, width 688, text wrapped at 644 and height text height + 19.8.
            float horizontal = _notice.fontSize * 1.1f;
            float width = Mathf.Max(120f, Mathf.Min(parent.width * 0.86f,
                _notice.fontSize * 44f));
            var preferred = _notice.GetPreferredValues(value,
                width - horizontal * 2f, 0f);
            _noticePill.sizeDelta = new Vector2(Mathf.Min(width, preferred.x + horizontal * 2f),
                preferred.y + horizontal * 0.9f);
        }

        public void Leave()
        {
            if (_leaving) return;
            // Any press in progress is dropped, so a release during the pull-back does nothing.
            _leaving = true; _leaveTime = Time.unscaledTime;
            _pointerId = int.MinValue; _pressed = null;
            // LateUpdate does not run outside play mode, so the close callback runs at once there.
            if (!Application.isPlaying)
            {
                var done = _close; _close = null; done?.Invoke();
            }
        }

        public void TapLever()
        {
            if (!Ready()) return;
            // A refused pull rattles and explains only when the power is already off; any other
            // refusal is silent.
            if (_puzzle.PullPower()) { Play(_clunk); return; }
            if (_puzzle.PowerOff) Refuse("The power is already off.");
        }

        public void TapPump()
        {
            if (!Ready()) return;
            if (_puzzle.PumpStroke()) { Play(_pumpSound); return; }
            // Water at or below 0.001 counts as drained; a null message rattles without a notice.
            Refuse(!_puzzle.PowerOff ? "Cut the power first."
                : _puzzle.WaterRemaining <= 0.001f ? "The drum is drained." : null);
        }

        public void TapDrum()
        {
            if (!Ready()) return;
            // With the hatch already open, tapping the drum collects instead of stepping it.
            if (_puzzle.HatchOpen) { Collect(); return; }
            if (_puzzle.StepDrum()) { Play(_clunk); return; }
            Refuse(!_puzzle.PowerOff ? "Cut the power first."
                : _puzzle.WaterRemaining > 0.001f ? "Drain the water first." : null);
        }

        /// <summary>One keyboard action through the normal SOP, without
        /// disguising an unavailable real action as success.</summary>
        public void Next()
        {
            if (!Ready()) return;
            // Picks the first unfinished step in order: cut the power, drain the water, then work
            // the drum, so repeated presses walk the whole sequence.
            if (!_puzzle.PowerOff) { TapLever(); return; }
            if (_puzzle.WaterRemaining > 0.001f) { TapPump(); return; }
            TapDrum();
        }

        private bool Ready()
        {
            // Leaving, busy or recovered states ignore input silently; an unavailable machine
            // rattles and pins its interlock hint.
            if (_puzzle == null || _leaving || _puzzle.Busy || _puzzle.Recovered) return false;
            if (!_puzzle.Available) { Play(_rattle); Say(_puzzle.InterlockHint, float.PositiveInfinity); return false; }
            return true;
        }

        private void Refuse(string message)
        {
            Play(_rattle);
            if (!string.IsNullOrEmpty(message)) Say(message);
        }

        private async void Collect()
        {
            // State is checked again here because both the scheduled timer and a drum tap call
            // this.
            if (_puzzle.Busy || _puzzle.Recovered || !_puzzle.HatchOpen) return;
            // The jacket starts at least 20% raised so it moves at once; Update keeps easing it
            // while the puzzle is busy.
            _jacketLift = Mathf.Max(_jacketLift, 0.2f);
            // Refreshing between starting and awaiting the recovery shows the busy text right
            // away; the awaited value is a failure message, or null on success.
            var recovery = _puzzle.Recover(); RefreshNotice(); var failure = await recovery;
            // This object or the machine may have been destroyed while the
            // recovery was in flight.
            if (this == null || _puzzle == null) return;
            if (failure != null)
            {
                // A failure message stays for 8 s.
                Play(_rattle); Say(failure, 8f);
            }
            else
            {
                Play(_clunk);
                // Let the completed state (and its audio) register before the
                // discovery is shown.
                if (isActiveAndEnabled && !_leaving)
                    _discoveryAt = Application.isPlaying ? Time.unscaledTime + 0.8f : 0f;
                // Outside play mode Update does not run, so show it at once.
                if (!Application.isPlaying && _discoveryAt >= 0f)
                {
                    _discoveryAt = -1f;
                    _showDiscovery?.Invoke();
                }
            }
            RefreshNotice();
        }

        private bool MachinePoint(PointerEventData data, out Vector2 point)
        {
            point = default;
            if (ViewCamera == null || _puzzle == null) return false;
            var rect = (RectTransform)transform;
            // Map the local point to a 0..1 viewport coordinate measured from
            // the rectangle's lower-left corner.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    rect, data.position, data.pressEventCamera, out var local)) return false;
            // A click at the rect's centre gives viewport (0.5, 0.5), the middle of the camera's
            // view.
            var viewport = new Vector2((local.x - rect.rect.xMin) / rect.rect.width,
                (local.y - rect.rect.yMin) / rect.rect.height);
            var ray = ViewCamera.ViewportPointToRay(viewport);
            // Anything on the plane through the machine controls belongs to it.
            var plane = new Plane(_puzzle.transform.forward, _puzzle.transform.TransformPoint(
                new Vector3(0f, 0f, -0.9f)));
            // Fails when the ray is parallel to the plane or the plane lies behind the camera.
            if (!plane.Raycast(ray, out float enter)) return false;
            // The hit is returned as machine-local x and y, the same space PartAt's hit areas use.
            var model = _puzzle.transform.InverseTransformPoint(ray.GetPoint(enter));
            point = new Vector2(model.x, model.y);
            return true;
        }

        // Generous hit areas in machine-local coordinates: pointing at a control
        // from an angle is never a one-pixel hit.
        public static string PartAt(Vector2 point)
        {
            // Boxes are tested before the drum circle, so where they overlap the lever or pump
            // wins; (0.45, 0.5) lies 0.451 from the drum centre, inside its 0.46 radius, but is
            // reported as pump.
            if (point.x < -0.28f && point.x > -0.68f && point.y > 0.62f && point.y < 1.22f)
                return "lever";
            if (point.x > 0.4f && point.x < 0.7f && point.y > 0.12f && point.y < 0.95f)
                return "pump";
            if ((point - new Vector2(0f, 0.53f)).magnitude < 0.46f) return "drum";
            return null;
        }

        public void OnPointerDown(PointerEventData data)
        {
            // Only a left press that starts on a control is tracked, one at a time; a second
            // pointer is ignored until the first is released.
            if (_pointerId != int.MinValue || _leaving || _puzzle == null
                || data.button != PointerEventData.InputButton.Left) return;
            if (!MachinePoint(data, out var point)) return;
            _pressed = PartAt(point);
            if (_pressed != null) _pointerId = data.pointerId;
        }

        public void OnPointerUp(PointerEventData data)
        {
            if (_pointerId != data.pointerId) return;
            string pressed = _pressed; _pointerId = int.MinValue; _pressed = null;
            // The action fires only if the release lands on the same control, so dragging off a
            // control cancels it; the press is cleared first either way.
            if (!MachinePoint(data, out var point) || PartAt(point) != pressed) return;
            if (pressed == "lever") TapLever();
            else if (pressed == "pump") TapPump();
            else if (pressed == "drum") TapDrum();
            RefreshNotice();
        }

        /// <summary>
        /// Clearing the press means a release arriving after re-enabling matches no tracked pointer
        /// and triggers nothing.
        /// </summary>
        private void OnDisable() { _pointerId = int.MinValue; _pressed = null; }

        private void Play(AudioClip clip)
        {
            // Clips play one-shot at 45% volume; nothing plays outside play mode, where the source
            // and clips are never created.
            if (_audio != null && clip != null) _audio.PlayOneShot(clip, 0.45f);
        }

        private static AudioClip Sound(string name, float frequency, float seconds, float noise)
        {
            // Mono clip at 22050 Hz with rate × seconds samples, so 0.16 s gives 3528; the fixed
            // seed makes the noise the same every time.
            const int rate = 22050; var data = new float[(int)(rate * seconds)];
            var random = new System.Random(17);
            for (int i = 0; i < data.Length; i++)
            {
                float t = i / (float)rate;
                // The envelope ramps up linearly over the first 1/300 s and decays as e^(-16t),
                // about 0.077 of full at 0.16 s.
                float envelope = Mathf.Exp(-t * 16f) * Mathf.Min(t * 300f, 1f);
                // A half-amplitude sine at the given frequency plus uniform noise within ±noise,
                // both shaped by the envelope.
                data[i] = (Mathf.Sin(t * frequency * Mathf.PI * 2f) * 0.5f
                    + ((float)random.NextDouble() * 2f - 1f) * noise) * envelope;
            }
            var clip = AudioClip.Create(name, data.Length, 1, rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private void OnDestroy()
        {
            // Lowers the jacket again unless the item was recovered.
            if (_mechanism != null && _puzzle != null && !_puzzle.Recovered)
                _mechanism.JacketLift = 0f;
            if (ViewCamera != null)
            {
                // The texture is detached before the camera is destroyed, and released before it
                // is destroyed itself.
                ViewCamera.targetTexture = null;
                Dispose(ViewCamera.gameObject);
            }
            if (_texture != null) { _texture.Release(); Dispose(_texture); }
            Dispose(_clunk); Dispose(_pumpSound); Dispose(_rattle);
        }

        private static void Dispose(UnityEngine.Object item)
        {
            if (item == null) return;
            // Destroy is only allowed in play mode; outside it the object is destroyed
            // immediately.
            if (Application.isPlaying) Destroy(item);
            else DestroyImmediate(item);
        }
    }
}
