using System.Collections.Generic;

namespace Valtanex
{
    /// <summary>
    /// Чистая прогрессия карт по копиям (уровень 1–3). Без зависимостей от Unity.
    ///
    /// Правило: вытащил карту из колоды — она вернулась в коллекцию (копит копии).
    /// Сжёг — выбывает из коллекции окончательно, но даёт «пламя успеха» лайками.
    /// Две копии одного мема → уровень 2, три → уровень 3.
    /// </summary>
    public static class CardProgression
    {
        public const int MaxLevel = 3;
        public const int MinDeckSize = 3;   // окно колоды: минимум для игры
        public const int MaxDeckSize = 6;   // окно колоды: максимум в бой

        /// <summary>Сколько копий нужно, чтобы достичь указанного уровня (1/2/3).</summary>
        public static int CopiesForLevel(int level)
        {
            if (level <= 1) return 1;
            if (level == 2) return 2;
            return 3;
        }

        /// <summary>Бонус к базовому урону, даваемый уровнем (1-й = 0; +1 за уровень свыше 1).</summary>
        public static int DamageBonus(int level, MemType type)
        {
            // +1 за каждый уровень выше 1: ур.1=0, ур.2=+1, ур.3=+2. Легендарка — усиленный множитель ×3.
            int n = level <= 1 ? 0 : level - 1;
            return n * (type == MemType.Legendary ? 3 : 1);
        }

        /// <summary>Эффективный урон карты на её текущем уровне.</summary>
        public static int DamageOf(PlayerCard card)
        {
            if (card == null) return 0;
            return card.damage + DamageBonus(card.level, card.type);
        }

        /// <summary>
        /// Сколько лайков вернуть за «сжигание» карты. Сильнее карта — больше лайков.
        /// </summary>
        public static int BurnValue(PlayerCard card)
        {
            if (card == null) return 0;
            int bonus = card.level * 2; // 2/4/6 за уровень
            switch (card.rarity)
            {
                case Rarity.Rare: return 5 + bonus;
                case Rarity.Legendary: return 10 + bonus;
                default: return 2 + bonus; // обычная
            }
        }

        /// <summary>Можно ли показывать карточку как улучшение (не max).</summary>
        public static bool CanUpgrade(PlayerCard card)
        {
            return card != null && card.level < MaxLevel;
        }

        /// <summary>Сколько не хватает копий до следующего уровня (0 если уже max).</summary>
        public static int CopiesToNextLevel(PlayerCard card)
        {
            if (!CanUpgrade(card)) return 0;
            return CopiesForLevel(card.level + 1) - card.copies;
        }

        /// <summary>Вычислить уровень по числу копий.</summary>
        public static int LevelForCopies(int copies)
        {
            if (copies >= CopiesForLevel(MaxLevel)) return MaxLevel;
            if (copies >= CopiesForLevel(2)) return 2;
            return 1;
        }

        /// <summary>Суммарный урон отобранных карт на их текущих уровнях.</summary>
        public static int TotalDamage(IReadOnlyList<PlayerCard> cards)
        {
            if (cards == null) return 0;
            int sum = 0;
            for (int i = 0; i < cards.Count; i++) sum += DamageOf(cards[i]);
            return sum;
        }
    }
}
