/*
 * Drives a third-person camera that orbits the target from player input and auto-follow, and
 * switches to a framed two-shot when BeginConversation is called with an NPC. LateUpdate picks the
 * mode each frame: conversation poses come from CalculateConversationPose, and orbit poses come
 * from CalculateThirdPersonPose. Both reach the transform through ApplyBlendedPose while a
 * transition is in progress. BeginConversation and EndConversation only change state, save facing
 * and capture the blend start; the actual move happens in later LateUpdate calls. All sphere casts
 * share one 16-entry hit buffer, so hits beyond that count are not seen.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MurderMystery.Core;
using MurderMystery.NPC;

namespace MurderMystery.Core
{
    public class ThirdPersonCamera : MonoBehaviour
    {
        public Transform target;
        public float distance = 6.2f;
        public float minDistance = 1.0f;
        public float pivotHeight = 0.7f;
        public float lookSensitivity = 0.22f;
        public float scrollSensitivity = 1.2f;
        public float keyOrbitSpeed = 140f;
        public float autoFollowSpeed = 70f;
        public float manualHoldTime = 1.1f;
        public float collisionRadius = 0.28f;
        /// <summary>
        /// -1 marks that there is no smoothed distance yet, so CalculateThirdPersonPose snaps to
        /// the cast result instead of easing toward it.
        /// </summary>
        float _resolvedDistance = -1.0f;

        [Header("Conversation Shot")]
        public float conversationDistance = 3.2f;
        public float conversationFocusHeight = 0.48f;
        public float conversationFieldOfView = 50f;
        public float conversationMaximumFieldOfView = 70f;
        public float conversationMaximumDistance = 5.5f;
        public float conversationShoulderBias = 0.35f;
        public float conversationViewportMargin = 0.045f;
        public float conversationSubjectPadding = 0.015f;
        /// <summary>
        /// Half-width, height above and depth below each actor's focus point that ActorFrameFits
        /// samples as a box; the box must stay inside the clear viewport area.
        /// </summary>
        public float conversationSubjectHalfWidth = 0.58f;
        public float conversationSubjectTop = 0.52f;
        public float conversationSubjectBottom = 0.42f;
        /// <summary>
        /// Blend durations are in unscaled seconds, so transitions still run while the time scale
        /// is zero.
        /// </summary>
        public float conversationBlendDuration = 0.45f;
        public float returnBlendDuration = 0.55f;

        /// <summary>
        /// Orbit angles in degrees; LateUpdate clamps pitch to -15..65 before building the pose.
        /// </summary>
        float _yaw, _pitch = 16f;
        /// <summary>
        /// Counts down after manual input; auto-follow only turns the yaw once it reaches zero.
        /// </summary>
        float _manualTimer;
        Vector3 _lastTargetPos;
        bool _hasLastPos;
        Camera _camera;
        Transform _conversationNpc;
        /// <summary>
        /// The NPC that ended a conversation, kept so the return blend's collision sweep ignores it
        /// until the blend completes.
        /// </summary>
        Transform _returnIgnoredNpc;
        bool _panelOnLeft;
        bool _returningFromConversation;
        float _panelViewportWidth = 0.34f;
        /// <summary>
        /// +1 or -1, picking which side of the player-to-NPC line the conversation camera sits on.
        /// </summary>
        float _conversationCameraSide = 1f;
        Vector3 _blendStartPosition;
        Vector3 _blendStartCollisionOrigin;
        Quaternion _blendStartRotation;
        /// <summary>
        /// Blend progress from 0 to 1, where 1 means no transition is running.
        /// </summary>
        float _blendProgress = 1f;
        float _blendStartFieldOfView = 60f;
        /// <summary>
        /// Field of view restored after conversations; it is captured in Awake and again when a
        /// fresh conversation starts.
        /// </summary>
        float _gameplayFieldOfView = 60f;
        Quaternion _playerRotationBeforeConversation;
        Quaternion _npcRotationBeforeConversation;
        bool _hasConversationFacing;
        /// <summary>
        /// Shared hit buffer for all sphere casts; each cast overwrites it, so results must be read
        /// before the next cast.
        /// </summary>
        readonly RaycastHit[] _collisionHits = new RaycastHit[16];

        public bool IsConversationActive { get; private set; }

        void Awake()
        {
            _camera = GetComponent<Camera>();
            if (_camera != null)
                _gameplayFieldOfView = _camera.fieldOfView;
        }

        /// <summary>
        /// Starts or retargets a conversation and returns true when the dialogue panel should sit
        /// on the left of the screen. Calling it during an active conversation first restores the
        /// previous NPC's facing. The gameplay field of view is only re-captured when no
        /// conversation or return blend is running, so a zoomed value is never saved as the
        /// gameplay one.
        /// </summary>
        public bool BeginConversation(Transform npc, float panelViewportWidth = 0.34f)
        {
            // Without an NPC or a player, no conversation starts; the result then depends only on
            // the NPC's instance ID parity, and is false for a null NPC.
            if (npc == null || target == null)
                return npc != null && (npc.GetInstanceID() & 1) == 0;

            bool alreadyActive = IsConversationActive;
            if (alreadyActive)
                RestoreConversationFacing();
            if (_camera is null)
                _camera = GetComponent<Camera>();
            if (!alreadyActive && !_returningFromConversation && _camera != null)
                _gameplayFieldOfView = _camera.fieldOfView;
            _panelOnLeft = ChoosePanelSide(npc);
            // Width is clamped to 0.2..0.68 of the screen; for example, 0.9 becomes 0.68.
            _panelViewportWidth = Mathf.Clamp(panelViewportWidth, 0.2f, 0.68f);
            _conversationNpc = npc;
            _returnIgnoredNpc = null;
            IsConversationActive = true;
            _returningFromConversation = false;
            _conversationCameraSide = ChooseConversationCameraSide(npc);
            FaceConversationPartners(npc);
            // The blend's collision origin starts at the orbit pivot, the point the gameplay
            // camera was orbiting.
            BeginBlend(target.position + Vector3.up * pivotHeight);
            return _panelOnLeft;
        }

        public void UpdateConversationPanelWidth(float panelViewportWidth)
        {
            if (IsConversationActive)
                _panelViewportWidth = Mathf.Clamp(panelViewportWidth, 0.2f, 0.68f);
        }

        /// <summary>
        /// Captures the two-shot focus before clearing the NPC, so the return blend starts sweeping
        /// from where the conversation camera was anchored. With no target, the return blend is
        /// skipped and the next LateUpdate returns early.
        /// </summary>
        public void EndConversation()
        {
            if (!IsConversationActive) return;
            Vector3 conversationCollisionOrigin = ConversationFocus(_conversationNpc);
            RestoreConversationFacing();
            IsConversationActive = false;
            _returnIgnoredNpc = _conversationNpc;
            _conversationNpc = null;
            _returningFromConversation = target != null;
            BeginBlend(conversationCollisionOrigin);
        }

        /// <summary>
        /// Restores facing and field of view, so disabling mid-conversation or mid-blend leaves no
        /// leftover rotation or zoom.
        /// </summary>
        void OnDisable()
        {
            RestoreConversationFacing();
            IsConversationActive = false;
            _conversationNpc = null;
            _returnIgnoredNpc = null;
            _returningFromConversation = false;
            if (_camera != null) _camera.fieldOfView = _gameplayFieldOfView;
        }

        /// <summary>
        /// Jumps straight to the given angles. Clearing the last position avoids a large velocity
        /// on the next frame, resetting the distance skips easing, and the full manual timer holds
        /// off auto-follow for manualHoldTime seconds.
        /// </summary>
        public void ResetOrbit(float yaw, float pitch = 16f)
        {
            _yaw = yaw; _pitch = pitch; _hasLastPos = false; _resolvedDistance = -1f; _manualTimer = manualHoldTime;
        }

        /// <summary>
        /// Builds the orbit pose: the camera sits behind the pivot along the pitch/yaw direction.
        /// Its distance snaps in immediately when something blocks it but eases back out. It reads
        /// target, so callers must check target first.
        /// </summary>
        void CalculateThirdPersonPose(out Vector3 position, out Quaternion rotation)
        {
            Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
            Vector3 pivot = target.position + Vector3.up * pivotHeight;
            Vector3 direction = rot * Vector3.back;
            float desiredDistance = ExplorationCameraDistance(pivot, direction);

            // Raise the pivot when the camera is pulled in close, without pushing it into a ceiling.
            const float verticalOffset = 0.85f;
            // Lift scales from 0 at 3 m to the full 0.85 m at 1 m; for example, a 2 m distance
            // gives 0.425 m.
            float verticalLimit = Mathf.InverseLerp(3f, 1f, desiredDistance) * verticalOffset;
            if (verticalLimit > 0.001f)
            {
                if (Physics.SphereCast(pivot, collisionRadius, Vector3.up, out RaycastHit ceilingHit, verticalLimit,
                        Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    verticalLimit = Mathf.Max(0f, ceilingHit.distance - 0.05f);
                pivot += Vector3.up * verticalLimit;
                // Re-casts from the raised pivot, since the lifted path can meet different
                // geometry.
                desiredDistance = ExplorationCameraDistance(pivot, direction);
            }

            if (_resolvedDistance < 0f || desiredDistance < _resolvedDistance)
            {
                _resolvedDistance = desiredDistance;
            }
            else
            {
                // Frame-rate independent easing: at 60 fps, about 11% of the remaining gap closes
                // each frame.
                float follow = 1f - Mathf.Exp(-7f * Time.deltaTime);
                _resolvedDistance = Mathf.Lerp(_resolvedDistance, desiredDistance, follow);
            }

            position = pivot + direction * _resolvedDistance;
            rotation = rot;
        }

        /// <summary>
        /// Sweeps a sphere from the pivot along the camera direction, up to distance, and returns
        /// the nearest blocking hit minus 5 cm, kept within 0.05 and distance. Any collider under
        /// an NPCController or under the player is skipped, so characters never push the orbit
        /// camera in.
        /// </summary>
        float ExplorationCameraDistance(Vector3 pivot, Vector3 direction)
        {
            float nearest = distance;
            int hitCount = Physics.SphereCastNonAlloc(
                pivot, collisionRadius, direction, _collisionHits,
                distance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hitCount; i++)
            {
                Collider collider = _collisionHits[i].collider;
                if (collider == null || collider.GetComponentInParent<NPCController>() != null ||
                    BelongsToActor(collider.transform, target)) continue;
                nearest = Mathf.Min(nearest, Mathf.Clamp(_collisionHits[i].distance - 0.05f, 0.05f, distance));
            }
            return nearest;
        }

        /// <summary>
        /// Builds the conversation two-shot. The camera is placed out to the chosen side and behind
        /// the player, at least conversationDistance or 1.15 times the flat player-to-NPC gap, then
        /// aimed so the focus lands in the middle of the area not covered by the panel. If either
        /// actor falls outside that area, it retries up to 18 times: first pulling back in 0.35 m
        /// steps up to the preferred maximum, then widening the field of view 3 degrees at a time.
        /// </summary>
        void CalculateConversationPose(out Vector3 position, out Quaternion rotation,
            out float fieldOfView, out Vector3 focus)
        {
            Vector3 toNpc = _conversationNpc.position - target.position;
            toNpc.y = 0f;
            float naturalPlayerNpcDistance = toNpc.magnitude;
            // Actors nearly on top of each other give no usable direction, so the player's flat
            // forward is used instead; the measured distance still stays small.
            if (naturalPlayerNpcDistance < 0.1f)
            {
                toNpc = target.forward;
                toNpc.y = 0f;
            }
            Vector3 playerNpc = toNpc.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, playerNpc).normalized * _conversationCameraSide;
            Vector3 playerFocus = target.position + Vector3.up * conversationFocusHeight;
            Vector3 npcFocus = _conversationNpc.position + Vector3.up * conversationFocusHeight;
            // Focus sits 55% of the way from the player to the NPC.
            focus = Vector3.Lerp(playerFocus, npcFocus, 0.55f);

            // Offset to the side and slightly behind the player for an over-the-shoulder two-shot.
            Vector3 cameraOut = (right - playerNpc * conversationShoulderBias).normalized;
            float desiredDistance = Mathf.Max(conversationDistance,
                naturalPlayerNpcDistance * 1.15f);
            // For a 6 m gap the desired distance is 6.9 m, which then also becomes the maximum, so
            // only zoom can widen the frame.
            float preferredMaximum = Mathf.Max(conversationMaximumDistance, desiredDistance);
            fieldOfView = Mathf.Clamp(conversationFieldOfView, 10f, 170f);
            // The upper zoom limit is never below the base field of view and never over 170
            // degrees.
            float maximumFieldOfView = Mathf.Clamp(Mathf.Max(fieldOfView, conversationMaximumFieldOfView), fieldOfView, 170f);
            GetConversationViewportBounds(out float clearLeft, out float clearRight);
            float desiredViewportCenter = (clearLeft + clearRight) * 0.5f;

            // The best two-shot preserves horizontal composition and bounded zoom.
            // Near walls may pull the camera closer, then zoom compensates only
            // to restore the determined framing distance.
            float resolvedDistance = ResolveCameraDistance(focus, cameraOut, desiredDistance, _conversationNpc);
            position = focus + cameraOut * resolvedDistance;
            rotation = ComposeConversationRotation(position, focus, desiredViewportCenter, fieldOfView);

            for (int attempt = 0; attempt < 18; attempt++)
            {
                if (ConversationFrameFits(playerFocus, npcFocus, position, rotation, fieldOfView, clearLeft, clearRight))
                    break;
                // A resolved distance more than 8 cm short of the goal means geometry is in the
                // way.
                bool wallBlocked = resolvedDistance < desiredDistance - 0.08f;
                if (!wallBlocked && desiredDistance < (preferredMaximum - 0.01f))
                {
                    desiredDistance = Mathf.Min(preferredMaximum, desiredDistance + 0.35f);
                    float retryDistance = ResolveCameraDistance(focus, cameraOut, desiredDistance, _conversationNpc);
                    // If pulling back gained under 4 cm, the wall is treated as limiting, so zoom
                    // takes over.
                    wallBlocked = retryDistance <= resolvedDistance + 0.04f;
                    resolvedDistance = Mathf.Max(resolvedDistance, retryDistance);
                }
                if (wallBlocked || desiredDistance >= (preferredMaximum - 0.01f))
                {
                    fieldOfView = Mathf.Min(maximumFieldOfView, fieldOfView + 3f);
                }
                position = focus + cameraOut * resolvedDistance;
                rotation = ComposeConversationRotation(position, focus, desiredViewportCenter, fieldOfView);
            }
        }

        /// <summary>
        /// Returns the horizontal viewport range left free by the dialogue panel plus margins. With
        /// defaults and a 0.34-wide panel on the right, the range is 0.045 to 0.615. If less than
        /// 0.18 remains, the edge next to the panel is pushed over it to keep 0.18.
        /// </summary>
        void GetConversationViewportBounds(out float clearLeft, out float clearRight)
        {
            clearLeft = conversationViewportMargin;
            clearRight = 1f - conversationViewportMargin;
            if (_panelOnLeft)
                clearLeft = Mathf.Max(clearLeft, _panelViewportWidth + conversationViewportMargin);
            else
                clearRight = Mathf.Min(clearRight, 1f - _panelViewportWidth - conversationViewportMargin);
            if (clearRight - clearLeft < 0.18f)
            {
                if (_panelOnLeft)
                    clearLeft = clearRight - 0.18f;
                else
                    clearRight = clearLeft + 0.18f;
            }
        }

        /// <summary>
        /// Looks at the focus, then yaws the camera so the focus projects at desiredViewportCenter
        /// instead of the screen centre. The offset angle is the arctangent of the centre's offset
        /// in normalised view-plane units; a centre of 0.33 with a 60-degree view and 16:9 aspect
        /// turns the camera about 19 degrees to the right.
        /// </summary>
        Quaternion ComposeConversationRotation(Vector3 position, Vector3 focus,
            float desiredViewportCenter, float fieldOfView)
        {
            Quaternion lookRotation = Quaternion.LookRotation(focus - position, Vector3.up);
            // Falls back to the screen aspect when there is no camera or its aspect is unusable.
            float aspect = _camera != null && _camera.aspect > 0.01f
                ? _camera.aspect
                : Mathf.Max(0.1f, (float)Screen.width / Mathf.Max(1, Screen.height));
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            float yawOffset = -Mathf.Atan((desiredViewportCenter - 0.5f) * 2f * halfWidth)
                * Mathf.Rad2Deg;
            return Quaternion.AngleAxis(yawOffset, Vector3.up) * lookRotation;
        }

        /// <summary>
        /// Both actors must fit inside the clear range, shrunk by the subject padding on each side.
        /// </summary>
        bool ConversationFrameFits(Vector3 playerFocus, Vector3 npcFocus, Vector3 cameraPosition,
            Quaternion cameraRotation, float fieldOfView, float clearLeft, float clearRight)
        {
            float frameLeft = clearLeft + conversationSubjectPadding;
            float frameRight = clearRight - conversationSubjectPadding;
            return ActorFrameFits(playerFocus, cameraPosition, cameraRotation, fieldOfView,
                    frameLeft, frameRight)
                && ActorFrameFits(npcFocus, cameraPosition, cameraRotation, fieldOfView,
                    frameLeft, frameRight);
        }

        /// <summary>
        /// Tests four corners of a box around the actor's focus, widened along the camera's right
        /// axis. Any corner behind the camera or closer than 0.1 m, outside the horizontal range,
        /// or outside 0.08..0.92 vertically fails the frame.
        /// </summary>
        bool ActorFrameFits(Vector3 actorFocus, Vector3 cameraPosition,
            Quaternion cameraRotation, float fieldOfView, float clearLeft, float clearRight)
        {
            Vector3 lateral = (cameraRotation * Vector3.right) * conversationSubjectHalfWidth;
            Vector3 vertical = Vector3.up * conversationSubjectTop;
            Vector3 lowerVertical = Vector3.down * conversationSubjectBottom;
            Vector3[] samples =
            {
                actorFocus - lateral + vertical,
                actorFocus + lateral + vertical,
                actorFocus - lateral + lowerVertical,
                actorFocus + lateral + lowerVertical
            };
            for (int i = 0; i < samples.Length; i++)
            {
                Vector3 viewport = WorldToViewportPoint(samples[i], cameraPosition,
                    cameraRotation, fieldOfView);
                if (viewport.z <= 0.1f || viewport.x < clearLeft || viewport.x > clearRight ||
                    viewport.y < 0.08f || viewport.y > 0.92f)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Projects a point using a candidate pose and field of view rather than the camera's
        /// current ones, so poses can be tested before they are applied. Depth is floored at 0.0001
        /// to avoid division by zero, and the raw z is returned so callers can reject points behind
        /// the camera.
        /// </summary>
        Vector3 WorldToViewportPoint(Vector3 worldPoint, Vector3 cameraPosition,
            Quaternion cameraRotation, float fieldOfView)
        {
            Vector3 local = Quaternion.Inverse(cameraRotation) * (worldPoint - cameraPosition);
            float aspect = _camera != null && _camera.aspect > 0.01f
                ? _camera.aspect
                : Mathf.Max(0.1f, (float)Screen.width / Mathf.Max(1, Screen.height));
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float depth = Mathf.Max(0.0001f, local.z);
            return new Vector3(
                0.5f + local.x / (2f * depth * halfHeight * aspect),
                0.5f + local.y / (2f * depth * halfHeight),
                local.z);
        }

        /// <summary>
        /// Returns true for a panel on the left. The NPC's on-screen position decides when it is in
        /// front and more than 0.06 from centre. Otherwise, its side relative to the camera's right
        /// axis decides, and a near-zero result falls back to instance ID parity.
        /// </summary>
        bool ChoosePanelSide(Transform npc)
        {
            if (_camera is null)
                _camera = GetComponent<Camera>();
            if (_camera != null)
            {
                Vector3 viewport = _camera.WorldToViewportPoint(npc.position + Vector3.up * conversationFocusHeight);
                if (viewport.z > 0f && Mathf.Abs(viewport.x - 0.5f) > 0.06f)
                    // An NPC on the right half of the screen puts the panel on the left.
                    return viewport.x >= 0.5f;
            }
            // A positive side means the NPC is to the camera's right, which also puts the panel on
            // the left.
            float side = Vector3.Dot(transform.right, npc.position - target.position);
            if (Mathf.Abs(side) > 0.05f) return side > 0f;
            return (npc.GetInstanceID() & 1) == 0;
        }

        /// <summary>
        /// Keeps the camera on the side of the player-to-NPC line it is already on, unless the
        /// other side scores more than 0.65 better, so a small gain does not swing it across.
        /// </summary>
        float ChooseConversationCameraSide(Transform npc)
        {
            Vector3 direction = npc.position - target.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f)
            {
                direction = target.forward;
                direction.y = 0f;
            }

            Vector3 playerNpc = direction.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, playerNpc).normalized;
            Vector3 focus = Vector3.Lerp(
                target.position + Vector3.up * conversationFocusHeight,
                npc.position + Vector3.up * conversationFocusHeight,
                0.55f);
            // +1 when the camera is currently on the right of the line, -1 otherwise.
            float currentSide = Vector3.Dot(transform.position - focus, right) >= 0f ? 1f : -1f;

            // Score both sides at the full shot distance and switch only
            // when the other side is clearly better.
            float desiredDistance = Mathf.Max(conversationDistance, direction.magnitude * 1.15f);
            Vector3 currentShoulderBias = (right * currentSide -
                playerNpc * conversationShoulderBias).normalized;
            Vector3 oppositeShoulderBias = (right * -currentSide -
                playerNpc * conversationShoulderBias).normalized;
            float currentScore = ConversationCameraSideScore(
                focus, currentShoulderBias, desiredDistance, npc);
            float oppositeScore = ConversationCameraSideScore(
                focus, oppositeShoulderBias, desiredDistance, npc);
            return oppositeScore > currentScore + 0.65f ? -currentSide : currentSide;
        }

        /// <summary>
        /// Scores a side as the unblocked distance the camera can reach, minus the full desired
        /// distance for each actor it cannot see. With a 3.2 m goal, a side reaching 2.2 m with
        /// both sightlines scores 2.2 and beats a side reaching 3.2 m with one blocked sightline,
        /// which scores 0.
        /// </summary>
        float ConversationCameraSideScore(Vector3 focus, Vector3 cameraOut, float desiredDistance,
            Transform npc)
        {
            float resolvedDistance = ResolveCameraDistance(focus, cameraOut,
                desiredDistance, npc);
            Vector3 cameraPosition = focus + cameraOut * resolvedDistance;
            float score = resolvedDistance;
            if (!HasParticipantSightline(target.position + Vector3.up * conversationFocusHeight,
                    cameraPosition, npc))
                score -= desiredDistance;
            if (!HasParticipantSightline(npc.position + Vector3.up * conversationFocusHeight,
                    cameraPosition, npc))
                score -= desiredDistance;
            return score;
        }

        /// <summary>
        /// Runs a thin 6 cm sweep from an actor's focus to the camera. Hits on the player or the
        /// NPC are skipped, and a hit within 5 cm of the camera end does not count as a block.
        /// </summary>
        bool HasParticipantSightline(Vector3 origin, Vector3 cameraPosition, Transform npc)
        {
            Vector3 offset = cameraPosition - origin;
            float distance = offset.magnitude;
            if (distance < 0.05f) return true;
            int hitCount = Physics.SphereCastNonAlloc(
                origin, 0.06f, offset / distance, _collisionHits,
                distance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hitCount; i++)
            {
                Transform hitTransform = _collisionHits[i].collider != null
                    ? _collisionHits[i].collider.transform : null;
                if (BelongsToActor(hitTransform, target) || BelongsToActor(hitTransform, npc))
                    continue;
                if (_collisionHits[i].distance < distance - 0.05f) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns how far along direction the camera can go before reaching a collider other than
        /// the player or the given NPC, minus 5 cm and at least 0.05. With no blocking hit, it
        /// returns desiredDistance unchanged.
        /// </summary>
        float ResolveCameraDistance(Vector3 origin, Vector3 direction, float desiredDistance, Transform ignoredNpc)
        {
            int hitCount = Physics.SphereCastNonAlloc(
                origin, collisionRadius, direction, _collisionHits,
                desiredDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            float nearest = desiredDistance;
            for (int i = 0; i < hitCount; i++)
            {
                Collider collider = _collisionHits[i].collider;
                Transform hitTransform = collider != null ? collider.transform : null;
                // The player and the ignored NPC never push the camera in.
                if (BelongsToActor(hitTransform, target) || BelongsToActor(hitTransform, ignoredNpc))
                    continue;
                nearest = Mathf.Min(nearest, _collisionHits[i].distance - 0.05f);
            }
            return nearest < desiredDistance ? Mathf.Clamp(nearest, 0.05f, desiredDistance) : desiredDistance;
        }

        /// <summary>
        /// True when hit is the actor or any of its descendants; a null on either side yields
        /// false.
        /// </summary>
        static bool BelongsToActor(Transform hit, Transform actor)
        {
            return hit != null && actor != null && (hit == actor || hit.IsChildOf(actor));
        }

        /// <summary>
        /// Uses the same 55% point as the two-shot focus. It falls back to the player focus without
        /// an NPC, and to the camera's own position without a player.
        /// </summary>
        Vector3 ConversationFocus(Transform npc)
        {
            if (target == null) return transform.position;
            Vector3 playerFocus = target.position + Vector3.up * conversationFocusHeight;
            if (npc == null) return playerFocus;
            Vector3 npcFocus = npc.position + Vector3.up * conversationFocusHeight;
            return Vector3.Lerp(playerFocus, npcFocus, 0.55f);
        }

        // Turns the player and the NPC to face each other, remembering their previous rotations.
        void FaceConversationPartners(Transform npc)
        {
            Vector3 npcDirection = npc.position - target.position;
            npcDirection.y = 0f;
            // Actors at the same spot keep their rotations and nothing is saved, so
            // RestoreConversationFacing does nothing for this conversation.
            if (npcDirection.sqrMagnitude < 0.01f)
                return;

            _playerRotationBeforeConversation = target.rotation;
            _npcRotationBeforeConversation = npc.rotation;
            _hasConversationFacing = true;
            target.rotation = Quaternion.LookRotation(npcDirection.normalized, Vector3.up);
            // An NPC resting in bed keeps its rotation; only the player turns.
            NPCController npcController = npc.GetComponent<NPCController>();
            if (npcController == null || !npcController.IsRestingInBed)
                npc.rotation = Quaternion.LookRotation(-npcDirection.normalized, Vector3.up);
        }

        /// <summary>
        /// Restores the saved rotations once. It must run before _conversationNpc changes, since
        /// the saved NPC rotation is applied to whichever NPC is current.
        /// </summary>
        void RestoreConversationFacing()
        {
            if (!_hasConversationFacing) return;
            if (target != null) target.rotation = _playerRotationBeforeConversation;
            if (_conversationNpc != null) _conversationNpc.rotation = _npcRotationBeforeConversation;
            _hasConversationFacing = false;
        }

        /// <summary>
        /// Captures the current pose and field of view as the blend start; the collision origin is
        /// the pivot the start position is measured from.
        /// </summary>
        void BeginBlend(Vector3 collisionOrigin)
        {
            _blendProgress = 0f;
            _blendStartPosition = transform.position;
            _blendStartCollisionOrigin = collisionOrigin;
            _blendStartRotation = transform.rotation;
            _blendStartFieldOfView = _camera != null ? _camera.fieldOfView : _gameplayFieldOfView;
        }

        /// <summary>
        /// Advances the blend by unscaled time and places the camera, returning true once progress
        /// reaches 1. The position swings around a pivot that moves from the start origin to the
        /// destination origin, with direction interpolated by slerp and length by lerp. This makes
        /// the camera arc around the actors rather than cut straight through them.
        /// </summary>
        bool ApplyBlendedPose(Vector3 destinationPosition, Quaternion destinationRotation,
            float destinationFieldOfView, float duration, Vector3 collisionOrigin, Transform ignoredNpc)
        {
            _blendProgress = duration <= 0f ? 1f : Mathf.Min(1f, _blendProgress + Time.unscaledDeltaTime / duration);
            // Smoothstep easing: a progress of 0.5 stays 0.5, and 0.25 gives about 0.156.
            float eased = _blendProgress * _blendProgress * (3f - 2f * _blendProgress);
            Vector3 movingOrigin = Vector3.Lerp(
                _blendStartCollisionOrigin, collisionOrigin, eased);
            Vector3 startOffset = _blendStartPosition - _blendStartCollisionOrigin;
            Vector3 endOffset = destinationPosition - collisionOrigin;
            Vector3 position;
            // Offsets under 5 cm (0.0025 squared) have no reliable direction, so a straight lerp
            // is used instead.
            if (startOffset.sqrMagnitude > 0.0025f && endOffset.sqrMagnitude > 0.0025f)
            {
                Vector3 direction = Vector3.Slerp(
                    startOffset.normalized, endOffset.normalized, eased).normalized;
                float distance = Mathf.Lerp(startOffset.magnitude, endOffset.magnitude, eased);
                position = movingOrigin + direction * distance;
            }
            else
            {
                position = Vector3.Lerp(_blendStartPosition, destinationPosition, eased);
            }

            // A wall between the old and new positions can pass a straight-line
            // check. Sweep the final path from the moving pivot before applying
            // the pose, preventing camera clipping during transitions.
            Vector3 finalOffset = position - movingOrigin;
            float finalDistance = finalOffset.magnitude;
            if (finalDistance > 0.05f)
            {
                float resolvedDistance = ResolveCameraDistance(
                    movingOrigin, finalOffset / finalDistance, finalDistance, ignoredNpc);
                position = movingOrigin + finalOffset.normalized * resolvedDistance;
            }
            transform.SetPositionAndRotation(position,
                Quaternion.Slerp(_blendStartRotation, destinationRotation, eased));
            if (_camera != null)
                _camera.fieldOfView = Mathf.Lerp(_blendStartFieldOfView, destinationFieldOfView, eased);
            return _blendProgress >= 1f;
        }

        /// <summary>
        /// Each frame, a conversation whose player or NPC is gone is ended. While a conversation
        /// runs, the camera blends toward the two-shot. Otherwise, input updates the orbit, and the
        /// pose is applied directly or through the return blend.
        /// </summary>
        void LateUpdate()
        {
            if (IsConversationActive)
            {
                if (target == null || _conversationNpc == null)
                    EndConversation();
            }
            if (!target) return;

            if (IsConversationActive)
            {
                // Keeps the last position current, so leaving a conversation does not read the
                // whole conversation's movement as one frame's velocity.
                _lastTargetPos = target.position;
                _hasLastPos = true;
                CalculateConversationPose(out Vector3 conversationPosition,
                    out Quaternion conversationRotation, out float conversationFieldOfView,
                    out Vector3 conversationFocus);
                ApplyBlendedPose(conversationPosition, conversationRotation,
                    conversationFieldOfView, conversationBlendDuration, conversationFocus,
                    _conversationNpc);
                return;
            }

            bool manualInput = false;
            // An open dialogue, inventory or modal case UI blocks all camera input, letting
            // auto-follow resume once the hold time runs out.
            bool uiBlocking = NPCDialogueUI.IsOpen || UI.InventoryUI.IsOpen || UI.CaseFlowUI.IsModalOpen;

            if (!uiBlocking)
            {
                var kb = Keyboard.current;
                if (kb != null)
                {
                    // Arrow keys orbit at keyOrbitSpeed degrees per second horizontally and half
                    // that vertically.
                    float kx = (kb.rightArrowKey.isPressed || kb.rightArrowKey.wasPressedThisFrame ? 1f : 0f)
                             - (kb.leftArrowKey.isPressed || kb.leftArrowKey.wasPressedThisFrame ? 1f : 0f);
                    float ky = (kb.upArrowKey.isPressed || kb.upArrowKey.wasPressedThisFrame ? 1f : 0f)
                             - (kb.downArrowKey.isPressed || kb.downArrowKey.wasPressedThisFrame ? 1f : 0f);
                    if (kx != 0f || ky != 0f)
                    {
                        _yaw += kx * keyOrbitSpeed * Time.deltaTime;
                        _pitch -= ky * keyOrbitSpeed * 0.5f * Time.deltaTime;
                        manualInput = true;
                    }
                }

                var m = Mouse.current;
                if (m != null)
                {
                    if (m.rightButton.isPressed)
                    {
                        var d = m.delta.ReadValue();
                        _yaw += d.x * lookSensitivity; _pitch -= d.y * lookSensitivity;
                        manualInput = true;
                    }
                    var s = m.scroll.ReadValue();
                    // Scroll changes yaw and pitch, not distance.
                    if (s.sqrMagnitude > 0.01f) { _yaw += s.x * scrollSensitivity; _pitch += s.y * scrollSensitivity; manualInput = true; }
                }

                if (Mobile.IosExperience.Enabled)
                {
                    Vector2 look = Mobile.IosTouchControls.ConsumeLook();
                    _yaw += look.x;
                    _pitch -= look.y;
                    // Touch look deltas are applied as given, without scaling by deltaTime.
                    manualInput = manualInput || look.sqrMagnitude > 0.0001f;
                }

                var g = Gamepad.current;
                if (g != null)
                {
                    var r = g.rightStick.ReadValue();
                    // The right stick turns up to 120 degrees per second in yaw and 90 in pitch.
                    if (r.sqrMagnitude > 0.01f) { _yaw += r.x * 120f * Time.deltaTime; _pitch -= r.y * 90f * Time.deltaTime; manualInput = true; }
                }
            }

            if (manualInput) _manualTimer = manualHoldTime;
            else _manualTimer = Mathf.Max(0f, _manualTimer - Time.deltaTime);

            if (!_hasLastPos) { _lastTargetPos = target.position; _hasLastPos = true; }
            // Flat player velocity from frame-to-frame movement; deltaTime is floored to avoid
            // dividing by zero.
            Vector3 vel = (target.position - _lastTargetPos) / Mathf.Max(Time.deltaTime, 1e-5f);
            _lastTargetPos = target.position;
            vel.y = 0f;

            // After the hold time, moving faster than 1 m/s swings the yaw toward the movement
            // direction, unless that needs more than 135 degrees, so walking toward the camera
            // does not spin it around.
            if (_manualTimer <= 0f && vel.magnitude > 1f)
            {
                float desiredYaw = Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg;
                float diff = Mathf.DeltaAngle(_yaw, desiredYaw);
                if (Mathf.Abs(diff) < 135f)
                {
                    // Turn speed scales with the angle gap and is full at 45 degrees or more; a
                    // 15-degree gap turns at a third of autoFollowSpeed.
                    float t = Mathf.Clamp01(Mathf.Abs(diff) / 45f);
                    _yaw = Mathf.MoveTowardsAngle(_yaw, desiredYaw, autoFollowSpeed * t * Time.deltaTime);
                }
            }

            _pitch = Mathf.Clamp(_pitch, -15f, 65f);

            CalculateThirdPersonPose(out Vector3 position, out Quaternion rotation);
            // The return blend ignores the last NPC and is measured from the orbit pivot. Once it
            // completes, later frames set the pose directly.
            if (_returningFromConversation)
            {
                if (ApplyBlendedPose(position, rotation, _gameplayFieldOfView,
                    returnBlendDuration, target.position + Vector3.up * pivotHeight, _returnIgnoredNpc))
                {
                    _returningFromConversation = false;
                    _returnIgnoredNpc = null;
                }
                return;
            }

            transform.SetPositionAndRotation(position, rotation);
            if (_camera != null) _camera.fieldOfView = _gameplayFieldOfView;
        }
    }
}
