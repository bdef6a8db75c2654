/*
 * Each frame, unless a dialogue, inventory or case modal is open, picks the best-scoring NPC or
 * environment object that is in range and on screen, and fades in a prompt naming it. E, the
 * gamepad south button or a click on the prompt calls Interact, which activates the focused object
 * or starts dialogue with the focused NPC. When IosExperience is enabled, InteractAtScreenPoint
 * offers a tap path that acts on the first object under the touch. Activation text appears in an
 * observation card that fades out after a set time. Both cards are built in code at Start and
 * faded in LateUpdate.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using MurderMystery.UI;
using MurderMystery.NPC;
using MurderMystery.Core;
using MurderMystery.Mobile;

namespace MurderMystery.Player
{
    /// <summary>
    /// Finds a nearby talkable NPC and opens the existing dialogue flow with E,
    /// XInput A, or the mobile tap area.
    /// </summary>
    public class PlayerInteraction : MonoBehaviour
    {
        /// <summary>
        /// World-unit reach shared by NPC distance checks, item CanReach calls, taps and the editor
        /// gizmo.
        /// </summary>
        [SerializeField] private float interactionRange = 3f;

        /// <summary>
        /// Filled at Start and refetched only while null.
        /// </summary>
        private NPCController[] _npcs;
        private NPCController _nearbyNpc;
        private EnvironmentInteractable _nearbyEnvironment;
        private CanvasGroup _prompt;
        private TextMeshProUGUI _promptName;
        private TextMeshProUGUI _promptRole;
        private TextMeshProUGUI _inputKey;
        private Camera _view;
        /// <summary>
        /// Picks the "A" or "E" key label in LateUpdate.
        /// </summary>
        private bool _usingGamepad;
        private CanvasGroup _observation;
        private TextMeshProUGUI _observationText;
        /// <summary>
        /// Compared with unscaled time, so the card still times out while timeScale is 0.
        /// </summary>
        private float _observationUntil;

        public NPCController NearbyNpc => _nearbyNpc;
        public EnvironmentInteractable NearbyEnvironment => _nearbyEnvironment;
        private static bool InputBlocked => NPCDialogueUI.IsOpen || InventoryUI.IsOpen
            || CaseFlowUI.IsModalOpen;

        private void Start()
        {
            _npcs = FindObjectsByType<NPCController>(FindObjectsSortMode.None);
            _view = Camera.main;
            BuildPrompt();
        }

        private void Update()
        {
            // Clearing focus here hides the prompt and releases the item's highlight while a modal
            // is up.
            if (InputBlocked)
            {
                _nearbyNpc = null;
                SetEnvironmentFocus(null);
                return;
            }

            CheckForNearbyNpc();
            CheckInteract();
        }

        private void CheckInteract()
        {
            var keyboard = Keyboard.current;
            var gamepad  = Gamepad.current;

            // A squared magnitude of 0.1 means a stick deflection of about 0.32. Keyboard and
            // mouse are checked afterwards, so if both kinds of input come in the same frame, the
            // E label wins. A held right mouse button also counts, not only a new press.
            if (gamepad != null
                && (gamepad.leftStick.ReadValue().sqrMagnitude > 0.1f
                    || gamepad.rightStick.ReadValue().sqrMagnitude > 0.1f
                    || gamepad.buttonSouth.wasPressedThisFrame))
                _usingGamepad = true;

            if ((keyboard != null && keyboard.anyKey.wasPressedThisFrame)
                || (Mouse.current != null
                    && (Mouse.current.leftButton.wasPressedThisFrame
                        || Mouse.current.rightButton.isPressed)))
                _usingGamepad = false;

            bool eKey = keyboard != null && keyboard.eKey.wasPressedThisFrame;
            bool gpA  = Gamepad.current != null && Gamepad.current.buttonSouth.wasPressedThisFrame;
            if (eKey || gpA) Interact();
        }

        public void Interact()
        {
            // Focus is recomputed first, so a prompt click acts on the current target. An
            // environment focus takes precedence, though CheckForNearbyNpc already clears the NPC
            // whenever an item is chosen.
            if (InputBlocked) return;

            CheckForNearbyNpc();
            if (_nearbyEnvironment != null)
            {
                _observationText.text = _nearbyEnvironment.Activate(transform);
                _observationUntil = Time.unscaledTime + 5.5f;
                return;
            }
            _nearbyNpc?.StartDialogue();
        }

        /// <summary>
        /// Lets other components post a message; it is ignored until BuildPrompt has created the
        /// text.
        /// </summary>
        public void ShowObservation(string message)
        {
            if (_observationText == null) return;
            _observationText.text = message;
            _observationUntil = Time.unscaledTime + 5.5f;
        }

        /// <summary>
        /// RaycastAll returns hits unordered, so they are sorted by distance. The player's own
        /// colliders are skipped, and the first remaining hit decides the result. An NPC that is
        /// out of range or hidden gets a 3-second hint, and true means an action started. A
        /// reachable item is activated; any other object blocks the tap.
        /// </summary>
        public bool InteractAtScreenPoint(Vector2 point)
        {
            if (!IosExperience.Enabled || InputBlocked) return false;
            if (_view == null) _view = Camera.main;
            if (_view == null) return false;
            var hits = Physics.RaycastAll(_view.ScreenPointToRay(point), 100f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                if (h.transform.IsChildOf(transform)) continue;
                var npc = h.transform.GetComponentInParent<NPCController>();
                if (npc != null)
                {
                    if (npc.isActiveAndEnabled && npc.CanInteract
                        && Vector3.Distance(transform.position, npc.transform.position) < interactionRange
                        && HasSightlineTo(npc))
                    { npc.StartDialogue(); return true; }
                    if (_observationText != null)
                    {
                        _observationText.text = "Move closer to speak with " + npc.NpcName + ".";
                        _observationUntil = Time.unscaledTime + 3f;
                    }
                    return false;
                }
                var item = h.transform.GetComponentInParent<EnvironmentInteractable>();
                if (item != null && item.CanReach(transform.position + Vector3.up * 0.35f, transform, interactionRange))
                {
                    _observationText.text = item.Activate(transform);
                    _observationUntil = Time.unscaledTime + 5.5f;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// A lower score wins. An NPC must be within range, on screen (finite score) and in line of
        /// sight. The raycast runs last, and only for NPCs that already beat the best score.
        /// </summary>
        private void CheckForNearbyNpc()
        {
            if (_npcs == null) _npcs = FindObjectsByType<NPCController>(FindObjectsSortMode.None);
            NPCController closest = null;
            float closestScore = float.PositiveInfinity;
            foreach (var npc in _npcs)
            {
                if (npc == null || !npc.isActiveAndEnabled || !npc.CanInteract) continue;
                float d = Vector3.Distance(transform.position, npc.transform.position);
                // Aims 0.4 above the NPC's pivot when scoring.
                float score = FocusScore(npc.transform.position + Vector3.up * 0.4f, d, npc == _nearbyNpc);
                if (d < interactionRange && score < closestScore && HasSightlineTo(npc))
                {
                    closest = npc;
                    closestScore = score;
                }
            }
            _nearbyNpc = closest;
            EnvironmentInteractable closestItem = null;
            var reachOrigin = transform.position + Vector3.up * 0.35f;
            // closestScore carries over from the NPC loop, so an item must outscore the best NPC.
            // Choosing it clears the NPC focus.
            foreach (var item in EnvironmentInteractable.Active)
            {
                if (!item.CanReach(reachOrigin, transform, interactionRange)) continue;
                float d = Vector3.Distance(reachOrigin, item.FocusPoint.position);
                float score = FocusScore(item.FocusPoint.position, d, item == _nearbyEnvironment);
                if (score < closestScore)
                {
                    closestItem = item;
                    closestScore = score;
                }
            }
            SetEnvironmentFocus(closestItem);
            if (closestItem != null) _nearbyNpc = null;
        }

        /// <summary>
        /// Returns infinity for points in front of the near plane or within 2% of the viewport
        /// edge. Otherwise it blends distance with offset from a spot just below screen centre,
        /// with vertical offset weighted by 0.65. Example: distance 2 at viewport (0.7, 0.48) gives
        /// center 0.2, so 0.8 + 0.48 = 1.28. The current target subtracts 0.18, down to 1.10, so
        /// focus does not flicker between near-equal candidates. With no camera, raw distance is
        /// used.
        /// </summary>
        private float FocusScore(Vector3 point, float distance, bool current)
        {
            if (_view == null) _view = Camera.main;
            if (_view == null) return distance;
            var vp = _view.WorldToViewportPoint(point);
            if (vp.z <= _view.nearClipPlane || vp.x < 0.02f || vp.x > 0.98f || vp.y < 0.02f || vp.y > 0.98f)
                return float.PositiveInfinity;
            float center = new Vector2(vp.x - 0.5f, (vp.y - 0.48f) * 0.65f).magnitude;
            return distance * 0.4f + center * 2.4f - (current ? 0.18f : 0f);
        }

        /// <summary>
        /// Casts between points 0.35 above each pivot and ignores triggers. Any hit outside the
        /// player's or the NPC's hierarchy blocks the line.
        /// </summary>
        private bool HasSightlineTo(NPCController npc)
        {
            var eye = transform.position + Vector3.up * 0.35f;
            var npcEye = npc.transform.position + Vector3.up * 0.35f;
            var delta = npcEye - eye;
            foreach (var hit in Physics.RaycastAll(
                eye, delta.normalized, delta.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                if (hit.transform.IsChildOf(transform) || hit.transform.IsChildOf(npc.transform))
                    continue;
                return false;
            }
            return true;
        }

        private void SetEnvironmentFocus(EnvironmentInteractable item)
        {
            // SetFocused is called only when the target changes, so each item gets one false/true
            // pair for each change.
            if (_nearbyEnvironment == item) return;
            _nearbyEnvironment?.SetFocused(false);
            _nearbyEnvironment = item;
            _nearbyEnvironment?.SetFocused(true);
        }

        private void LateUpdate()
        {
            if (_prompt == null) return;
            bool visible = (_nearbyNpc != null || _nearbyEnvironment != null) && !InputBlocked;
            // At 8 per second a full fade takes 0.125 s. Raycasts and interactivity switch at
            // once, so a prompt that is fading out cannot be clicked.
            _prompt.alpha = Mathf.MoveTowards(_prompt.alpha, visible ? 1f : 0f, Time.unscaledDeltaTime * 8f);
            _prompt.blocksRaycasts = _prompt.interactable = visible;
            if (visible)
            {
                _inputKey.text = IosExperience.Enabled ? "TAP" : (_usingGamepad ? "A" : "E");
                _promptName.text = _nearbyEnvironment != null ? _nearbyEnvironment.PromptLabel : "Speak with " + _nearbyNpc.NpcName;
                // The object's state decides the role line: a moving object shows Opening/Closing
                // by IsOpen, an open walk-in shows the passage text, a reveal object shows the
                // search text, and anything else the closer-look text. An NPC shows its NpcRole.
                _promptRole.text = _nearbyEnvironment != null
                    ? (_nearbyEnvironment.IsMoving ? (_nearbyEnvironment.IsOpen ? "Opening…" : "Closing…")
                        : (_nearbyEnvironment.IsWalkIn && _nearbyEnvironment.IsOpen ? "PASSAGE DISCOVERED"
                        : (_nearbyEnvironment.IsReveal ? "SEARCH THE ROOM" : "TAKE A CLOSER LOOK")))
                    : _nearbyNpc.NpcRole;
            }
            // Stays hidden while input is blocked, even if display time remains.
            if (_observation != null)
                _observation.alpha = Mathf.MoveTowards(
                    _observation.alpha, Time.unscaledTime < _observationUntil && !InputBlocked ? 1f : 0f, Time.unscaledDeltaTime * 6f);
        }

        private void BuildPrompt()
        {
            // A screen-space overlay canvas parented to the player, sorted at 45, scaling from
            // 1920x1080 with a 0.5 width/height match. On iOS, content goes inside a safe-area
            // container.
            var root = new GameObject("InteractionCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            root.transform.SetParent(transform, false);
            var canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 45;
            var scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            if (IosExperience.Enabled) IosSafeArea.Configure(scaler, false);
            var layout = IosExperience.Enabled ? IosSafeArea.Create(root.transform, false) : root.transform;

            var card = ArtDecoTheme.CreateImage("SpeakPrompt", layout, ArtDecoTheme.Lacquer);
            var rt = card.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(.5f, 0);
            rt.pivot = new Vector2(.5f, 0);
            rt.anchoredPosition = new Vector2(0, 32);
            rt.sizeDelta = IosExperience.Enabled ? new Vector2(340, 66) : new Vector2(470, 78);
            if (IosExperience.Enabled) rt.anchoredPosition = new Vector2(0, 40f);
            ArtDecoTheme.StyleCard(card, false);
            card.raycastTarget = true;
            var button = card.gameObject.AddComponent<Button>();
            button.targetGraphic = card;
            ArtDecoTheme.StyleButton(button, ArtDecoTheme.Lacquer, false);
            // The prompt is itself a button, so tapping or clicking it takes the same path as E.
            button.onClick.AddListener(Interact);
            _prompt = card.gameObject.AddComponent<CanvasGroup>();
            _prompt.alpha = 0f;
            _prompt.blocksRaycasts = _prompt.interactable = false;

            var key = ArtDecoTheme.CreateImage("TalkKey", rt, ArtDecoTheme.Card);
            key.rectTransform.anchorMin = key.rectTransform.anchorMax = new Vector2(0, .5f);
            key.rectTransform.pivot = new Vector2(0, .5f);
            key.rectTransform.anchoredPosition = new Vector2(17, 0);
            key.rectTransform.sizeDelta = new Vector2(42, 42);
            ArtDecoTheme.StylePanel(key, false);
            // "E" is only the starting label; LateUpdate rewrites it every visible frame.
            _inputKey = Text("Key", key.transform, "E", IosExperience.Enabled ? 12 : 19, ArtDecoTheme.Gold,
                Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, TextAlignmentOptions.Center);
            _promptName = Text("TalkName", rt, "", IosExperience.Enabled ? 16 : 20, ArtDecoTheme.Ivory, new Vector2(0, .37f), Vector2.one,
                new Vector2(76, 0), new Vector2(-18, -9), TextAlignmentOptions.Left);
            _promptRole = Text("TalkRole", rt, "", 11, ArtDecoTheme.MutedIvory, Vector2.zero, new Vector2(1, .43f),
                new Vector2(77, 10), new Vector2(-18, 0), TextAlignmentOptions.Left);

            var observation = ArtDecoTheme.CreateImage("ExplorationObservation", layout, ArtDecoTheme.Lacquer);
            // Not a raycast target, so the card never swallows taps; it sits above the prompt at y
            // 122.
            observation.raycastTarget = false;
            var observationRt = observation.rectTransform;
            observationRt.anchorMin = observationRt.anchorMax = new Vector2(.5f, 0);
            observationRt.pivot = new Vector2(.5f, 0);
            observationRt.anchoredPosition = new Vector2(0, 122);
            observationRt.sizeDelta = IosExperience.Enabled ? new Vector2(380, 78) : new Vector2(620, 84);
            ArtDecoTheme.StyleCard(observation, false);
            _observation = observation.gameObject.AddComponent<CanvasGroup>();
            _observation.alpha = 0f;
            _observation.blocksRaycasts = _observation.interactable = false;
            _observationText = Text("Observation", observationRt, "", 19, ArtDecoTheme.Ivory, Vector2.zero, Vector2.one,
                new Vector2(24, 12), new Vector2(-24, -12), TextAlignmentOptions.Left);
            _observationText.textWrappingMode = TextWrappingModes.Normal;
        }

        /// <summary>
        /// Resets focus and hides the prompt at once, with no fade.
        /// </summary>
        private void OnDisable()
        {
            _nearbyNpc = null;
            SetEnvironmentFocus(null);
            if (_prompt != null) { _prompt.alpha = 0f; _prompt.blocksRaycasts = _prompt.interactable = false; }
        }

        /// <summary>
        /// Stretches the label with anchors and offsets. It is not a raycast target, so labels
        /// never take clicks from the prompt button, and overflow ends in an ellipsis.
        /// </summary>
        private static TextMeshProUGUI Text(string name, Transform parent, string value, float size,
            Color color, Vector2 min, Vector2 max, Vector2 from, Vector2 to, TextAlignmentOptions alignment)
        {
            var t = new GameObject(name, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            t.transform.SetParent(parent, false);
            t.text = value;
            t.fontSize = size;
            t.color = color;
            t.alignment = alignment;
            t.raycastTarget = false;
            t.overflowMode = TextOverflowModes.Ellipsis;
            ArtDecoTheme.StyleText(t);
            var r = t.rectTransform;
            r.anchorMin = min;
            r.anchorMax = max;
            r.offsetMin = from;
            r.offsetMax = to;
            return t;
        }

        private void OnDrawGizmosSelected()
        {
            // Draws interactionRange around the player in the Scene view when the object is
            // selected.
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, interactionRange);
        }
    }
}
