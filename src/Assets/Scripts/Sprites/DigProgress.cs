using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Чистая логика прогресса копания/смахивания (без Unity-объектов).
    /// Прогресс растёт от 0 до 1 за <see cref="Duration"/> секунд удержания;
    /// когда руки на могиле нет, прогресс плавно убывает.
    /// </summary>
    public class DigProgress
    {
        /// <summary>Секунд непрерывного удержания до 100%.</summary>
        public float Duration { get; private set; }
        /// <summary>Текущий прогресс 0..1.</summary>
        public float Value { get; private set; }

        public bool IsComplete => Value >= 1f;
        public bool IsEmpty => Value <= 0.0001f;

        public DigProgress(float durationSeconds)
        {
            Duration = durationSeconds <= 0f ? 1f : durationSeconds;
        }

        /// <summary>Рука на могиле: прогресс растёт пропорционально удержанию.</summary>
        public void Tick(float deltaTime)
        {
            if (deltaTime <= 0f) return;
            Value = Mathf.Clamp01(Value + deltaTime / Duration);
        }

        /// <summary>Рука не на могиле: прогресс плавно убывает (скорость сброса = 1/<paramref name="resetSeconds"/> в секунду).</summary>
        public void TickDecay(float deltaTime, float resetSeconds = 0.15f)
        {
            if (deltaTime <= 0f) return;
            float rate = 1f / Mathf.Max(0.01f, resetSeconds);
            Value = Mathf.MoveTowards(Value, 0f, deltaTime * rate);
        }

        /// <summary>Жёсткий сброс прогресса в 0.</summary>
        public void ResetHard()
        {
            Value = 0f;
        }
    }
}
