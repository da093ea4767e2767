/*
 * Keeps the ordered list of card ids chosen for battle, bounded by minSize and maxSize. Toggle and
 * LoadFrom never add past maxSize or add a duplicate, while EnsureMinimum and RemoveMissing
 * reconcile the list against a CardPool. Calling RemoveMissing before EnsureMinimum lets the fill
 * replace ids the pool no longer has.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Собранная колода: игрок выбирает, с какими карточками идти в бой.
    /// Хранит только id — сами данные лежат в CardPool.
    /// </summary>
    public class DeckManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; OnDestroy clears it only if it still points at this object.
        /// </summary>
        public static DeckManager Instance { get; private set; }

        [Header("Правила")]
        public int minSize = CardProgression.MinDeckSize;
        public int maxSize = CardProgression.MaxDeckSize;

        readonly List<string> _selected = new List<string>();

        public IReadOnlyList<string> SelectedIds => _selected;
        public int Count => _selected.Count;
        public int Max => maxSize;
        public int Min => minSize;
        /// <summary>
        /// The list can still be invalid after LoadFrom or RemoveMissing, which can leave fewer
        /// than minSize ids.
        /// </summary>
        public bool IsValid => _selected.Count >= minSize && _selected.Count <= maxSize;

        public bool IsSelected(string memId) => _selected.Contains(memId);

        void Awake() => Instance = this;
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Переключает карточку. false — если лимит превышен.</summary>
        public bool Toggle(string memId)
        {
            if (string.IsNullOrEmpty(memId)) return false;
            // Selecting a card that is already selected deselects it, and that always succeeds.
            if (_selected.Contains(memId))
            {
                _selected.Remove(memId);
                return true;
            }

            if (_selected.Count >= maxSize) return false;
            _selected.Add(memId);
            return true;
        }

        public void Clear() => _selected.Clear();

        /// <summary>Дополняет выбор первыми карточками, пока не наберём минимум.</summary>
        public void EnsureMinimum(CardPool pool)
        {
            if (pool == null) return;
            List<PlayerCard> cards = pool.GetSorted();
            // Walks the pool in its sorted order, skipping ids already chosen, until minSize is
            // reached or the pool runs out. With minSize 5 and 3 selected, it adds the first two
            // unselected cards.
            for (int i = 0; i < cards.Count && _selected.Count < minSize; i++)
            {
                if (!_selected.Contains(cards[i].memId))
                    _selected.Add(cards[i].memId);
            }
        }

        public void LoadFrom(IEnumerable<string> ids)
        {
            _selected.Clear();
            if (ids == null) return;
            foreach (string id in ids)
            {
                // Empty ids and repeats are skipped, and loading stops at maxSize, so extra saved
                // ids are dropped.
                if (string.IsNullOrEmpty(id) || _selected.Contains(id)) continue;
                if (_selected.Count >= maxSize) break;
                _selected.Add(id);
            }
        }

        /// <summary>Убирает id, которых больше нет в пуле.</summary>
        public void RemoveMissing(CardPool pool)
        {
            if (pool == null) return;
            // Iterates backwards so RemoveAt does not shift the entries still to be checked.
            for (int i = _selected.Count - 1; i >= 0; i--)
            {
                if (!pool.Has(_selected[i]))
                    _selected.RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns a copy, so the caller can change the save list without touching the selection.
        /// </summary>
        public List<string> ToSaveList() => new List<string>(_selected);
    }
}
