/*
 * Holds purchasable tombstone styles, tracks which indices are unlocked and which is current, and
 * assigns the current style's material to a set of renderers. TryBuy spends likes through
 * EconomyManager to unlock a style. SetStyle and Apply switch styles, paint the renderers and
 * raise OnStyleChanged. ToSaveList and ApplyLoaded carry unlock state to and from saves.
 * Initialization, reset and load all leave index 0 unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    public class GraveStyleManager : MonoBehaviour
    {
        [Serializable]
        public class GraveStyle
        {
            public string name = "Камень";
            public int cost;                 // лайки за покупку
            public Material material;
        }

        [Header("Стили (первый — бесплатный)")]
        public List<GraveStyle> styles = new List<GraveStyle>();

        [Header("Ссылки")]
        public List<Renderer> targets = new List<Renderer>();
        public EconomyManager economy;

        public static GraveStyleManager Instance { get; private set; }

        int _current;
        public int CurrentIndex => _current;
        /// <summary>
        /// Shows a dash if the index is past the end of styles.
        /// </summary>
        public string CurrentName => _current < styles.Count ? styles[_current].name : "—";

        /// <summary>
        /// Unlocked indices; starts with 0 so the first style needs no purchase.
        /// </summary>
        readonly List<int> _unlocked = new List<int> { 0 };

        /// <summary>Сброс к начальному стилю: открыт только первый.</summary>
        public void ResetToStart()
        {
            _unlocked.Clear();
            _unlocked.Add(0);
            // Passes false so a reset does not flag a save.
            SetStyle(0, false);
        }

        public event Action OnStyleChanged;

        void Awake()
        {
            // The most recently awakened instance becomes Instance; OnDestroy clears it only if it
            // is still this one.
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public bool IsUnlocked(int index) => _unlocked.Contains(index);

        public bool TryBuy(int index)
        {
            if (index < 0 || index >= styles.Count)
                return false;
            if (IsUnlocked(index))
            {
                // Owned styles switch at no cost.
                SetStyle(index);
                return true;
            }
            // A negative cost is treated as 0.
            int cost = Mathf.Max(0, styles[index].cost);
            // With no economy assigned, nothing can be bought, even at cost 0.
            if (economy == null || !economy.SpendLikes(cost))
            {
                if (HudPanel.Instance != null)
                    HudPanel.Instance.ShowMessage($"Нужно {cost} лайков на этот стиль", 2f);
                return false;
            }
            _unlocked.Add(index);
            SetStyle(index);
            return true;
        }

        public void SetStyle(int index, bool markDirty = true)
        {
            if (index < 0 || index >= styles.Count)
                return;
            _current = index;
            Apply();
            if (markDirty && SaveSystem.Instance != null)
                SaveSystem.Instance.MarkDirty();
        }

        public void Apply()
        {
            if (_current < 0 || _current >= styles.Count)
                return;
            var mat = styles[_current].material;
            // A style without a material leaves the renderers unchanged and raises no event.
            if (mat == null)
                return;
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] != null)
                    targets[i].sharedMaterial = mat;
            }
            OnStyleChanged?.Invoke();
        }

        /// <summary>Автоопределение целей: все надгробия в сцене.</summary>
        public void CollectTargets()
        {
            // Only renderers at Visual/Stone under each GraveDigging object are collected; Apply
            // is not called here.
            targets.Clear();
            var graves = FindObjectsByType<GraveDigging>(FindObjectsSortMode.None);
            for (int i = 0; i < graves.Length; i++)
            {
                var vis = graves[i].transform.Find("Visual");
                if (vis == null)
                    continue;
                var stone = vis.Find("Stone");
                if (stone == null)
                    continue;
                var r = stone.GetComponent<Renderer>();
                if (r != null)
                    targets.Add(r);
            }
        }

        /// <summary>
        /// Returns a copy so callers cannot change the internal list.
        /// </summary>
        public List<int> ToSaveList() => new List<int>(_unlocked);

        /// <summary>Индекс следующего ещё не открытого стиля, или -1.</summary>
        public int NextLockedIndex()
        {
            for (int i = 0; i < styles.Count; i++)
            {
                if (!IsUnlocked(i))
                    return i;
            }
            return -1;
        }

        public void ApplyLoaded(int styleIndex, IEnumerable<int> unlocked)
        {
            _unlocked.Clear();
            _unlocked.Add(0);
            if (unlocked != null)
            {
                foreach (var i in unlocked)
                {
                    // Skips 0, indices already added, out-of-range indices and duplicates from the
                    // save.
                    if (i > 0 && i < styles.Count && !_unlocked.Contains(i))
                        _unlocked.Add(i);
                }
            }
            if (!IsUnlocked(styleIndex))
                styleIndex = 0;
            SetStyle(styleIndex, false);
        }
    }
}
