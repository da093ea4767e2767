/*
 * Offsets the object's local position each frame for walking bob, idle breathing and a dip on
 * landing, and plays footsteps by distance travelled. LateUpdate reads speed, sprint and grounded
 * state from a PlayerMovement and builds an offset on top of the position captured in Awake.
 * HandleFootsteps then accumulates distance and plays a sound through AudioManager.
 */
using UnityEngine;

namespace Valtanex
{
    public class HeadBob : MonoBehaviour
    {
        [Header("Покачивание при ходьбе")]
        public float bobFrequency = 8.5f;
        public float bobAmplitude = 0.045f;
        public float bobSideAmplitude = 0.02f;

        [Header("Дыхание в покое")]
        public float idleFrequency = 1.4f;
        public float idleAmplitude = 0.012f;

        [Header("Приседание при приземлении")]
        public float landDipStrength = 0.08f;
        public float landDipSpeed = 6f;

        [Header("Шаги")]
        public string footstepSoundKey = "step";
        public float stepDistance = 2f;
        [Range(0f, 1f)] public float stepVolumeScale = 0.5f;

        [Header("Ссылки")]
        [Tooltip("Источник скорости ходьбы. Если пусто — ищется на родителе.")]
        public PlayerMovement movement;
        public float extraHeight;

        /// <summary>
        /// Local position taken at Awake; each frame's result is this plus a fresh offset, so
        /// offsets never build up.
        /// </summary>
        Vector3 _basePosition;
        float _bobTime;
        float _idleTime;
        float _distanceSinceStep;
        float _landDip;
        /// <summary>
        /// Starts true so the first grounded frame does not trigger a landing dip.
        /// </summary>
        bool _wasGrounded = true;

        void Awake()
        {
            _basePosition = transform.localPosition;
            if (movement == null)
                movement = GetComponentInParent<PlayerMovement>();
        }

        void LateUpdate()
        {
            if (movement == null)
                return;

            float dt = Time.deltaTime;
            // Speed as a 0..1 fraction of walk speed, e.g. CurrentSpeed 3 with walkSpeed 4 gives
            // 0.75; sprinting past walkSpeed clamps to 1, and the Max guards against a zero
            // walkSpeed.
            float speed01 = Mathf.Clamp01(movement.CurrentSpeed / Mathf.Max(0.01f, movement.walkSpeed));
            float sprintMul = movement.IsSprinting ? 1.45f : 1f;

            Vector3 offset = Vector3.zero;

            if (!GameSettings.BobEnabled)
            {
                HandleFootsteps(speed01, dt);
                // With bob off, footsteps still play but the landing dip is skipped.
                transform.localPosition = _basePosition + Vector3.up * extraHeight;
                return;
            }

            if (speed01 > 0.05f)
            {
                _bobTime += dt * bobFrequency * Mathf.Lerp(0.6f, 1.25f, speed01) * sprintMul;
                float vertical = Mathf.Sin(_bobTime * Mathf.PI * 2f) * bobAmplitude * speed01 * sprintMul;
                // Sine of bobTime*PI runs at half the vertical rate, giving one side sway per two
                // vertical bobs.
                float lateral = Mathf.Sin(_bobTime * Mathf.PI) * bobSideAmplitude * speed01 * sprintMul;
                offset.x += lateral;
                offset.y += vertical;

                HandleFootsteps(speed01, dt);
            }
            else
            {
                _idleTime += dt * idleFrequency;
                offset.y += Mathf.Sin(_idleTime * Mathf.PI * 2f) * idleAmplitude;
                // Standing still primes half a step, so the first footstep after starting to move
                // comes after half of stepDistance.
                _distanceSinceStep = stepDistance * 0.5f;
            }

            bool grounded = movement.IsGrounded;
            if (grounded && !_wasGrounded)
                _landDip = landDipStrength;
            _wasGrounded = grounded;

            if (_landDip > 0.0001f)
            {
                // Decays linearly; with the defaults, 0.08 at 6 per second, the dip lasts about
                // 0.013 s.
                _landDip = Mathf.MoveTowards(_landDip, 0f, landDipSpeed * dt);
                offset.y -= _landDip;
            }

            offset.y += extraHeight;
            transform.localPosition = _basePosition + offset;
        }

        void HandleFootsteps(float speed01, float dt)
        {
            if (AudioManager.Instance == null)
                return;
            if (movement.CurrentSpeed < 0.4f)
                return;

            _distanceSinceStep += movement.CurrentSpeed * dt;
            // Faster movement shortens the stride: at speed01 1, a stepDistance of 2 becomes 1.4.
            float step = Mathf.Lerp(stepDistance, stepDistance * 0.7f, speed01);
            if (_distanceSinceStep < step)
                return;

            _distanceSinceStep = 0f;
            AudioManager.Instance.PlaySFX(footstepSoundKey, stepVolumeScale);
        }
    }
}
