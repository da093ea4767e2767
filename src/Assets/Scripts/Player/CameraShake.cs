using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Тряска камеры.
    /// Позиция узла запоминается один раз и после тряски возвращается на место,
    /// чтобы смещения не накапливались.
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        public static CameraShake Instance { get; private set; }

        [Header("Настройки")]
        [Tooltip("Максимальное смещение в метрах.")]
        public float maxOffset = 0.09f;
        public float frequency = 22f;

        private float _strength;
        private float _remaining;
        private float _duration;
        private Vector3 _basePosition;
        private bool _captured;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void LateUpdate()
        {
            if (!_captured)
            {
                _basePosition = transform.localPosition;
                _captured = true;
            }

            if (_remaining <= 0f)
            {
                transform.localPosition = _basePosition;
                return;
            }

            _remaining -= Time.deltaTime;
            // Доля остатка: амплитуда затухает к концу тряски.
            float t = _duration > 0f ? Mathf.Clamp01(_remaining / _duration) : 0f;
            float amplitude = maxOffset * _strength * t;
            float phase = Time.time * frequency;
            Vector3 noise = new Vector3(
                Mathf.Sin(phase * 1.7f) * amplitude,
                Mathf.Sin(phase * 2.3f) * amplitude,
                0f);
            transform.localPosition = _basePosition + noise;
        }

        /// <summary>
        /// strength 0..1 скейлит амплитуду относительно maxOffset.
        /// Сильный удар побеждает слабый, а не наоборот.
        /// </summary>
        public static void Shake(float strength, float duration)
        {
            if (!GameSettings.ShakeEnabled) return;
            CameraShake cam = Instance;
            if (cam == null) return;

            strength = Mathf.Clamp01(strength);
            // Уже трясёт сильнее этого удара — слабый не перебивает.
            if (cam._remaining > 0f && strength < cam._strength) return;

            cam._strength = strength;
            cam._duration = Mathf.Max(0.05f, duration);
            cam._remaining = cam._duration;
        }
    }
}
