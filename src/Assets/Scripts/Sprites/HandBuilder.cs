using System;
using System.Collections.Generic;

namespace Valtanex
{
    /// <summary>
    /// Чистая сборка стартовой руки из пула мемов.
    /// Перемешивает пул и берёт 3–5 карт; если коллекция пуста — подставляет
    /// страховочный мем, чтобы игрок не остался без руки.
    /// </summary>
    public static class HandBuilder
    {
        public const int MinHand = 3;
        public const int MaxHand = 5;

        /// <param name="pool">Карты из пула (все из базы).</param>
        /// <param name="filler">Страховка, если пул пуст (можно null — тогда рука будет короче 3).</param>
        /// <param name="rng">Генератор случайных чисел (можно подставить детерминированный в тестах).</param>
        public static List<PlayerCard> Build(IReadOnlyList<PlayerCard> pool, PlayerCard filler, Random rng)
        {
            var hand = new List<PlayerCard>();
            // A null generator is replaced by a fresh unseeded one, so the hand is then not
            // repeatable.
            if (rng == null) rng = new Random();

            if (pool != null)
            {
                var shuffled = new List<PlayerCard>(pool.Count);
                for (int i = 0; i < pool.Count; i++)
                    if (pool[i] != null) shuffled.Add(Clone(pool[i])); // копии: колода игрока сама по себе
                Shuffle(shuffled, rng);

                int target = shuffled.Count;
                if (target < MinHand) target = MinHand;
                if (target > MaxHand) target = MaxHand;

                // The target is clamped to 3..5, then capped by the pool size. A pool of 8 gives 5
                // and a pool of 4 gives 4. A pool of 2 gives 2, and the filler tops it up to 3.
                int take = target < shuffled.Count ? target : shuffled.Count;
                for (int i = 0; i < take; i++) hand.Add(shuffled[i]);
            }

            // Страховка: пустая коллекция не должна оставлять без руки.
            while (hand.Count < MinHand && filler != null)
                hand.Add(Clone(filler));

            return hand;
        }

        /// <summary>Перемешивание Фишера–Йейтса на любом IList.</summary>
        public static void Shuffle<T>(IList<T> list, Random rng)
        {
            if (list == null || list.Count < 2) return;
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Next excludes its upper bound, so i + 1 lets j equal i and an element may stay
                // in place; this keeps every ordering equally likely.
                int j = rng.Next(i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public static PlayerCard Clone(PlayerCard card)
        {
            // A null card yields null rather than an empty card.
            if (card == null) return null;
            return new PlayerCard
            {
                memId = card.memId,
                memName = card.memName,
                type = card.type,
                rarity = card.rarity,
                damage = card.damage,
                hp = card.hp,
                level = card.level,
                copies = card.copies,
                portrait = card.portrait
            };
        }
    }
}
