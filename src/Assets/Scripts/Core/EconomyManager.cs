/*
 * Keeps the player's like balance and is reached through the static Instance, which Awake sets.
 * Init sets the balance directly and notifies listeners with a delta of 0. AddLikes and SpendLikes
 * instead go through Changed, which raises OnLikesChanged with the new total and the signed delta,
 * then marks the save dirty when a SaveSystem exists. Kill rewards and revive costs per MemType
 * are read from likesTable, which Awake fills with a defaults instance if none was assigned in the
 * Inspector.
 */
using System;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Кошелёк лайков: начисление, траты, награды и цены из таблицы лайков.
    /// </summary>
    public class EconomyManager : MonoBehaviour
    {
        public static EconomyManager Instance { get; private set; }

        [Header("Данные")]
        [Tooltip("Награда за убийство и цена оживления по типу мема. Пусто — значения по умолчанию.")]
        public LikesTable likesTable;

        public int CurrentLikes { get; private set; }

        /// <summary>Новая сумма и изменение.</summary>
        public event Action<int, int> OnLikesChanged;

        private void Awake()
        {
            // Each Awake overwrites Instance; OnDestroy clears it only if it still points at this
            // object, so destroying an older manager leaves a newer one registered.
            Instance = this;

            if (likesTable == null)
            {
                likesTable = ScriptableObject.CreateInstance<LikesTable>();
                likesTable.ResetToDefaults();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>Выставить сумму (новая игра, загрузка) — без отметки сохранения.</summary>
        public void Init(int likes)
        {
            // Negative input becomes 0; for example, Init(-5) leaves 0 likes and reports (0, 0).
            CurrentLikes = Mathf.Max(0, likes);
            OnLikesChanged?.Invoke(CurrentLikes, 0);
        }

        public void AddLikes(int amount)
        {
            if (amount <= 0)
            {
                return;
            }

            CurrentLikes += amount;
            Changed(amount);
        }

        /// <summary>Списать лайки. false — не хватает (ничего не списано).</summary>
        public bool SpendLikes(int amount)
        {
            // Negative amounts are refused. Zero passes CanAfford and returns true without raising
            // the event. For example, with 30 likes, SpendLikes(40) returns false and leaves 30.
            if (amount < 0 || !CanAfford(amount))
            {
                return false;
            }

            if (amount > 0)
            {
                CurrentLikes -= amount;
                Changed(-amount);
            }

            return true;
        }

        public bool CanAfford(int amount) => amount <= CurrentLikes;

        public int KillReward(MemType type) => likesTable != null ? likesTable.KillReward(type) : 0;

        public int ReviveCost(MemType type) => likesTable != null ? likesTable.ReviveCost(type) : 0;

        private void Changed(int delta)
        {
            OnLikesChanged?.Invoke(CurrentLikes, delta);

            if (SaveSystem.Instance != null)
            {
                SaveSystem.Instance.MarkDirty();
            }
        }
    }
}
