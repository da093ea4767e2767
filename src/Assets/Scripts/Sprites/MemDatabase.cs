/*
 * A catalog asset holding every MemData. Get resolves memId through a dictionary built lazily on
 * first use. OnEnable and OnValidate drop the dictionary so that editor changes to `all` are
 * re-indexed on the next Get. GetFirst bypasses the index and scans the list in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Каталог всех мемов игры. Data-driven: список задан в ассете, без хардкода карт.
    /// </summary>
    [CreateAssetMenu(menuName = "Гробовщик/База мемов", fileName = "MemDatabase")]
    public class MemDatabase : ScriptableObject
    {
        public List<MemData> all = new List<MemData>();

        /// <summary>
        /// The cache is not updated when `all` changes at runtime, until Rebuild is called or the
        /// asset is re-enabled.
        /// </summary>
        private Dictionary<string, MemData> _map;

        /// <summary>Построить индекс id → данные. Пропускает пустые/без id/дубликаты с предупреждением.</summary>
        public void Rebuild()
        {
            // Null entries, blank ids and repeated ids are left out of the index, so Get returns
            // null for them.
            _map = new Dictionary<string, MemData>();
            for (int i = 0; i < all.Count; i++)
            {
                MemData d = all[i];
                if (d == null)
                {
                    Debug.LogWarning("[MemDatabase] В списке есть пустая ссылка (null), пропускаю.");
                    continue;
                }
                if (string.IsNullOrWhiteSpace(d.memId))
                {
                    Debug.LogWarning($"[MemDatabase] У мема '{d.name}' не задан memId, пропускаю.");
                    continue;
                }
                // The first entry with an id wins; later duplicates are logged as errors and are
                // unreachable through Get.
                if (_map.ContainsKey(d.memId))
                {
                    Debug.LogError($"[MemDatabase] Дубликат memId: {d.memId}");
                    continue;
                }
                _map.Add(d.memId, d);
            }
        }

        public MemData Get(string memId)
        {
            if (string.IsNullOrEmpty(memId)) return null;
            // A null or empty id returns before this point, so an empty lookup never triggers a
            // build.
            if (_map == null) Rebuild();
            return _map.TryGetValue(memId, out MemData d) ? d : null;
        }

        /// <summary>
        /// Returns the first matching entry in list order, including entries without an id or with
        /// a duplicate id.
        /// </summary>
        public MemData GetFirst(MemType type)
        {
            for (int i = 0; i < all.Count; i++)
                if (all[i] != null && all[i].type == type) return all[i];
            return null;
        }

        private void OnEnable() => _map = null;   // сброс кэша при подгрузке ассета
        private void OnValidate() => _map = null;
    }
}
