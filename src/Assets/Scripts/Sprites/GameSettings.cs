/*
 * Holds four user feel settings as static state, read once from PlayerPrefs when the class is
 * first touched. Each Toggle or Cycle method changes its value and writes its key. Commit then
 * flushes PlayerPrefs and raises Changed so listeners can reapply the camera effects. The label
 * properties are rebuilt from the current values on every read.
 */
using System;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Настройки пользователя: тряска камеры, покачивание, FOV,
    /// чувствительность. Сохраняются в PlayerPrefs.
    /// </summary>
    public static class GameSettings
    {
        public static bool ShakeEnabled { get; private set; }
        public static bool BobEnabled { get; private set; }
        public static bool FovEffectsEnabled { get; private set; }
        public static float LookSensitivity { get; private set; }

        const string KeyShake = "feel_shake";
        const string KeyBob = "feel_bob";
        const string KeyFov = "feel_fov";
        const string KeySensitivity = "feel_sensitivity";

        static GameSettings()
        {
            // Missing keys default to 1 (on). Any stored integer other than 1 reads as off.
            ShakeEnabled = PlayerPrefs.GetInt(KeyShake, 1) == 1;
            BobEnabled = PlayerPrefs.GetInt(KeyBob, 1) == 1;
            FovEffectsEnabled = PlayerPrefs.GetInt(KeyFov, 1) == 1;
            // Clamped so an out-of-range stored value lands within the 0.5–2 range that
            // CycleSensitivity steps through.
            LookSensitivity = Mathf.Clamp(PlayerPrefs.GetFloat(KeySensitivity, 1f), 0.5f, 2f);
        }

        public static event Action Changed;

        public static void ToggleShake()
        {
            ShakeEnabled = !ShakeEnabled;
            PlayerPrefs.SetInt(KeyShake, ShakeEnabled ? 1 : 0);
            Commit();
        }

        public static void ToggleBob()
        {
            BobEnabled = !BobEnabled;
            PlayerPrefs.SetInt(KeyBob, BobEnabled ? 1 : 0);
            Commit();
        }

        public static void ToggleFov()
        {
            FovEffectsEnabled = !FovEffectsEnabled;
            PlayerPrefs.SetInt(KeyFov, FovEffectsEnabled ? 1 : 0);
            Commit();
        }

        /// <summary>Чувствительность цикличит по ступеням 0,5×…2,0×.</summary>
        public static void CycleSensitivity()
        {
            float[] steps = { 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f };
            int idx = 0;
            // Finds the current step within a 0.01 tolerance. If none matches, as with a clamped
            // 1.1, idx stays 0 and the next value becomes 0.75.
            for (int i = 0; i < steps.Length; i++)
                if (Mathf.Abs(steps[i] - LookSensitivity) < 0.01f) { idx = i; break; }
            // The modulo wraps the last step back to the first: 2.0 → 0.5.
            LookSensitivity = steps[(idx + 1) % steps.Length];
            PlayerPrefs.SetFloat(KeySensitivity, LookSensitivity);
            Commit();
        }

        public static string ShakeLabel => "Тряска камеры: " + (ShakeEnabled ? "вкл" : "выкл");
        public static string BobLabel => "Покачивание: " + (BobEnabled ? "вкл" : "выкл");
        public static string FovLabel => "Эффект FOV: " + (FovEffectsEnabled ? "вкл" : "выкл");
        public static string SensitivityLabel => $"Чувствительность: {LookSensitivity:0.00}×";

        /// <summary>
        /// Save runs before Changed so that listeners reacting to the event already see the
        /// persisted value.
        /// </summary>
        static void Commit()
        {
            PlayerPrefs.Save();
            Changed?.Invoke(); // подписчики обновляют шейкер/покачивание/FOV
        }
    }
}
