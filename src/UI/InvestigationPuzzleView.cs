/*
 * Shows one puzzle instrument in a RawImage and turns pointer, keyboard and gamepad input into
 * changes to the puzzle state. The instrument is drawn by a private camera into a RenderTexture.
 * Configure must run first: it stores the puzzle and callbacks, switches off the main scene camera
 * and takes the instrument layer out of scene lights (shared across open views), and builds the
 * texture, camera and synthesized sounds. LateUpdate frames and renders the instrument each frame,
 * while Update polls keys and timers. Taps, adjustments and drag releases end in AfterChange,
 * which marks the puzzle examined once the arrangement is solved; Record then saves it and
 * schedules the discovery callback. Leave plays a short exit move before calling the close
 * callback, and OnDisable and OnDestroy give back the shared scene state and the created objects.
 */
using System;
using System.Linq;
using MurderMystery.Core;
using MurderMystery.Mobile;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MurderMystery.UI
{
    /// <summary>A real scene camera renders one interactive instrument into the UI.</summary>
    [RequireComponent(typeof(RawImage))]
    public sealed class InvestigationPuzzleView : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler,
        IScrollHandler, IPointerMoveHandler, IPointerExitHandler, IInitializePotentialDragHandler
    {
        /// <summary>
        /// Set only by Configure; most members return early while it is null, using Unity's object
        /// truth test.
        /// </summary>
        public InvestigationPuzzle Puzzle { get; private set; }
        public Camera ViewCamera { get; private set; }
        public InvestigationControl SelectedControl { get; private set; }
        /// <summary>
        /// Pixel height at the top of the view that Frame keeps clear of the instrument. For
        /// example, 216 on a 1080-high rect leaves a height fraction of 0.8.
        /// </summary>
        public float ChromeHeight { get; set; }
        public bool HintVisible => _hint;
        public string Notice { get; private set; } = string.Empty;
        /// <summary>
        /// Every input that rearranges the instrument checks this, so nothing moves while saving,
        /// after recovery or once examined.
        /// </summary>
        public bool Editable => Puzzle && !Puzzle.Busy && !Puzzle.Recovered && !Puzzle.State.Examined;
        private InvestigationMechanism Rig => Puzzle.Mechanism;

        /// <summary>
        /// Bit 29. The close-up camera culls to it, Hit and PlanePoint raycast against it, and
        /// scene lights have it removed while a view is open.
        /// </summary>
        private const int InstrumentLayerMask = 1 << 29;

        private RenderTexture _texture;
        private TMP_Text _notice;
        private RectTransform _noticePill;
        private Action _close, _showDiscovery;
        private AudioSource _audio;
        private AudioClip _turn, _paper, _latch, _success, _rattle;
        /// <summary>
        /// int.MinValue means no pointer is captured; the pointer handlers compare against it to
        /// ignore a second finger or button.
        /// </summary>
        private int _pointer = int.MinValue;
        private InvestigationControl _press;
        private Camera _pressCamera;
        private Vector2 _startScreen;
        private int _heldSlot = -1;
        private Vector3 _offset;
        /// <summary>
        /// _solvedAt and _discoveryAt use -1 for "not scheduled"; Update compares them against
        /// unscaled time.
        /// </summary>
        private float _lastAngle, _entered, _left, _solvedAt = -1f, _discoveryAt = -1f;
        private float _noticeUntil, _noticeRoom;
        /// <summary>
        /// _ringNearPivot marks that the last drag sample fell too close to the ring centre to give
        /// a stable angle.
        /// </summary>
        private bool _leaving, _hint, _dragging, _keyboardFocus, _focusedOnce, _recordAttempted, _ringNearPivot;
        private string _message;

        // The scene camera is switched off and scene lights are kept off the instrument layer while a view is open.
        private static Camera _sceneCamera;
        /// <summary>
        /// Keeps each affected light's original culling mask so the last view to close can put it
        /// back.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Light, int> SceneLightMasks = new();
        private static bool _sceneCameraWasEnabled;
        /// <summary>
        /// Number of views holding the scene-camera lease: the first one to open captures and
        /// changes scene state, and the last one to close restores it.
        /// </summary>
        private static int _cameraUsers;
        private bool _cameraLease;
        /// <summary>
        /// Reusable buffer for Frame. At most 12 points are fitted (4 base corners, 4 for press
        /// apparatus, 4 once examined), and Fit ignores any point past 32.
        /// </summary>
        private readonly Vector3[] _framePoints = new Vector3[32];

        public void Configure(InvestigationPuzzle puzzle, TMP_Text notice, Action close, Action showDiscovery = null)
        {
            Puzzle = puzzle;
            _notice = notice;
            _close = close;
            _showDiscovery = showDiscovery;
            // The pill background is the notice's parent, but only when that parent is not this
            // view itself; Refresh sizes it around the text.
            _noticePill = notice && notice.transform.parent != transform
                ? (RectTransform)notice.transform.parent : null;
            if (Application.isPlaying)
            {
                // The post-increment means only the first open view records Camera.main and masks
                // lights; later views just count themselves.
                if (_cameraUsers++ == 0)
                {
                    _sceneCamera = Camera.main;
                    _sceneCameraWasEnabled = _sceneCamera && _sceneCamera.enabled;
                    if (_sceneCamera) _sceneCamera.enabled = false;
                    foreach (var light in FindObjectsByType<Light>(FindObjectsInactive.Include,
                        FindObjectsSortMode.None))
                    {
                        // Lights that belong to a mechanism keep their mask so the instrument
                        // stays lit by its own lights.
                        if (!light.GetComponentInParent<InvestigationMechanism>())
                        {
                            SceneLightMasks[light] = light.cullingMask;
                            light.cullingMask &= ~InstrumentLayerMask;
                        }
                    }
                }
                _cameraLease = true;
            }
            // Frame resizes this texture to the on-screen pixel size whenever the two differ.
            _texture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32)
            {
                name = "Live instrument · " + puzzle.Definition.id,
                antiAliasing = 4
            };
            _texture.Create();
            GetComponent<RawImage>().texture = _texture;

            ViewCamera = new GameObject("Instrument close-up camera").AddComponent<Camera>();
            // Disabled so it draws only when RenderFrame calls Render, once per frame after the
            // pose is set.
            ViewCamera.enabled = false;
            ViewCamera.targetTexture = _texture;
            ViewCamera.fieldOfView = 32f;
            ViewCamera.nearClipPlane = 0.025f;
            ViewCamera.farClipPlane = 7f;
            ViewCamera.cullingMask = InstrumentLayerMask;
            ViewCamera.clearFlags = CameraClearFlags.SolidColor;
            ViewCamera.backgroundColor = new Color(.013f, .023f, .027f);
            ViewCamera.allowHDR = true;
            ViewCamera.allowMSAA = true;
            // Claims the mechanism; OnDisable releases it only if this view is still the owner.
            Rig.ViewOwner = this;
            Rig.SetInspecting(true);
            _entered = Time.unscaledTime;
            // Sounds exist only in play mode; outside it _audio stays null and Play does nothing.
            if (Application.isPlaying)
            {
                _audio = gameObject.AddComponent<AudioSource>();
                _audio.playOnAwake = false;
                _audio.spatialBlend = 0f;
                _turn = Sound("Machined detent", 180f, .11f, .28f);
                _paper = Sound("Paper and plaster", 440f, .15f, .62f);
                _latch = Sound("Lever release", 115f, .25f, .40f);
                _success = Sound("Examination held", 560f, .38f, .06f);
                _rattle = Sound("Unregistered stop", 82f, .16f, .35f);
            }
            // Prepare's result decides whether the latch sound plays on opening.
            if (Puzzle.State.Prepare()) Play(_latch);
            // If the puzzle is already solved but not yet saved, _solvedAt is backdated by 1 s so
            // the 0.9 s wait in Update has already passed and Record starts on the first Update.
            if (Puzzle.State.Examined && !Puzzle.Recovered) _solvedAt = Time.unscaledTime - 1f;
            // Start on the discovery control when examined, otherwise on the first control
            // Available accepts.
            SelectedControl = Puzzle.State.Examined
                ? Rig.FindControl(InvestigationControlKind.Discovery, 0)
                : Rig.Controls.FirstOrDefault(Available);
            Rig.Focus(null);
            RenderFrame(true);
            Refresh();
        }

        /// <summary>
        /// arrival eases from 0 to 1 over 0.55 s after Configure; while leaving it eases back to 0
        /// over 0.28 s. For example, 0.275 s after entering the input is 0.5 and SmoothStep gives
        /// 0.5. Frame uses the value to pull the camera back.
        /// </summary>
        public void RenderFrame(bool immediate = false)
        {
            if (!Puzzle || !ViewCamera || !isActiveAndEnabled) return;
            Rig.SetInspecting(true);
            Rig.Refresh(immediate);
            float arrival = immediate || !Application.isPlaying ? 1f
                : Mathf.SmoothStep(0f, 1f, (Time.unscaledTime - _entered) / .55f);
            if (_leaving) arrival = 1f - Mathf.SmoothStep(0f, 1f, (Time.unscaledTime - _left) / .28f);
            var rect = ((RectTransform)transform).rect;
            // Falls back to 1.9 when the rect has no height yet, which avoids dividing by zero.
            ViewCamera.aspect = rect.height > 0f ? rect.width / rect.height : 1.9f;
            Frame(rect, arrival);
            ViewCamera.Render();
            Refresh();
        }

        private void LateUpdate()
        {
            RenderFrame();
            // Closes once the 0.28 s exit move has finished. _close is cleared before it is
            // invoked, so later frames cannot call it again.
            if (_leaving && Time.unscaledTime - _left >= .28f)
            {
                var close = _close;
                _close = null;
                close?.Invoke();
            }
        }

        private void Update()
        {
            if (!Puzzle || _leaving) return;
            // The first Update selects this object in the EventSystem so keyboard and gamepad
            // input reach the view.
            if (!_focusedOnce)
            {
                _focusedOnce = true;
                if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
            }
            var keyboard = Keyboard.current;
            var gamepad = Gamepad.current;
            // Escape or the east button leaves, and nothing else is processed this frame.
            if (keyboard?.escapeKey.wasPressedThisFrame == true || gamepad?.buttonEast.wasPressedThisFrame == true) { Leave(); return; }
            if (keyboard?.hKey.wasPressedThisFrame == true || gamepad?.buttonNorth.wasPressedThisFrame == true) ToggleHint();
            if (keyboard?.tabKey.wasPressedThisFrame == true) Cycle(keyboard.shiftKey.isPressed ? -1 : 1);
            if (gamepad?.dpad.left.wasPressedThisFrame == true) Cycle(-1);
            if (gamepad?.dpad.right.wasPressedThisFrame == true) Cycle(1);
            if (keyboard?.qKey.wasPressedThisFrame == true || gamepad?.leftShoulder.wasPressedThisFrame == true) Adjust(-1);
            if (keyboard?.eKey.wasPressedThisFrame == true || gamepad?.rightShoulder.wasPressedThisFrame == true) Adjust(1);
            // While a UI Button holds selection, space and south are left to that button; F still
            // uses the selected control.
            bool focusedButton = EventSystem.current?.currentSelectedGameObject?.GetComponent<Button>();
            if (keyboard?.fKey.wasPressedThisFrame == true
                || (!focusedButton && (keyboard?.spaceKey.wasPressedThisFrame == true || gamepad?.buttonSouth.wasPressedThisFrame == true)))
                UseSelected();
            // Saves automatically 0.9 s after solving, and only once per view because
            // _recordAttempted stays set even if saving fails.
            if (Puzzle.State.Examined && !Puzzle.Busy && !_recordAttempted
                && _solvedAt >= 0 && Time.unscaledTime - _solvedAt >= .9f) Record();
            // Fires the scheduled discovery callback and skips this frame's Refresh, since the
            // callback may change or close the view.
            if (_discoveryAt >= 0 && Time.unscaledTime >= _discoveryAt)
            {
                _discoveryAt = -1f;
                _showDiscovery?.Invoke();
                return;
            }
            Refresh();
        }

        /// <summary>
        /// Splits controls by phase: before examination only non-discovery controls, afterwards
        /// only discovery ones. Initial selection, Cycle and Hit all filter through this.
        /// </summary>
        private bool Available(InvestigationControl c) => Puzzle.State.Examined
            ? c.Kind == InvestigationControlKind.Discovery
            : c.Kind != InvestigationControlKind.Discovery;

        /// <summary>
        /// Discovery controls record even when Editable is false. Every other kind needs Editable,
        /// and direction is the step passed to Turn.
        /// </summary>
        public void Tap(InvestigationControl control, int direction = 1)
        {
            if (!control || !Puzzle || Puzzle.Busy || _leaving) return;
            if (control.Kind == InvestigationControlKind.Discovery) { Record(); return; }
            if (!Editable) return;
            switch (control.Kind)
            {
                case InvestigationControlKind.Ring:
                    Puzzle.State.Turn(control.Index, direction);
                    Play(_turn);
                    break;
                case InvestigationControlKind.Fragment:
                    // Selection is cleared first, so a turned fragment does not leave a pending
                    // swap.
                    Puzzle.State.ClearSelection();
                    Puzzle.State.Turn(control.Index, direction);
                    Play(_paper);
                    break;
                case InvestigationControlKind.Strip:
                    // Values holds a strip index for each slot, so IndexOf finds the slot that
                    // holds this strip.
                    Puzzle.State.Select(Array.IndexOf(Puzzle.State.Values, control.Index));
                    Play(_paper);
                    break;
            }
            AfterChange();
        }

        /// <summary>
        /// Activating a fragment selects its slot (its position in Order) rather than turning it.
        /// All other kinds, and fragments that are not editable, fall through to a forward Tap.
        /// </summary>
        public void UseSelected()
        {
            if (!Puzzle || Puzzle.Busy || _leaving || !SelectedControl) return;
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
            if (SelectedControl.Kind == InvestigationControlKind.Fragment && Editable)
            {
                Puzzle.State.Select(Array.IndexOf(Puzzle.State.Order, SelectedControl.Index));
                Play(_paper);
                AfterChange();
            }
            else Tap(SelectedControl, 1);
        }

        public void Adjust(int direction)
        {
            if (!Editable || !SelectedControl) return;
            if (SelectedControl.Kind == InvestigationControlKind.Strip)
            {
                // A strip moves one slot by swapping with its neighbour. The target is clamped, so
                // with 5 slots a strip in slot 4 moved +1 gets target 4 and is swapped with its
                // own slot.
                int from = Array.IndexOf(Puzzle.State.Values, SelectedControl.Index);
                Puzzle.State.Swap(from, Mathf.Clamp(from + direction, 0, Puzzle.State.Values.Length - 1));
                Play(_paper);
                AfterChange();
            }
            else Tap(SelectedControl, direction);
        }

        public void Cycle(int direction)
        {
            if (Puzzle.Busy) return;
            var controls = Rig.Controls.Where(Available).ToArray();
            if (controls.Length == 0) return;
            int current = Array.IndexOf(controls, SelectedControl);
            // Adding the length keeps the modulo non-negative. If the selection is not in the
            // list, IndexOf gives -1: +1 lands on index 0, and with 4 controls -1 lands on
            // (−1−1+4)%4 = 2.
            current = (current + direction + controls.Length) % controls.Length;
            SelectControl(controls[current]);
        }

        public void SelectControl(InvestigationControl control)
        {
            SelectedControl = control;
            // Marks keyboard focus so a hover exit keeps highlighting this control instead of
            // clearing it.
            _keyboardFocus = true;
            Rig.Focus(control);
            if (Application.isPlaying && EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        private void AfterChange()
        {
            // Examine runs only when the arrangement is solved. When it succeeds, the solve time
            // starts Update's auto-record wait, the hint is hidden and selection moves to the
            // discovery control.
            if (Puzzle.State.ArrangementSolved && Puzzle.State.Examine())
            {
                _solvedAt = Time.unscaledTime;
                _hint = false;
                Play(_success);
                SelectedControl = Rig.FindControl(InvestigationControlKind.Discovery, 0);
                Rig.Focus(null);
            }
            Refresh();
        }

        public void ToggleHint()
        {
            _hint = !_hint;
            // Expires any timed message so the hint (or its absence) shows at once.
            _noticeUntil = 0f;
            Refresh();
            if (Application.isPlaying && EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        private void Say(string value, float seconds = 4.5f)
        {
            _message = value;
            _noticeUntil = Time.unscaledTime + seconds;
        }

        public void Refresh()
        {
            if (!Puzzle) return;
            // Priority order: saving text, then an unexpired message, then the hint (only before
            // examination), else nothing.
            string notice = Puzzle.Busy ? "Saving…"
                : !string.IsNullOrEmpty(_message) && Time.unscaledTime < _noticeUntil ? _message
                : _hint && !Puzzle.State.Examined ? Puzzle.Definition.hint
                : string.Empty;
            float room = _noticePill ? ((RectTransform)_noticePill.parent).rect.width : 0f;
            // Runs every frame, so it returns early unless the text or the available width
            // changed. This avoids redoing text layout each frame.
            if (notice == Notice && Mathf.Approximately(room, _noticeRoom)) return;
            Notice = notice;
            _noticeRoom = room;
            if (_notice)
            {
                _notice.text = notice;
                if (_noticePill)
                {
                    _noticePill.gameObject.SetActive(!string.IsNullOrEmpty(notice));
                    if (!string.IsNullOrEmpty(notice))
                    {
                        var frame = ((RectTransform)_noticePill.parent).rect;
                        float pad = _notice.fontSize * 1.1f;
                        // The pill is at least 120 wide and at most the smaller of 86% of its
                        // parent and 44 font sizes. With font 20 and a 1000 parent that is
                        // min(860, 880) = 860, with pad 22, so text wraps at 816.
                        float maxWidth = Mathf.Max(120f, Mathf.Min(frame.width * .86f, _notice.fontSize * 44f));
                        var size = _notice.GetPreferredValues(notice, maxWidth - pad * 2f, 0f);
                        _noticePill.sizeDelta = new Vector2(Mathf.Min(maxWidth, size.x + pad * 2f), size.y + pad * .9f);
                    }
                }
            }
        }

        /// <summary>
        /// _recordAttempted is set before anything else so Update does not try again. An already
        /// recovered puzzle just shows the discovery.
        /// </summary>
        public async void Record()
        {
            if (!Puzzle || Puzzle.Busy || !Puzzle.State.Examined || _leaving) return;
            _recordAttempted = true;
            if (Puzzle.Recovered) { _showDiscovery?.Invoke(); return; }
            // The awaited string is null on success and problem text otherwise. Busy stays true
            // meanwhile, so Refresh shows the saving notice.
            var record = Puzzle.Recover();
            Refresh();
            string problem = await record;
            // The view may have been destroyed during the await; Unity's overloaded equality
            // catches that.
            if (this == null)
                return;
            if (problem != null)
            {
                Play(_rattle);
                Say(problem, 8f);
            }
            else
            {
                Play(_success);
                // In play mode the discovery is shown 0.5 s later by Update. Outside play mode it
                // is scheduled at 0 and invoked directly below.
                if (isActiveAndEnabled && !_leaving) _discoveryAt = Application.isPlaying ? Time.unscaledTime + .5f : 0f;
            }
            Refresh();
            if (!Application.isPlaying && _discoveryAt >= 0f)
            {
                _discoveryAt = -1f;
                _showDiscovery?.Invoke();
            }
        }

        public void Leave()
        {
            // Drops any drag, then lets LateUpdate close after the exit move. Outside play mode it
            // closes straight away.
            if (_leaving) return;
            CancelDrag();
            _leaving = true;
            _left = Time.unscaledTime;
            Refresh();
            if (!Application.isPlaying)
            {
                var close = _close;
                _close = null;
                close?.Invoke();
            }
        }

        /// <summary>
        /// Converts the screen point into the RawImage's local rect, normalises it to 0..1 and
        /// casts a ray through the close-up camera. A press at the rect's centre becomes viewport
        /// (0.5, 0.5).
        /// </summary>
        private Ray PointerRay(Vector2 screen, Camera eventCamera)
        {
            var rect = (RectTransform)transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screen, eventCamera, out var point);
            return ViewCamera.ViewportPointToRay(new Vector3((point.x - rect.rect.xMin) / rect.rect.width,
                (point.y - rect.rect.yMin) / rect.rect.height, 0f));
        }

        public InvestigationControl Hit(PointerEventData data)
        {
            if (!ViewCamera || !Puzzle) return null;
            // Chart-plotter arms are picked in screen space first. Otherwise the nearest collider
            // within 8 units on the instrument layer wins, if its control belongs to this rig and
            // is available now.
            if (IsChartPlotter && Editable)
            {
                var arm = HitChartArm(data);
                if (arm) return arm;
            }
            // Move events carry no press camera, so the enter camera is used instead.
            foreach (var h in Physics.RaycastAll(PointerRay(data.position, data.pressEventCamera ?? data.enterEventCamera),
                8f, InstrumentLayerMask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
            {
                var c = h.collider.GetComponentInParent<InvestigationControl>();
                if (c && c.Owner == Rig && Available(c)) return c;
            }
            return null;
        }

        /// <summary>
        /// Intersects the pointer ray with a plane parallel to the rig's top at the given local
        /// height and returns the hit in rig-local space. It returns false when the ray misses the
        /// plane.
        /// </summary>
        private bool PlanePoint(Vector2 screen, Camera eventCamera, float height, out Vector3 local)
        {
            var ray = PointerRay(screen, eventCamera);
            var plane = new Plane(Rig.transform.up, Rig.transform.TransformPoint(new Vector3(0f, height, 0f)));
            if (plane.Raycast(ray, out float distance))
            {
                local = Rig.transform.InverseTransformPoint(ray.GetPoint(distance));
                return true;
            }
            local = default;
            return false;
        }

        /// <summary>
        /// Movement allowed before a press becomes a drag: 6% of screen DPI, at least 10 pixels. At
        /// 326 dpi this is about 19.6 pixels.
        /// </summary>
        private static float TapSlop => Mathf.Max(10f, Screen.dpi > 0f ? Screen.dpi * .06f : 10f);

        public void OnPointerMove(PointerEventData data)
        {
            // Hover highlighting works only with no captured pointer and outside IosExperience.
            // Over empty space it falls back to the keyboard selection.
            if (_pointer != int.MinValue || _leaving || !Puzzle || Puzzle.Busy || IosExperience.Enabled) return;
            Rig.Focus(Hit(data) ?? (_keyboardFocus ? SelectedControl : null));
        }
        public void OnPointerExit(PointerEventData data) { if (_pointer == int.MinValue && Puzzle) Rig.Focus(_keyboardFocus ? SelectedControl : null); }

        public void OnPointerDown(PointerEventData data)
        {
            if (_pointer != int.MinValue || _leaving || !Puzzle || Puzzle.Busy) return;
            var control = Hit(data);
            if (!control) return;
            _keyboardFocus = false;
            SelectedControl = control;
            if (IosExperience.Enabled) Rig.Focus(null);
            // A right click taps backwards at once. Only the left button is captured for a tap or
            // drag.
            if (data.button == PointerEventData.InputButton.Right) { Tap(control, -1); return; }
            if (data.button != PointerEventData.InputButton.Left) return;
            _pointer = data.pointerId;
            _press = control;
            _pressCamera = data.pressEventCamera;
            _startScreen = data.position;
            _dragging = false;
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnDrag(PointerEventData data)
        {
            if (_pointer != data.pointerId || !_press || _leaving || !Editable) return;
            if (!_dragging)
            {
                // Until the pointer moves TapSlop from the press, the gesture stays a possible
                // tap. A failed BeginDrag is retried on the next move.
                if ((data.position - _startScreen).magnitude < TapSlop) return;
                if (!BeginDrag()) return;
            }
            if (_press.Kind == InvestigationControlKind.Ring)
            {
                if (!PlanePoint(data.position, _pressCamera, RingHeight(_press.Index), out var p)) return;
                var vector = p - Rig.RingCenter(_press.Index);
                // 0.0036 is 0.06 squared: within 0.06 of the ring centre the angle jumps wildly,
                // so the sample is only flagged.
                if (new Vector2(vector.x, vector.z).sqrMagnitude < .0036f)
                {
                    _ringNearPivot = true;
                    return;
                }
                float angle = Mathf.Atan2(vector.x, vector.z) * Mathf.Rad2Deg;
                // The sample after a near-centre one sets a new reference angle without rotating,
                // so the jump is not applied.
                if (!_ringNearPivot) Rig.HeldRingAngle += Mathf.DeltaAngle(_lastAngle, angle);
                _ringNearPivot = false;
                _lastAngle = angle;
                int steps = Puzzle.Definition.steps;
                // Rounds the accumulated angle to whole steps and wraps it into 0..steps−1. With
                // 12 steps (30° each), −40° rounds to −1, and (−1 % 12 + 12) % 12 gives 11.
                int target = ((Mathf.RoundToInt(Rig.HeldRingAngle / (360f / steps)) % steps) + steps) % steps;
                if (target != Puzzle.State.Values[_press.Index])
                {
                    // Turns by the difference so the state value matches the dragged position.
                    Puzzle.State.Turn(_press.Index, target - Puzzle.State.Values[_press.Index]);
                    Play(_turn);
                }
            }
            else if (PlanePoint(data.position, _pressCamera, .17f, out var local))
            {
                // The held piece follows the pointer plus its grab offset, at a fixed height and
                // clamped to a rectangle in rig space.
                Rig.HeldPoint = new Vector3(Mathf.Clamp(local.x + _offset.x, -.83f, .55f), .165f,
                    Mathf.Clamp(local.z + _offset.z, -.39f, .53f));
            }
        }

        private bool BeginDrag()
        {
            // Sets up the rig's held state for the pressed control. It returns false if the start
            // point does not meet the plane or the kind cannot be dragged.
            switch (_press.Kind)
            {
                case InvestigationControlKind.Ring:
                {
                    if (!PlanePoint(_startScreen, _pressCamera, RingHeight(_press.Index), out var grabbed)) return false;
                    var grabbedOffset = grabbed - Rig.RingCenter(_press.Index);
                    _ringNearPivot = new Vector2(grabbedOffset.x, grabbedOffset.z).sqrMagnitude < .0036f;
                    _lastAngle = Mathf.Atan2(grabbedOffset.x, grabbedOffset.z) * Mathf.Rad2Deg;
                    Rig.HeldRing = _press.Index;
                    // Starts from the ring part's current rotation so drag deltas continue from
                    // where the ring sits.
                    Rig.HeldRingAngle = Rig.Parts[_press.Index].localEulerAngles.y;
                    break;
                }
                case InvestigationControlKind.Fragment:
                case InvestigationControlKind.Strip:
                {
                    if (!PlanePoint(_startScreen, _pressCamera, .17f, out var start)) return false;
                    // Tiles puzzles find the piece's slot in Order, other kinds in Values.
                    _heldSlot = Array.IndexOf(Puzzle.Definition.kind == "tiles" ? Puzzle.State.Order : Puzzle.State.Values,
                        _press.Index);
                    Puzzle.State.ClearSelection();
                    // The offset keeps the piece from jumping so its grab point sits under the
                    // pointer.
                    _offset = Rig.SlotPoint(_heldSlot) - start;
                    Rig.HeldSlot = _heldSlot;
                    Rig.HeldPoint = Rig.SlotPoint(_heldSlot);
                    Play(_paper);
                    break;
                }
                default:
                    return false;
            }
            _dragging = true;
            return true;
        }

        private float RingHeight(int index) => Rig.RingCenter(index).y + (IsChartPlotter ? .028f : .03f);

        public void OnPointerUp(PointerEventData data)
        {
            if (_pointer != data.pointerId) return;
            // State is copied before CancelDrag clears it. Ring drags have already changed the
            // state while moving, so release only needs AfterChange.
            var control = _press; bool wasDrag = _dragging; int heldSlot = _heldSlot; var held = Rig.HeldPoint;
            CancelDrag();
            if (!control || Puzzle.Busy || _leaving) { Refresh(); return; }
            if (!wasDrag) { Tap(control); return; }
            if ((control.Kind == InvestigationControlKind.Fragment || control.Kind == InvestigationControlKind.Strip) && Editable)
            {
                int target = Rig.NearestSlot(held);
                // NearestSlot returning a negative value, or the piece's own slot, leaves the
                // order unchanged.
                if (target >= 0 && target != heldSlot) { Puzzle.State.Swap(heldSlot, target); Play(_paper); }
                AfterChange();
            }
            else AfterChange();
        }

        public void OnScroll(PointerEventData data)
        {
            if (Mathf.Abs(data.scrollDelta.y) < .01f || !Editable) return;
            var control = Hit(data);
            // Tiny scroll deltas are ignored and strips cannot be scrolled. Scrolling up turns +1
            // and down −1.
            if (control && control.Kind != InvestigationControlKind.Strip) Tap(control, data.scrollDelta.y > 0f ? 1 : -1);
        }

        /// <summary>
        /// Turns off the EventSystem drag threshold so OnDrag sees every movement; TapSlop applies
        /// the threshold here instead.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData data) => data.useDragThreshold = false;

        /// <summary>
        /// Losing focus or pausing drops the drag so no piece stays held without a pointer.
        /// </summary>
        private void OnApplicationFocus(bool focused) { if (!focused) CancelDrag(); }
        private void OnApplicationPause(bool paused) { if (paused) CancelDrag(); }

        private void CancelDrag()
        {
            _pointer = int.MinValue;
            _press = null;
            _dragging = false;
            _heldSlot = -1;
            // Releases the rig's held slot and ring too, so Refresh on the rig stops drawing a
            // held piece.
            if (Puzzle && Rig) Rig.HeldSlot = Rig.HeldRing = -1;
        }

        private void Play(AudioClip clip) { if (_audio && clip) _audio.PlayOneShot(clip, .3f); }

        private static AudioClip Sound(string name, float frequency, float seconds, float noise)
        {
            // Builds a mono 22050 Hz clip from two sine partials plus noise from a fixed seed, so
            // every run sounds the same. A 0.11 s sound has 2425 samples.
            var samples = new float[(int)(22050 * seconds)];
            var random = new System.Random(74);
            for (int i = 0; i < samples.Length; i++)
            {
                // The envelope rises to full over 2 ms (t·500 reaches 1 at 0.002 s) and then
                // decays, faster when noise is above 0.3.
                float t = (float)i / 22050, envelope = Mathf.Min(t * 500f, 1f) * Mathf.Exp(-t * (noise > .3f ? 20 : 12));
                samples[i] = (Mathf.Sin(t * frequency * 6.283f) * .42f + Mathf.Sin(t * frequency * 9.731f) * .12f
                    + ((float)random.NextDouble() * 2f - 1f) * noise) * envelope;
            }
            var clip = AudioClip.Create(name, samples.Length, 1, 22050, false);
            clip.SetData(samples, 0);
            return clip;
        }

        private void OnDisable()
        {
            CancelDrag();
            // Gives the mechanism back only if no other view has claimed it since.
            if (Puzzle && Rig && Rig.ViewOwner == this)
            {
                Rig.SetInspecting(false);
                Rig.ViewOwner = null;
            }
            if (_cameraLease)
            {
                _cameraLease = false;
                // The last leaseholder restores the scene camera's earlier enabled state and every
                // stored light mask, skipping lights destroyed meanwhile.
                if (--_cameraUsers == 0)
                {
                    if (_sceneCamera) _sceneCamera.enabled = _sceneCameraWasEnabled;
                    _sceneCamera = null;
                    foreach (var item in SceneLightMasks)
                        if (item.Key) item.Key.cullingMask = item.Value;
                    SceneLightMasks.Clear();
                }
            }
        }

        private void OnDestroy()
        {
            if (ViewCamera)
            {
                // The camera is detached from the texture before either is destroyed.
                ViewCamera.targetTexture = null;
                Dispose(ViewCamera.gameObject);
            }
            if (_texture)
            {
                _texture.Release();
                Dispose(_texture);
            }
            Dispose(_turn); Dispose(_paper); Dispose(_latch); Dispose(_success); Dispose(_rattle);
        }

        private static void Dispose(UnityEngine.Object item)
        {
            if (!item) return;
            // Destroy is deferred and works only in play mode; edit mode needs DestroyImmediate.
            if (Application.isPlaying) Destroy(item);
            else DestroyImmediate(item);
        }

        private bool IsChartPlotter => Puzzle && Puzzle.Definition.apparatus == "chart_plotter";
        /// <summary>
        /// Scales the chart-arm touch radius: 18 pixels under IosExperience, 36 otherwise.
        /// </summary>
        private static float UiScale => IosExperience.Enabled ? 1f : 2f;

        /// <summary>
        /// Places the camera at a fixed angle and finds the shortest distance along its view at
        /// which every fitted point lies inside the clip bounds. It then centres the points
        /// laterally, applies the arrival pull-back and resizes the render target.
        /// </summary>
        private void Frame(Rect rect, float arrival)
        {
            // A close-up replaces zoom: apply one constant perspective to every
            // instrument and every screen-size change.
            ViewCamera.fieldOfView = 32f;
            var trans = ViewCamera.transform;
            var position = Rig.transform.TransformPoint(InvestigationMechanism.LocalCamera);
            var aim = Rig.transform.TransformPoint(InvestigationMechanism.LocalAim);
            trans.rotation = Quaternion.LookRotation(aim - position, Rig.transform.up);
            float heightFraction = 1f - ChromeHeight / Mathf.Max(1f, rect.height);
            // On notched iPhones keep the instrument clear of rounded corners and
            // the home-indicator swipe zone below the safe landscape area.
            float bottomFraction = .03f;
            float clipRight = .96f;
            float clipLeft = -.96f;
            if (IosExperience.Enabled && Screen.width > 0 && Screen.height > 0)
            {
                var safe = Screen.safeArea;
                if (safe.width > 0f && safe.height > 0f)
                {
                    // The safe area cuts into the usable rect: the top loses the unsafe fraction,
                    // the bottom keeps the safe inset plus 2%, and each side goes into −1..1 terms
                    // with a 1% margin. A 132-pixel left inset on a 2532 width gives
                    // 2·(0.0521+0.01)−1 ≈ −0.876.
                    heightFraction -= 1f - safe.yMax / Screen.height;
                    bottomFraction = Mathf.Max(bottomFraction, safe.yMin / Screen.height + .02f);
                    clipLeft = Mathf.Max(clipLeft, 2f * (safe.xMin / Screen.width + .01f) - 1f);
                    clipRight = Mathf.Min(clipRight, 2f * (safe.xMax / Screen.width - .01f) - 1f);
                }
            }

            // A camera view must fit its visible elements on any iPhone aspect.
            float halfHeight = Mathf.Tan(ViewCamera.fieldOfView * .5f * Mathf.Deg2Rad), distance = 0f;
            float halfWidth = halfHeight * ViewCamera.aspect;
            float clipTop = 2f * heightFraction - 1f;
            float clipBottom = 2f * bottomFraction - 1f;
            int count = 0;
            var focus = Rig.transform.TransformPoint(new Vector3(0f, .15f, 0f));
            var right = trans.right;
            var up = trans.up;
            var forward = trans.forward;
            // Stores each point relative to the focus in camera axes (x right, y up, z depth). It
            // also raises the distance so every point stays at least 0.05 in front of the camera.
            void Fit(Vector3 point)
            {
                if (count >= _framePoints.Length) return;
                var relative = Rig.transform.TransformPoint(point) - focus;
                float depth = Vector3.Dot(relative, forward);
                _framePoints[count++] = new Vector3(Vector3.Dot(relative, right), Vector3.Dot(relative, up), depth);
                distance = Mathf.Max(distance, .05f - depth);
            }
            foreach (float x in new[] { -1.03f, 1.03f }) foreach (float z in new[] { -.6f, .58f })
                Fit(new Vector3(x, .14f, z));
            if (Puzzle.Definition.apparatus.EndsWith("press")) foreach (float x in new[] { -.75f, .63f })
                foreach (float z in new[] { .3f, .46f }) Fit(new Vector3(x, .62f, z));
            if (Puzzle.State.Examined) foreach (float x in new[] { .64f, 1.02f })
                foreach (float z in new[] { -.78f, -.42f }) Fit(new Vector3(x, .32f, z));
            // All construction extremes may pair differently across the final view
            // frustum, so solve against the exact pairwise requirements.
            for (int i = 0; i < count; i++) for (int j = 0; j < count; j++)
            {
                var a = _framePoints[i]; var b = _framePoints[j];
                // For a camera at distance d behind the focus, a point's depth is d+z. Fitting
                // point a against the right edge and b against the left edge with one shared
                // offset requires a.x−b.x ≤ hw·(clipRight·(d+a.z) − clipLeft·(d+b.z)), and solving
                // for d gives this bound.
                distance = Mathf.Max(distance, (a.x - b.x - halfWidth * (clipRight * a.z - clipLeft * b.z))
                    / (halfWidth * (clipRight - clipLeft)));
                // Same bound vertically: clipTop is the top edge and clipBottom
                // the bottom edge in viewport -1..1 terms, so a chrome bar of 20% of the height
                // gives a top edge of 0.6 and the default bottom of 0.03 gives -0.94.
                distance = Mathf.Max(distance, (a.y - b.y - halfHeight * (clipTop * a.z - clipBottom * b.z))
                    / (halfHeight * (clipTop - clipBottom)));
            }
            // With the distance fixed, each point limits the lateral offset from one side. The
            // camera sits midway between the tightest limits on each axis.
            float minRight = float.NegativeInfinity, maxLeft = float.PositiveInfinity;
            float minUp = float.NegativeInfinity, maxDown = float.PositiveInfinity;
            for (int i = 0; i < count; i++)
            {
                var point = _framePoints[i];
                float depth = distance + point.z;
                minRight = Mathf.Max(minRight, point.x - clipRight * halfWidth * depth);
                maxLeft = Mathf.Min(maxLeft, point.x - clipLeft * halfWidth * depth);
                minUp = Mathf.Max(minUp, point.y - clipTop * halfHeight * depth);
                maxDown = Mathf.Min(maxDown, point.y - clipBottom * halfHeight * depth);
            }
            // Before arrival completes, the camera sits up to 35% farther back and 0.12 higher,
            // easing in to the fitted pose.
            float outward = 1f - arrival;
            trans.position = focus - forward * distance * (1f + .35f * outward)
                + right * ((minRight + maxLeft) * .5f)
                + up * ((minUp + maxDown) * .5f + .12f * outward);

            // The render target follows the on-screen pixel size, capped at 2048 on its longer side.
            var ownerCanvas = GetComponentInParent<Canvas>();
            float scale = ownerCanvas ? ownerCanvas.scaleFactor : 1f;
            // For example, a 1280×720 rect at scale factor 2 is 2560×1440 pixels; the cap of 2048
            // gives a scale of 0.8, so the texture becomes 2048×1152.
            float textureScale = Mathf.Min(1f, 2048f / Mathf.Max(1f, Mathf.Max(rect.width * scale, rect.height * scale)));
            int width = Mathf.Max(16, Mathf.RoundToInt(rect.width * scale * textureScale));
            int height = Mathf.Max(16, Mathf.RoundToInt(rect.height * scale * textureScale));
            if (_texture.width != width || _texture.height != height)
            {
                // The texture must be released and detached before its size can change, then
                // reattached.
                ViewCamera.targetTexture = null;
                _texture.Release();
                _texture.width = width;
                _texture.height = height;
                _texture.Create();
                ViewCamera.targetTexture = _texture;
            }
        }

        private Vector2 ViewPoint(Vector3 world)
        {
            // Maps a world point into the same rect-local coordinates that
            // ScreenPointToLocalPointInRectangle gives for the pointer.
            var point = ViewCamera.WorldToViewportPoint(world);
            var rect = ((RectTransform)transform).rect;
            return new Vector2(rect.xMin + point.x * rect.width, rect.yMin + point.y * rect.height);
        }

        /// <summary>Screen-space touch target: the visible arm nearest to the press, within a fixed radius.</summary>
        private InvestigationControl HitChartArm(PointerEventData data)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, data.position,
                data.pressEventCamera, out var point);
            // best starts at the radius, so only arms closer than it can win.
            float extent = 18f * UiScale, best = extent;
            int hit = -1;
            // The loop runs from the last part down, and the test is strictly closer, so on equal
            // distances the higher index wins.
            for (int i = Rig.Parts.Length - 1; i >= 0; i--)
            {
                // Each arm is a segment between two fixed points on its part, projected into the
                // view.
                var start = ViewPoint(Rig.Parts[i].TransformPoint(new Vector3(0f, .028f, .100f)));
                var end = ViewPoint(Rig.Parts[i].TransformPoint(new Vector3(0f, .028f, .410f)));
                var axis = end - start;
                // Projects the press onto the arm segment, clamped to its ends. A zero-length arm
                // uses its start point.
                float along = axis.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - start, axis) / axis.sqrMagnitude) : 0f;
                float distance = Vector2.Distance(point, start + along * axis);
                if (distance < best) { best = distance; hit = i; }
            }
            // The winning part index picks the Ring control with that index.
            return hit < 0 ? null : Rig.FindControl(InvestigationControlKind.Ring, hit);
        }
    }
}
