/*
 * Pushes inspector values into Unity's global Application, QualitySettings, Time and
 * RenderSettings, and onto the main camera. Apply runs once in Awake and again after each
 * inspector edit made during play, so values can be tuned live.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Настройки производительности: частота кадров, тени, дальность, качество.
    /// </summary>
    public class PerformanceSettings : MonoBehaviour
    {
        [Header("Частота кадров")]
        [Tooltip("0 = не ограничивать.")]
        public int targetFrameRate = 90;

        [Tooltip("Выключить — меньше задержка ввода.")]
        public bool vSync;

        [Header("Тени")]
        public float shadowDistance = 45f;

        [Tooltip("Сколько источников света могут давать тени.")]
        public int shadowCascades = 2;

        [Header("Дальность")]
        public float cameraFarClip = 160f;
        public float fogDensity = 0.022f;

        [Header("Качество")]
        [Tooltip("Уровень качества из Project Settings. -1 — не менять.")]
        public int qualityLevel = -1;

        private void Awake()
        {
            Apply();
        }

        private void OnValidate()
        {
            // OnValidate also runs on inspector edits outside play mode, and those edits are not
            // applied.
            if (Application.isPlaying)
            {
                Apply();
            }
        }

        private void Apply()
        {
            // The quality level is set first so the individual values below override what that
            // level carries. A value of -1, or an index past the end of QualitySettings.names,
            // keeps the current level.
            if (qualityLevel >= 0 && qualityLevel < QualitySettings.names.Length)
            {
                QualitySettings.SetQualityLevel(qualityLevel, true);
            }

            Application.targetFrameRate = targetFrameRate;
            QualitySettings.vSyncCount = vSync ? 1 : 0;

            QualitySettings.shadowDistance = shadowDistance;
            QualitySettings.shadowCascades = Mathf.Max(0, shadowCascades);

            // Физика 30 Гц
            Time.fixedDeltaTime = 1f / 30f;

            RenderSettings.fog = true;
            RenderSettings.fogDensity = fogDensity;

            Camera cam = Camera.main;
            if (cam != null)
            {
                cam.farClipPlane = cameraFarClip;
            }
        }
    }
}
