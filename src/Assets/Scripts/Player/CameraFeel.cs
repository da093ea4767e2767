/*
 * Each frame this picks a target field of view from game state, eases the camera toward it, and
 * rolls the node around its local Z axis while the player has movement input. When effects are off
 * the target is the base FOV. Otherwise combat takes priority over sprint. Both FOV and roll ease
 * by unscaled delta time, so they keep moving while the time scale is zero. Awake fills in missing
 * references and snaps the FOV to the base value.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Живость камеры: FOV расширяется при спринте, в бою
    /// суживается, а при стрейфе камера чуть кренится в сторону движения.
    /// Вешается на узел камеры.
    /// </summary>
    public class CameraFeel : MonoBehaviour
    {
        [Header("Ссылки")]
        public Camera camera;
        public PlayerMovement movement;

        [Header("Поле зрения")]
        public float baseFov = 62f;
        public float sprintFov = 70f;
        public float combatFov = 56f;
        public float fovSpeed = 5f;

        [Header("Наклон")]
        public float maxTilt = 1.6f;
        public float tiltSpeed = 6f;

        private float _targetFov;
        private float _tilt;

        private void Awake()
        {
            if (camera == null) camera = GetComponentInChildren<Camera>();
            if (movement == null) movement = GetComponentInParent<PlayerMovement>();
            _targetFov = baseFov;
            if (camera != null) camera.fieldOfView = baseFov;
        }

        private void Update()
        {
            if (camera == null) return;

            InputController input = InputController.Instance;
            GameStateMachine state = GameStateMachine.Instance;
            bool inCombat = state != null && state.CurrentState == GameState.Combat;
            bool sprinting = movement != null && movement.IsSprinting;
            // This is true for any movement input, not only sideways input, but only the x
            // component sets the roll, so pure forward input gives zero roll.
            bool strafing = input != null && input.Move.sqrMagnitude > 0.01f;

            _targetFov = !GameSettings.FovEffectsEnabled ? baseFov
                       : inCombat ? combatFov
                       : sprinting ? sprintFov
                       : baseFov;
            // The Lerp factor is fovSpeed times dt: at 5 and 60 fps that is about 0.083, so each
            // frame closes roughly 8% of the gap.
            camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, _targetFov, fovSpeed * Time.unscaledDeltaTime);

            // A/D наклоняет в сторону движения; в бою не крутим.
            float targetTilt = 0f;
            if (GameSettings.FovEffectsEnabled && !inCombat && strafing)
            {
                // The sign is negated, so D (x = +1) rolls to -1.6 degrees at the default maxTilt.
                targetTilt = -input.Move.x * maxTilt;
            }
            _tilt = Mathf.Lerp(_tilt, targetTilt, tiltSpeed * Time.unscaledDeltaTime);

            Vector3 euler = transform.localEulerAngles;
            // Only Z is written; the X and Y read just above are kept as they are.
            transform.localEulerAngles = new Vector3(euler.x, euler.y, _tilt);
        }
    }
}
