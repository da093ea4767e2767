using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// День-ночь: поворачивает солнце, плавно меняет свет, туман и фоновое освещение.
    /// Зона может подкрасить настроение через ApplyZoneMood.
    ///
    /// Настройка в сцене:
    ///   1. Создать пустой объект DayNightCycle и повесить этот скрипт.
    ///   2. Перетащить в него Directional Light.
    ///   3. Подправить dayLengthSeconds (сколько длится полный цикл).
    ///
    /// Время идёт каждый кадр, а свет и туман применяются раз в slowInterval сек.
    /// </summary>
    public class DayNightCycle : MonoBehaviour
    {
        [Header("Ссылки")]
        public Light sun;

        [Header("Время")]
        [Tooltip("Сколько секунд длится полный цикл суток.")]
        public float dayLengthSeconds = 300f;
        [Tooltip("0 — полночь, 0.25 — рассвет, 0.5 — полдень, 0.75 — закат.")]
        [Range(0f, 1f)] public float timeOfDay = 0.25f;
        public bool paused;

        [Header("Свет")]
        public float nightIntensity = 0.35f;
        public float dayIntensity = 1.15f;
        public Color nightLight = new Color(0.45f, 0.55f, 0.85f);
        public Color dayLight   = new Color(1.0f, 0.95f, 0.85f);

        [Header("Туман и фон")]
        public Color nightFog = new Color(0.03f, 0.04f, 0.08f);
        public Color dayFog   = new Color(0.55f, 0.60f, 0.68f);

        /// <summary>
        /// Tints multiply the colors, so white leaves them unchanged.
        /// </summary>
        Color _zoneLight = Color.white;
        Color _zoneFog   = Color.white;
        Color _zoneAmbient = Color.white;

        [Header("Производительность")]
        [Tooltip("Как часто применять свет и туман. 0.1 = 10 раз в секунду.")]
        public float slowInterval = 0.1f;

        public static DayNightCycle Instance { get; private set; }

        /// <summary>Сейчас ночь (свет приглушён)?</summary>
        public bool IsNight => timeOfDay < 0.22f || timeOfDay > 0.80f;

        public string ClockText
        {
            get
            {
                // Example: 0.3 × 24 = 7.2 hours, shown as 07:12.
                int h = Mathf.FloorToInt(timeOfDay * 24f);
                int m = Mathf.FloorToInt((timeOfDay * 24f - h) * 60f);
                return $"{h:00}:{m:00}";
            }
        }

        void Awake() => Instance = this;
        void OnDestroy() { if (Instance == this) Instance = null; }

        float _nextSlow;

        void Update()
        {
            // Time advances on scaled time every frame, but visuals refresh on unscaled time, so
            // they keep updating while timeScale is 0.
            Tick(Time.deltaTime);

            if (Time.unscaledTime < _nextSlow) return;
            // The 0.02 floor stops a zero or negative interval from refreshing every frame.
            _nextSlow = Time.unscaledTime + Mathf.Max(0.02f, slowInterval);
            ApplyVisuals();
        }

        void Tick(float dt)
        {
            // This also avoids dividing by a near-zero day length.
            if (paused || dayLengthSeconds <= 0.01f) return;
            timeOfDay += dt / dayLengthSeconds;
            while (timeOfDay >= 1f) timeOfDay -= 1f;
        }

        public void SetTime(float value)
        {
            // Repeat wraps into [0,1), e.g. -0.25 becomes 0.75. Visuals update at once instead of
            // on the next interval.
            timeOfDay = Mathf.Repeat(value, 1f);
            Apply();
        }

        /// <summary>Зона может окрасить день-ночь по-своему (темнее, теплее, краснее).</summary>
        public void ApplyZoneMood(ZoneData zone)
        {
            if (zone == null) return;
            _zoneLight = zone.lightTint;
            _zoneFog = zone.fogTint;
            _zoneAmbient = zone.ambientTint;
            Apply();
        }

        /// <summary>
        /// Example: 0.25 gives 0.71 × 1.15 ≈ 0.81. The clamp holds full day from about 0.34 to
        /// 0.66.
        /// </summary>
        void Apply()
        {
            // sin даёт плавный переход: 0 — ночь, 1 — день.
            float day = Mathf.Clamp01(Mathf.Sin(timeOfDay * Mathf.PI) * 1.15f);

            // Pitch is 0 at 0.25 and 90 degrees at 0.5, so the light points straight down at noon.
            if (sun != null)
            {
                // Солнце описывает дугу; ночью оно уходит под горизонт.
                sun.transform.rotation = Quaternion.Euler(timeOfDay * 360f - 90f, -35f, 0f);
                sun.color = Color.Lerp(nightLight, dayLight, day) * _zoneLight;
                sun.intensity = Mathf.Lerp(nightIntensity, dayIntensity, day);
            }

            RenderSettings.ambientLight = Color.Lerp(nightFog * 1.6f, dayFog * 0.7f, day) * _zoneAmbient;
            RenderSettings.fogColor = Color.Lerp(nightFog, dayFog, day) * _zoneFog;
        }

        void ApplyVisuals() => Apply();
    }
}
