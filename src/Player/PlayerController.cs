/*
 * Moves a CharacterController using keyboard, gamepad and, when the iOS mode is on, touch input,
 * relative to the main camera's axes flattened onto the ground. Gravity runs first each frame, so
 * falling continues even while a dialogue, inventory or case modal is open. Only after that is
 * planar input read and applied. Vertical and planar motion use two separate Move calls, and the
 * grounded flag comes only from the vertical one.
 */
using MurderMystery.Mobile;
using MurderMystery.NPC;
using MurderMystery.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MurderMystery.Player
{
    [RequireComponent(typeof(CharacterController))]
    public class PlayerController : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField] private float moveSpeed = 5f;
        [SerializeField] private float sprintSpeed = 8f;
        [SerializeField] private float rotationSpeed = 720f;
        [SerializeField] private float gravity = -9.81f;

        private CharacterController _controller;
        /// <summary>
        /// Vertical speed in units per second; it is reset to a small negative value while
        /// grounded.
        /// </summary>
        private float _verticalVelocity;
        /// <summary>
        /// Set by the previous frame's gravity Move and read at the start of the next one.
        /// </summary>
        private bool _isGrounded;
        private Camera _mainCamera;
        /// <summary>
        /// Horizontal velocity carried between frames, so speed eases toward the input instead of
        /// snapping to it.
        /// </summary>
        private Vector3 _planarVelocity;

        private void Awake()
        {
            _controller = GetComponent<CharacterController>();
            // With a zero minimum, even the tiny grounded step of -2 × deltaTime is actually
            // performed, so it can still touch the ground and report Below.
            _controller.minMoveDistance = 0f;
        }

        private void Start()
        {
            _mainCamera = Camera.main;
        }

        private void Update()
        {
            ApplyGravity();

            // While any of these UIs is open the player stands still. Zeroing the carried velocity
            // makes movement restart from rest when the UI closes, instead of coasting.
            if (NPCDialogueUI.IsOpen || InventoryUI.IsOpen || CaseFlowUI.IsModalOpen)
            {
                _planarVelocity = Vector3.zero;
                return;
            }

            var input = ReadInput();
            Move(input);
        }

        private Vector2 ReadInput()
        {
            // Touch movement is the starting value, and keyboard and stick are added to it, so the
            // sources combine rather than override each other.
            var move = IosExperience.Enabled ? IosTouchControls.Movement : Vector2.zero;

            var keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (keyboard.wKey.isPressed || keyboard.wKey.wasPressedThisFrame) move.y += 1;
                if (keyboard.sKey.isPressed || keyboard.sKey.wasPressedThisFrame) move.y -= 1;
                if (keyboard.aKey.isPressed || keyboard.aKey.wasPressedThisFrame) move.x -= 1;
                if (keyboard.dKey.isPressed || keyboard.dKey.wasPressedThisFrame) move.x += 1;
            }

            var gamepad = Gamepad.current;
            if (gamepad != null)
            {
                move += gamepad.leftStick.ReadValue();
            }

            // Only vectors longer than 1 are normalized, so diagonal keys (1,1) become about
            // (0.707,0.707) while a half-tilted stick keeps its smaller magnitude.
            if (move.sqrMagnitude > 1f)
                move.Normalize();

            return move;
        }

        private void Move(Vector2 moveInput)
        {
            // Camera.main is looked up again if it was missing at Start. With no camera at all,
            // the player neither turns nor moves horizontally.
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }

            if (_mainCamera == null)
                return;

            var cameraForward = _mainCamera.transform.forward;
            var cameraRight = _mainCamera.transform.right;
            // Flattening and renormalizing keeps motion on the ground plane, so a downward-pitched
            // camera does not slow forward movement.
            cameraForward.y = 0f;
            cameraRight.y = 0f;
            cameraForward.Normalize();
            cameraRight.Normalize();

            var desiredDirection = cameraForward * moveInput.y + cameraRight * moveInput.x;

            // The threshold avoids LookRotation on a near-zero vector and leaves facing unchanged
            // when input stops.
            if (desiredDirection.sqrMagnitude > 0.01f)
            {
                var targetRotation = Quaternion.LookRotation(desiredDirection);
                // Turns at most rotationSpeed degrees per second; at 720, a half turn takes 0.25
                // s.
                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation,
                    targetRotation,
                    rotationSpeed * Time.deltaTime
                );
            }

            var keyboard = Keyboard.current;
            var isSprinting = (keyboard != null && (keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed))
                || (Gamepad.current != null && Gamepad.current.leftStickButton.isPressed);

            float currentSpeed = isSprinting ? sprintSpeed : moveSpeed;

            // Slowing down (44 units/s²) is quicker than speeding up (32). Reaching walk speed 5
            // from rest takes about 0.16 s, and stopping from sprint speed 8 takes about 0.18 s.
            var acceleration = moveInput.sqrMagnitude > 0.01f ? 32f : 44f;
            _planarVelocity = Vector3.MoveTowards(
                _planarVelocity,
                desiredDirection * currentSpeed,
                acceleration * Time.deltaTime);
            _controller.Move(_planarVelocity * Time.deltaTime);
        }

        private void ApplyGravity()
        {
            if (_isGrounded)
            {
                // A small constant downward speed keeps the next Move pressing into the ground so
                // Below stays set. Resetting it, rather than accumulating, stops fall speed from
                // building while standing.
                _verticalVelocity = -2f;
            }
            else
            {
                // In the air speed accumulates, e.g. after 0.5 s of falling from -2 it is about
                // -6.9.
                _verticalVelocity += gravity * Time.deltaTime;
            }

            // Only this vertical Move decides grounding; the flags from the later planar Move are
            // ignored.
            _isGrounded = (_controller.Move(Vector3.up * (_verticalVelocity * Time.deltaTime)) & CollisionFlags.Below) != 0;
        }
    }
}
