using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Карты игрока, ПОСТОЯННЫЕ между заходами. Хранится отдельно от DeckManager:
    /// в колоду попадают только те карты, что есть здесь (для каждой — её СОХРАНЁННЫЙ
    /// уровень).
    /// </summary>
    public class CardPool : MonoBehaviour
    {
        public static CardPool Instance { get; private set; }

        readonly List<PlayerCard> _cards = new List<PlayerCard>();

        public IReadOnlyList<PlayerCard> Cards => _cards;
        public int Count => _cards.Count;

        public int TotalCopies
        {
            get
            {
                int t = 0;
                for (int i = 0; i < _cards.Count; i++) t += _cards[i].copies;
                return t;
            }
        }

        public event Action OnChanged;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        // ---------------------------------------------------------------
        //  Доступ
        // ---------------------------------------------------------------

        public bool Has(string memId) { return Get(memId) != null; }

        /// <summary>
        /// Linear search; relies on memId being unique in _cards.
        /// </summary>
        public PlayerCard Get(string memId)
        {
            if (string.IsNullOrEmpty(memId)) return null;
            for (int i = 0; i < _cards.Count; i++)
                if (_cards[i] != null && _cards[i].memId == memId) return _cards[i];
            return null;
        }

        // ---------------------------------------------------------------
        //  Изменение
        // ---------------------------------------------------------------

        /// <summary>Нет в пуле — добавляет (новый, уровень 1). Уже есть — ничего не делает.
        /// true, если карта реально добавлена.</summary>
        public bool AddCard(MemData data)
        {
            if (data == null)
            {
                Debug.LogError("[CardPool] AddCard с null-данными игнорирован.");
                return false;
            }
            // An existing card is left untouched; its copies are not increased here, unlike
            // AddOrUpgrade.
            if (Has(data.memId)) return false;
            _cards.Add(new PlayerCard(data));
            Emit();
            return true;
        }

        /// <summary>Главная точка входа для выпавшей карты (награда, освобождение).
        /// Нет в пуле — добавляет уровнем 1. Уже есть — копия, и если набралось
        /// больше — карта подрастает в уровне. Возвращает строку-отчёт
        /// ("новый" или "дубликат, до уровня N ещё M") для всплывашки.</summary>
        public string AddOrUpgrade(MemData data)
        {
            // Null data adds nothing and returns an empty report.
            if (data == null) return string.Empty;

            PlayerCard pc = Get(data.memId);
            if (pc == null)
            {
                _cards.Add(new PlayerCard(data));
                Emit();
                return "Новый мем: " + data.memName;
            }

            // The level is compared before and after recomputing from copies to tell a level-up
            // from a plain duplicate.
            int before = pc.level;
            pc.copies++;
            pc.level = CardProgression.LevelForCopies(pc.copies);
            Emit();

            if (pc.level > before) return $"Дубликат {data.memName} → уровень {pc.level}!";

            // A non-positive result gives the plain duplicate message without progress.
            int toNext = CardProgression.CopiesToNextLevel(pc);
            return toNext > 0
                ? $"Дубликат {data.memName} ({pc.copies} коп.) — до уровня {pc.level + 1} ещё {toNext}"
                : $"Дубликат {data.memName}";
        }

        /// <summary>-1 копия memId, вернуть сколько это стоило. При нуле
        /// копий — удалить целиком (и вычистить из колоды, если был там). Иначе —
        /// уровень карты пересчитывается по новому числу копий.</summary>
        public int BurnOne(string memId)
        {
            PlayerCard pc = Get(memId);
            // Unknown memId: nothing changes, no event is raised, and the refund is 0.
            if (pc == null) return 0;

            // The refund is computed before the decrement, so it reflects the card as it was.
            int refund = CardProgression.BurnValue(pc);
            pc.copies--;
            if (pc.copies <= 0)
            {
                _cards.Remove(pc);
                // Runs after removal so the deck sees a pool without this card.
                if (DeckManager.Instance != null) DeckManager.Instance.RemoveMissing(this);
            }
            else
            {
                // The level is recomputed from the remaining copies, so it may go down.
                pc.level = CardProgression.LevelForCopies(pc.copies);
            }
            Emit();
            return refund;
        }

        public void Clear()
        {
            // Only the pool is emptied; the deck is not pruned here, unlike BurnOne.
            _cards.Clear();
            Emit();
        }

        // ---------------------------------------------------------------
        //  Сохранение
        // ---------------------------------------------------------------

        public void LoadFrom(IEnumerable<CardSaveData> saved, MemDatabase database)
        {
            _cards.Clear();

            if (saved != null && database != null)
            {
                foreach (CardSaveData s in saved)
                {
                    if (s == null || string.IsNullOrEmpty(s.memId)) continue;

                    MemData data = database.Get(s.memId);
                    if (data == null)
                    {
                        Debug.LogWarning("[CardPool] В сохранении неизвестный memId: " + s.memId + " — пропускаю.");
                        continue;
                    }
                    // memId stays unique in the pool: a repeated entry in the save is skipped and
                    // the first one wins.
                    if (Has(data.memId)) continue;

                    PlayerCard pc = new PlayerCard(data);
                    // Copies below 1 are raised to 1; a level below 1 is derived from copies,
                    // otherwise the saved level is kept as is.
                    pc.copies = s.copies < 1 ? 1 : s.copies;
                    pc.level = s.level < 1 ? CardProgression.LevelForCopies(pc.copies) : s.level;
                    _cards.Add(pc);
                }
            }

            // Fires even when nothing was loaded, so listeners see the cleared pool.
            Emit();
        }

        public List<CardSaveData> ToSaveList()
        {
            List<CardSaveData> list = new List<CardSaveData>(_cards.Count);
            for (int i = 0; i < _cards.Count; i++)
            {
                list.Add(new CardSaveData
                {
                    memId = _cards[i].memId,
                    level = _cards[i].level,
                    copies = _cards[i].copies
                });
            }
            return list;
        }

        // ---------------------------------------------------------------
        //  Выборки
        // ---------------------------------------------------------------

        /// <summary>Копия списка: сначала по типам, внутри — редкие выше.</summary>
        public List<PlayerCard> GetSorted()
        {
            List<PlayerCard> list = new List<PlayerCard>(_cards);
            list.Sort(Compare);
            return list;
        }

        /// <summary>Карты, которые пойдут в колоду на бой. Если DeckManager знает
        /// выбранную колоду — её карты и решают, какие попадут в бой. Если
        /// колода пуста (или ссылки на несуществующие mem_id) — фолбэк на весь пул,
        /// чтобы бой всегда запускался.</summary>
        public List<PlayerCard> GetBattleCards(DeckManager deck)
        {
            List<PlayerCard> result = new List<PlayerCard>();

            // Returns the pool's own PlayerCard objects, not copies. Order follows SelectedIds,
            // and ids missing from the pool are dropped.
            if (deck == null || deck.Count == 0)
            {
                for (int i = 0; i < _cards.Count; i++) result.Add(_cards[i]);
                return result;
            }

            IReadOnlyList<string> ids = deck.SelectedIds;
            for (int i = 0; i < ids.Count; i++)
            {
                PlayerCard pc = Get(ids[i]);
                if (pc != null) result.Add(pc);
            }

            // Falls back to the whole pool so the battle deck is not empty, unless the pool itself
            // is empty.
            if (result.Count == 0)
                for (int i = 0; i < _cards.Count; i++) result.Add(_cards[i]);

            return result;
        }

        static int Compare(PlayerCard a, PlayerCard b)
        {
            if (a == null || b == null) return 0;

            // Sort order is type ascending, then rarity descending, then name by ordinal
            // comparison.
            if (a.type != b.type) return a.type.CompareTo(b.type);

            // РЕДКИЕ ВЫШЕ: больше редкость - выше.
            if (a.rarity != b.rarity) return b.rarity.CompareTo(a.rarity);
            return string.CompareOrdinal(a.memName, b.memName);
        }

        void Emit()
        {
            if (OnChanged != null) OnChanged();
        }
    }
}
