using System;
using System.Collections.Generic;
using UnityEngine;

namespace MurderMystery.Core
{
    /// <summary>A prop that the detective can inspect or operate directly.</summary>
    public sealed class EnvironmentInteractable : MonoBehaviour
    {
        /// <summary>
        /// Holds only components that are currently enabled, updated in OnEnable and OnDisable.
        /// </summary>
        static readonly HashSet<EnvironmentInteractable> ActiveItems = new HashSet<EnvironmentInteractable>();
        public static IEnumerable<EnvironmentInteractable> Active => ActiveItems;

        EnvironmentContentSocket _accessGate;

        public void SetAccessGate(EnvironmentContentSocket socket) => _accessGate = socket;

        public string InteractionId { get; private set; }
        public string DisplayName { get; private set; }
        public string Observation { get; private set; }
        public string OpenVerb { get; private set; }
        public bool IsOpen { get; private set; }
        Transform _movingPart;
        Vector3 _closedPosition, _openOffset;
        float _progress;
        Transform _focusCue;
        Vector3 _cueHome;
        float _focus;
        public bool IsMoving => _movingPart != null &&
            Mathf.Abs(_progress - (IsOpen ? 1f : 0f)) > 0.001f;
        // Reveal and walk-into movement are deliberately incompatible.  A
        // hidden corridor/chamber may not own Focus/Approach points overlapping
        // the visible container, otherwise one polygon becomes two invisible
        // interactions and the route ping-pongs between detached markers.
        public bool IsReveal => _movingPart != null;
        // A compartment with an interior point is an actual destination: the
        // player walks through its opening after it is revealed. The small
        // offset reveals keep the compatible open/close presentation.
        public bool IsWalkIn { get; private set; }
        public Transform FocusPoint { get; private set; }
        public Transform ApproachPoint { get; private set; }
        public Transform InteriorPoint { get; private set; }
        // Teleportation is deliberately not an interaction.  A walk-in reveal is
        // a real door containing a real volume: open it, enter it, then inspect
        // the object in the room.
        public string ActionLabel => !IsReveal
            ? "Inspect " + DisplayName
            : (IsOpen ? "Close " : OpenVerb + " ") + DisplayName;
        public event Action<EnvironmentInteractable> Activated;

        public void Configure(string id, string displayName, string observation,
            Transform focus, Transform approach, Transform movingPart = null,
            Vector3 openOffset = default, string verb = "Open", Transform interior = null)
        {
            InteractionId = id; DisplayName = displayName; Observation = observation;
            FocusPoint = focus; ApproachPoint = approach; InteriorPoint = interior;
            IsWalkIn = interior != null;
            OpenVerb = verb;
            _movingPart = movingPart; _openOffset = openOffset;
            if (movingPart == null) return;
            _closedPosition = movingPart.localPosition;
            // The opening part is a live door/drawer and its children move with
            // it, so the whole subtree is excluded from static-geometry passes.
            foreach (Transform tr in movingPart.GetComponentsInChildren<Transform>(true))
                tr.gameObject.isStatic = false;
        }

        public void SetCue(Transform cue)
        {
            _focusCue = cue;
            _cueHome = cue.localPosition;
            // The cue stays hidden until the prop is focused.
            cue.gameObject.SetActive(false);
        }

        public void SetFocused(bool focused) => _focus = focused ? 1f : 0f;

        public bool CanReach(Vector3 origin, Transform actor, float range)
        {
            // Fails when a gate compartment is shut, when the focus point is beyond range, or when
            // the line of sight is blocked.
            if (!isActiveAndEnabled || FocusPoint == null || (_accessGate != null && !_accessGate.IsAccessible)) return false;
            Vector3 delta = FocusPoint.position - origin;
            if (delta.sqrMagnitude > range * range) return false;
            foreach (RaycastHit hit in Physics.RaycastAll(origin, delta.normalized,
                delta.magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                // Hits on the actor's own colliders are ignored, as are hits within 0.06 of the
                // focus point, which is usually the prop itself.
                if ((actor == null || !hit.transform.IsChildOf(actor))
                    && hit.distance < delta.magnitude - 0.06f)
                    return false;
            }
            return true;
        }

        public string Activate(Transform actor)
        {
            if (_accessGate != null && !_accessGate.IsAccessible)
                return "Open the compartment first.";
            // Presses are refused while the part is animating, so the state cannot flip mid-sweep.
            if (IsMoving) return "The mechanism is moving.";
            if (IsReveal)
            {
                // An open walk-in door is not a toggle back-switch: while the
                // avatar occupies (or is still near) its visible sweep, closing
                // would occlude/block the very compartment being inspected.
                if (IsOpen && IsWalkIn) return "The passage is open.";
                // Closing is refused while the actor stands in the door's path.
                if (IsOpen && ActorInSweep(actor)) return "Step back to close the compartment.";
                IsOpen = !IsOpen;
            }
            Activated?.Invoke(this);
            return !IsReveal || IsOpen ? Observation : "Closed.";
        }

        // After a real walk-through opening has been opened, the prompt should
        // stop inviting a useless oscillation and instead describe inspection.
        public string PromptLabel => IsOpen && IsWalkIn ? "Inspect " + DisplayName : ActionLabel;

        /// <summary>
        /// Treats the actor as in the sweep when within 1.7 vertically and 1.8 horizontally of the
        /// nearest point on the part's travel segment. A near-zero offset uses the closed point.
        /// </summary>
        bool ActorInSweep(Transform actor)
        {
            if (actor == null || _movingPart == null) return false;
            Vector3 closed = _movingPart.parent.TransformPoint(_closedPosition);
            Vector3 open = _movingPart.parent.TransformPoint(_closedPosition + _openOffset);
            Vector3 axis = open - closed;
            float t = axis.sqrMagnitude < 0.001f ? 0f : Mathf.Clamp01(Vector3.Dot(actor.position - closed, axis) / axis.sqrMagnitude);
            Vector3 surface = Vector3.Lerp(closed, open, t);
            Vector3 d = actor.position - surface;
            return Mathf.Abs(d.y) < 1.7f && new Vector2(d.x, d.z).sqrMagnitude < 1.8f * 1.8f;
        }

        void Update()
        {
            if (_movingPart != null)
            {
                // A full open or close takes 0.85 seconds; the smoothstep easing gives eased = 0.5
                // at progress 0.5.
                _progress = Mathf.MoveTowards(_progress, IsOpen ? 1f : 0f, Time.deltaTime / 0.85f);
                float eased = _progress * _progress * (3f - 2f * _progress);
                _movingPart.localPosition = _closedPosition + _openOffset * eased;
            }

            if (_focusCue == null) return;
            _focusCue.gameObject.SetActive(_focus > 0f);
            if (_focus <= 0f) return;
            // A small bob of ±0.018 that uses unscaled time, so it keeps moving while the game is
            // paused.
            _focusCue.localPosition = _cueHome +
                Vector3.up * (Mathf.Sin(Time.unscaledTime * 2.2f) * 0.018f);
            Camera camera = Camera.main;
            if (camera != null)
                // The cue faces the camera, turned 45 degrees about its view axis.
                _focusCue.rotation = camera.transform.rotation *
                    Quaternion.Euler(0f, 0f, 45f);
        }

        void OnEnable() => ActiveItems.Add(this);

        /// <summary>
        /// Clears focus so the cue cannot stay visible on a disabled prop.
        /// </summary>
        void OnDisable()
        {
            ActiveItems.Remove(this);
            SetFocused(false);
            if (_focusCue != null) _focusCue.gameObject.SetActive(false);
        }
    }
}
