using System;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Карта мема в памяти игрока: memId + статы на данный момент.
    /// </summary>
    [Serializable]
    public class PlayerCard
    {
        public string memId;
        public string memName;
        public MemType type;
        public Rarity rarity;
        public int damage;
        public int hp;
        /// <summary>Эффективный урон (RPG-прогрессия: базовый + бонус уровня).</summary>
        public int DamageEff => CardProgression.DamageOf(this);

        /// <summary>
        /// RPG-прогрессия: уровень карты. 2 копии = уровень 2, 3 = уровень 3.
        /// </summary>
        public int level = 1;
        [Tooltip("Сколько копий мема в коллекции. 2 копии → уровень 2, 3 → уровень 3.")]
        public int copies = 1;
        /// <summary>
        /// Визуал карточки в боевой колоде. Не сериализуется: портрет восстанавливается
        /// с <see cref="MemData"/> после загрузки сохранения.
        /// </summary>
        [NonSerialized] public Sprite portrait;

        public PlayerCard() { }

        /// <summary>Создать свежий экземпляр из базы мемов.</summary>
        public PlayerCard(MemData data)
        {
            if (data == null) return;
            memId = data.memId;
            memName = data.memName;
            type = data.type;
            rarity = data.rarity;
            damage = data.baseDamage;
            hp = data.baseHp;
            // Лёгкая дифференциация классов: добрый — тяжелее,
            // злой — жалит сильнее. Нейтральный остаётся базой MemData.
            if (data.type == MemType.Good) hp += 5;
            else if (data.type == MemType.Evil) damage += 2;
            level = 1;                    // RPG-прогрессия
            portrait = data.portrait;
        }
    }
}
