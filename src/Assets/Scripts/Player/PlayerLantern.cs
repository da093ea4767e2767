/*
 * Each LateUpdate this places the light slightly ahead of and below the camera, picks a base
 * intensity from day or night, and multiplies it by a two-sine flicker. Awake resolves references
 * from children and sets the colour.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Фонарь игрока: тёплый мерцающий свет перед камерой.
    /// Ночью горит ярко, днём почти гаснет.
    /// </summary>
    public class PlayerLantern : MonoBehaviour
    {
        [Header("Ссылки")]
        public Light lantern;

        public Camera targetCamera;

        [Header("Свет")]
        public float nightIntensity = 1.7f;
        public float dayIntensity = 0.25f;
        public Color warmColor = new Color(1f, 0.78f, 0.48f);

        [Header("Мерцание")]
        public float flickerAmount = 0.22f;
        public float flickerSpeed = 6f;

        private float _noiseSeed;

        private void Awake()
        {
            if (targetCamera == null) targetCamera = GetComponentInChildren<Camera>();
            if (lantern == null) lantern = GetComponentInChildren<Light>();
            // The random seed offsets the flicker phase, so separate lanterns do not flicker in
            // step.
            _noiseSeed = Random.value * 100f;
            if (lantern != null) lantern.color = warmColor;
        }

        private void LateUpdate()
        {
            if (lantern == null || targetCamera == null) return;

            // Чуть ниже и перед камерой.
            lantern.transform.position = targetCamera.transform.position
                + targetCamera.transform.forward * 0.45f
                - targetCamera.transform.up * 0.25f;

            DayNightCycle cycle = DayNightCycle.Instance;
            // Dayness is either 0 or 1, so day and night switch without blending. Without a cycle,
            // 0.35 gives Lerp(1.7, 0.25, 0.35) = about 1.19.
            float dayness = cycle != null ? (cycle.IsNight ? 0f : 1f) : 0.35f;
            float baseIntensity = Mathf.Lerp(nightIntensity, dayIntensity, dayness);

            float t = Time.time * flickerSpeed + _noiseSeed;
            // The sine weights sum to 1, so the factor stays within 1 ± flickerAmount: 0.78 to
            // 1.22 at the default.
            float flicker = 1f + (Mathf.Sin(t) * 0.6f + Mathf.Sin(t * 2.7f) * 0.4f) * flickerAmount;
            // The clamp keeps intensity non-negative when flickerAmount is above 1.
            lantern.intensity = Mathf.Max(0f, baseIntensity * flicker);
            lantern.color = warmColor;
        }
    }
}
