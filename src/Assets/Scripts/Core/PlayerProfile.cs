/*
 * Keeps the player's hit points in a scene singleton and reports each change through OnHpChanged
 * as current and maximum values.
 */
using System;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Здоровье игрока.
    /// </summary>
    public class PlayerProfile : MonoBehaviour
    {
        public static PlayerProfile Instance { get; private set; }

        [Header("Настройки")]
        public int maxHp = 30;

        public int CurrentHp { get; private set; }

        public int MaxHp => maxHp;

        public bool IsFull => CurrentHp >= maxHp;

        public event Action<int, int> OnHpChanged;

        private void Awake()
        {
            Instance = this;
            // Starts full but at least 1, without raising OnHpChanged.
            CurrentHp = Mathf.Max(1, maxHp);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void SetHp(int value)
        {
            // Every write is clamped to 0..maxHp and always notifies, even when unchanged;
            // Heal(10) at 25 of 30 gives SetHp(35), which stores 30.
            CurrentHp = Mathf.Clamp(value, 0, maxHp);
            OnHpChanged?.Invoke(CurrentHp, maxHp);
        }

        public void ResetToMax()
        {
            SetHp(maxHp);
        }

        public void Heal(int amount)
        {
            if (amount <= 0)
            {
                return;
            }

            SetHp(CurrentHp + amount);
        }
    }
}
