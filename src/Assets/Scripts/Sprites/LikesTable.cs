/*
 * A ScriptableObject asset mapping each meme type to a likes reward for a kill and a likes cost
 * for a revive. Both lookups go through a linear scan of the serialized rows. A missing type logs
 * a warning and yields 0, and negative configured values are clamped to 0. ResetToDefaults
 * replaces the whole list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Таблица лайков — конфигурация награды за убийство и цены возврата по типу
    /// мема. Данные, не логика; здесь только сервис, исполнение и безопасные дефолты.
    /// </summary>
    [CreateAssetMenu(menuName = "Гробовщик/Таблица лайков", fileName = "LikesTable")]
    public class LikesTable : ScriptableObject
    {
        [Serializable]
        public class Row
        {
            public MemType type = MemType.Neutral;
            [Tooltip("Сколько лайков дают за убийство мема этого типа.")]
            public int killReward = 10;
            [Tooltip("Сколько лайков стоит оживление мема этого типа (положительное число).")]
            public int reviveCost = 15;
        }

        [SerializeField] private List<Row> rows = new List<Row>();
        public IReadOnlyList<Row> Rows => rows;

        /// <summary>
        /// Returns the first row whose type matches, so a duplicate row for the same type is never
        /// read. Null rows are skipped.
        /// </summary>
        private Row Find(MemType type)
        {
            for (int i = 0; i < rows.Count; i++)
                if (rows[i] != null && rows[i].type == type) return rows[i];

            Debug.LogWarning($"[LikesTable] Нет строки для типа {type}, использую 0.");
            return null;
        }

        public int KillReward(MemType type)
        {
            Row row = Find(type);
            // Example: a row with killReward −5 returns 0, and a missing row also returns 0.
            return row == null ? 0 : Mathf.Max(0, row.killReward);
        }

        public int ReviveCost(MemType type)
        {
            Row row = Find(type);
            return row == null ? 0 : Mathf.Max(0, row.reviveCost);
        }

        /// <summary>
        /// Заполнить таблицу безопасными начальными значениями.
        /// </summary>
        public void ResetToDefaults()
        {
            // Assigns a fresh list, discarding every existing row, including any custom types.
            rows = new List<Row>
            {
                new Row { type = MemType.Evil,      killReward = 15, reviveCost = 10 },
                new Row { type = MemType.Neutral,   killReward = 10, reviveCost = 15 },
                new Row { type = MemType.Good,      killReward = 5,  reviveCost = 20 },
                new Row { type = MemType.Legendary, killReward = 50, reviveCost = 50 },
            };
        }
    }
}
