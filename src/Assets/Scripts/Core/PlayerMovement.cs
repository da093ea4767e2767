/*
 * Drives a first-person character. Each frame that the game state and the local lock allow it,
 * mouse input turns the body and tilts the camera root, and move input walks the
 * CharacterController under gravity. The lock follows GameStateMachine's state-change event, which
 * is subscribed in OnEnable and read once in Start, and SetMovementLocked overrides it until the
 * next state change. While blocked, movement still runs with zero input, so gravity keeps acting
 * and CurrentSpeed decays toward zero.
 */
using System;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Контроллер игрока: CharacterController + взгляд мышью.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class PlayerMovement : MonoBehaviour
    {
        [Header("Ссылки")]
        public Transform cameraRoot;

        [Header("Настройки движения")]
        public float walkSpeed = 4f;

        [Tooltip("Множитель скорости при зажатом Shift.")]
        public float sprintMultiplier = 1.65f;
        public float mouseSensitivity = 2f;
        public float verticalLookMin = -80f;
        public float verticalLookMax = 80f;
        public float gravity = -18f;
        public float groundedStick = -2f;

        public bool MovementLocked { get; private set; }

        public float CurrentSpeed { get; private set; }

        public bool IsGrounded => _controller != null && _controller.isGrounded;

        public bool IsSprinting { get; private set; }

        /// <summary>
        /// Extra pitch in degrees on top of the mouse pitch. It is never folded into _pitch, so
        /// setting it back to 0 returns the view to where the player aimed.
        /// </summary>
        public float pitchOffset;

        private CharacterController _controller;
        private float _pitch;
        private float _appliedPitchOffset;
        private float _verticalVelocity;
        private bool _ready;

        private void Awake()
        {
            _controller = GetComponent<CharacterController>();

            // Falls back to the first child camera. If there is none, the component disables
            // itself and _ready stays false, so Update does nothing.
            if (cameraRoot == null)
            {
                Camera cam = GetComponentInChildren<Camera>();
                if (cam != null)
                {
                    cameraRoot = cam.transform;
                }
            }

            if (cameraRoot == null)
            {
                Debug.LogError("[PlayerMovement] Camera not assigned — скрипт отключён.");
                enabled = false;
                return;
            }

            _ready = true;
        }

        private void OnEnable()
        {
            GameStateMachine.OnAnyStateChanged += HandleStateChanged;
        }

        private void OnDisable()
        {
            GameStateMachine.OnAnyStateChanged -= HandleStateChanged;
        }

        private void Start()
        {
            if (GameStateMachine.Instance != null)
            {
                // A state change raised before OnEnable subscribed would be missed, so the current
                // state is read once here.
                HandleStateChanged(GameStateMachine.Instance.CurrentState);
            }
        }

        private void HandleStateChanged(GameState state)
        {
            MovementLocked = !StateTransitions.MovementAllowed(state);
        }

        public void SetMovementLocked(bool locked)
        {
            MovementLocked = locked;
        }

        private void Update()
        {
            if (!_ready)
            {
                return;
            }

            float dt = Time.deltaTime;

            // A missing state machine blocks movement just like the lock.
            bool blocked =
                MovementLocked
                || GameStateMachine.Instance == null
                || !GameStateMachine.Instance.IsMovementAllowed;

            if (!blocked)
            {
                UpdateLook(dt);
                UpdateMove(dt);
            }
            else
            {
                UpdateMove(dt, Vector2.zero);
            }
        }

        private void UpdateLook(float dt)
        {
            InputController input = InputController.Instance;

            if (input == null)
            {
                return;
            }

            Vector2 look = input.Look * GameSettings.LookSensitivity;
            bool reading = look.sqrMagnitude > 0f;

            if (reading)
            {
                // Yaw turns the whole body, so moves follow the view; pitch tilts only cameraRoot.
                // Input is scaled by both GameSettings.LookSensitivity and mouseSensitivity.
                transform.Rotate(0f, look.x * mouseSensitivity, 0f, Space.Self);

                _pitch -= look.y * mouseSensitivity;
                _pitch = Mathf.Clamp(_pitch, verticalLookMin, verticalLookMax);
            }

            // Объекты взаимодействия смещают «смотрю прямо», но не мешают управлению мышью
            if (!reading && Mathf.Abs(pitchOffset - _appliedPitchOffset) < 0.01f)
            {
                return;
            }
            // The camera is rewritten only when the mouse moved or the offset changed by 0.01
            // degrees or more. Pitch and offset are clamped together: _pitch 70 plus offset 20
            // gives 80.
            _appliedPitchOffset = pitchOffset;

            float effectivePitch = Mathf.Clamp(_pitch + pitchOffset, verticalLookMin, verticalLookMax);
            cameraRoot.localRotation = Quaternion.Euler(effectivePitch, 0f, 0f);
        }

        private void UpdateMove(float dt)
        {
            InputController input = InputController.Instance;
            // The blocked branch does not refresh this flag. Its zero input can never pass the
            // sprint check in UpdateMove.
            IsSprinting = input != null && input.SprintHeld && !MovementLocked;

            UpdateMove(dt, input != null ? input.Move : Vector2.zero);
        }

        private void UpdateMove(float dt, Vector2 moveInput)
        {
            Vector3 planar = transform.right * moveInput.x + transform.forward * moveInput.y;

            // Diagonal input (1,1) has length about 1.41 and is scaled down to 1, so diagonals are
            // not faster. Analog input shorter than 1 keeps its partial speed.
            if (planar.sqrMagnitude > 1f)
            {
                planar.Normalize();
            }

            // Гравитация — всегда тянет вниз, чтобы игрок стоял на земле
            if (_controller.isGrounded && _verticalVelocity < 0f)
            {
                // While grounded and falling, velocity is reset to groundedStick so the controller
                // keeps pressing into the floor. Otherwise gravity accumulates, for example -18 ×
                // 0.02 s adds -0.36 per frame.
                _verticalVelocity = groundedStick;
            }
            else
            {
                _verticalVelocity += gravity * dt;
            }

            float speed = walkSpeed;

            if (IsSprinting && planar.sqrMagnitude > 0.01f)
            {
                speed *= sprintMultiplier;
            }

            Vector3 velocity = planar * speed;
            velocity.y = _verticalVelocity;

            _controller.Move(velocity * dt);

            float planarSpeed = planar.magnitude * speed;
            // At 60 fps the factor 12·dt is about 0.2, so each frame closes 20% of the gap to the
            // target speed: 4 walking or 4 × 1.65 = 6.6 sprinting.
            CurrentSpeed = Mathf.Lerp(CurrentSpeed, planarSpeed, 12f * dt);
        }
    }
}
