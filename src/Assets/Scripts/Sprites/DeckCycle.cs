using System;
using System.Collections.Generic;

namespace Valtanex
{
    /// <summary>
    /// Чистая механика колоды: рука + добор + бесконечный рандомный сброс
    /// (колода бесконечно перетасовывается).
    ///
    /// Модель: рука + пул добора + сброс.
    /// - Стартовые карты идут в руку; в пуле добора — копии переданных карт.
    /// - Добор случайно: пул → при нехватке перетасовка сброса в пул.
    /// - Если колода вообще пуста (ни пула, ни сброса) — страховочный filler.
    /// - Ни один путь не выдаёт null.
    ///
    /// Чистый класс без Unity-зависимостей. Используется боем:
    /// в Combat UI/полем остаётся только выбрать карту; добор делает система.
    /// </summary>
    public class DeckCycle
    {
        private readonly PlayerCard _filler;
        private readonly System.Random _rng;

        /// <summary>Сброс (отыгравшие карты), для отображения.</summary>
        public int DiscardCount => _discard.Count;

        /// <summary>Пул добора (для отображения «осталось»).</summary>
        public int DrawCount => _draw.Count;

        /// <summary>Текущая рука (для отображения).</summary>
        public IReadOnlyList<PlayerCard> Hand => _hand;

        private readonly List<PlayerCard> _draw = new List<PlayerCard>();
        private readonly List<PlayerCard> _discard = new List<PlayerCard>();
        private readonly List<PlayerCard> _hand = new List<PlayerCard>();

        /// <param name="hand">Стартовая рука — только выбранные карты.</param>
        /// <param name="filler">Страховка (нужна только если и пул, и сброс окажутся пустыми).</param>
        /// <param name="rng">Генератор (можно null).</param>
        /// <param name="drawPile">Карты пула добора (копируются; может быть null).</param>
        public DeckCycle(List<PlayerCard> hand, PlayerCard filler, Random rng,
                         IReadOnlyList<PlayerCard> drawPile = null)
        {
            _filler = filler;
            _rng = rng ?? new System.Random();
            if (hand != null)
                for (int i = 0; i < hand.Count; i++)
                    if (hand[i] != null) _hand.Add(hand[i]);

            if (drawPile != null)
            {
                for (int i = 0; i < drawPile.Count; i++)
                    if (drawPile[i] != null) _draw.Add(HandBuilder.Clone(drawPile[i]));
                HandBuilder.Shuffle(_draw, _rng);
            }
        }

        /// <summary>Отыграть карту: из руки в сброс. Добор делает вызывающий код (<see cref="Refill"/>).</summary>
        public void PlayCardAt(int index)
        {
            if (index < 0 || index >= _hand.Count) return;
            var card = _hand[index];
            _hand.RemoveAt(index);
            _discard.Add(card);
        }

        /// <summary>
        /// Добирает из пула случайные карты до <paramref name="target"/> (не меньше 1):
        /// пул → при нехватке сброс в пул (обратно) → страховочный filler,
        /// если колода вообще исчерпана. Ни один путь не выдаёт null.
        /// </summary>
        public void Refill(int target)
        {
            if (target < 1) target = 1;

            while (_hand.Count < target)
            {
                if (_draw.Count == 0)
                {
                    if (_discard.Count == 0)
                    {
                        if (_filler == null) break;
                        _hand.Add(HandBuilder.Clone(_filler));
                        continue;
                    }
                    MoveDiscardToDraw();
                }
                if (_draw.Count == 0) break;
                _hand.Add(_draw[_draw.Count - 1]);
                _draw.RemoveAt(_draw.Count - 1);
            }
        }

        private void MoveDiscardToDraw()
        {
            for (int i = 0; i < _discard.Count; i++) _draw.Add(_discard[i]);
            _discard.Clear();
            HandBuilder.Shuffle(_draw, _rng);
        }

        public int CountNeutralInHand()
        {
            int n = 0;
            for (int i = 0; i < _hand.Count; i++)
                if (_hand[i] != null && _hand[i].type == MemType.Neutral) n++;
            return n;
        }
    }
}
