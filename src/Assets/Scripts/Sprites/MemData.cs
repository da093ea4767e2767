/*
 * Holds the editor-authored configuration of one mem: identity, type and rarity, card stats,
 * portrait and battle behaviour. The PlayerCard constructor copies its identity, stats and
 * portrait into a fresh level-1 card. The derived properties turn type and rarity into a display
 * name and colours. OnValidate keeps the authored values consistent in the editor.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Данные одного мема (карта памяти). Конфигурация — данные, не логика.
    /// Создание ассета: Create ▸ Гробовщик ▸ Мем.
    /// </summary>
    [CreateAssetMenu(menuName = "Гробовщик/Мем", fileName = "Mem_New")]
    public class MemData : ScriptableObject
    {
        [Header("Идентификация")]
        [Tooltip("Уникальный стабильный id. Используется в сохранении — не менять после релиза.")]
        public string memId = "";
        public string memName = "Имя мема";

        [Header("Классификация")]
        public MemType type = MemType.Neutral;
        /// <summary>
        /// Whatever is set here, OnValidate forces Legendary whenever type is Legendary.
        /// </summary>
        public Rarity rarity;

        [Header("Статы карты")]
        public int baseDamage = 5;
        [Tooltip("Отображается на карточке, в бою не используется.")]
        public int baseHp = 25;

        [Header("Визуал")]
        public Sprite portrait;

        [Header("Бой")]
        [Tooltip("Как враг ведёт себя в бою: ровный урон, тяжёлые удары или босс.")]
        public EnemyPattern pattern;
        [Tooltip("HP врага в бою (если мем агрессивный или босс).")]
        public int battleHp = 20;
        [Tooltip("Базовый урон врага за ход.")]
        public int battleDamage = 5;
        [Tooltip("Босс: идёт в бой всегда и не предлагает выбор «убить/оживить».")]
        public bool isBoss;

        /// <summary>
        /// Only the Evil type counts as aggressive; isBoss is a separate flag and does not change
        /// this.
        /// </summary>
        public bool IsAggressive => type == MemType.Evil;

        public string TypeName
        {
            get
            {
                switch (type)
                {
                    case MemType.Good: return "Добрый";
                    case MemType.Evil: return "Злой";
                    case MemType.Legendary: return "Легендарный";
                    default: return "Нейтральный";
                }
            }
        }

        /// <summary>
        /// Any rarity other than Rare or Legendary falls through to the grey default.
        /// </summary>
        public Color RarityColor
        {
            get
            {
                switch (rarity)
                {
                    case Rarity.Rare: return new Color(0.20f, 0.45f, 1f);
                    case Rarity.Legendary: return new Color(1f, 0.84f, 0f);
                    default: return new Color(0.55f, 0.55f, 0.55f);
                }
            }
        }

        public Color TypeColor
        {
            get
            {
                switch (type)
                {
                    case MemType.Good: return new Color(0.45f, 0.9f, 0.5f);
                    case MemType.Evil: return new Color(0.95f, 0.35f, 0.35f);
                    case MemType.Legendary: return new Color(1f, 0.84f, 0f);
                    default: return new Color(0.75f, 0.75f, 0.8f);
                }
            }
        }

        /// <summary>
        /// Unity calls this in the editor when values change, so values assigned from code at
        /// runtime skip these corrections.
        /// </summary>
        private void OnValidate()
        {
            // Легендарка всегда идёт в Legendary rarity (инвариант UI/коллекции).
            if (type == MemType.Legendary && rarity != Rarity.Legendary)
                rarity = Rarity.Legendary;

            // Числовые статы карты — в разумных пределах (данные не должны ломать логику).
            baseDamage = Mathf.Max(0, baseDamage);
            baseHp = Mathf.Max(1, baseHp);

            // Стабильный id по умолчанию — имя ассета в нижнем регистре, пока не задан.
            if (string.IsNullOrWhiteSpace(memId))
                memId = name.ToLowerInvariant();
        }
    }
}
