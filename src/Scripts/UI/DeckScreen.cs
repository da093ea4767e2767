/*
 * Builds the pre-fight deck screen, where the player toggles cards from CardPool into the
 * DeckManager selection. Show stores the confirm and cancel callbacks, switches the game to
 * Combat, prunes and tops up the deck, then builds one tile per pooled card. Each successful tile
 * tap goes through DeckManager.Toggle and rebuilds every tile, and each rebuild ends in
 * RefreshCounter, which recomputes the effective minimum and enables or disables the fight button.
 * Confirm and Cancel copy their callback before Hide clears it, then invoke it, and Cancel also
 * switches the state back to Exploration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    /// <summary>
    /// Экран сбора колоды перед боем.
    ///
    /// Поведение:
    /// — показывает все карты коллекции (CardPool.Instance), тап — добавить / убрать;
    /// — пока колода меньше минимума, «В бой» недоступна; сверх максимума карта не добавляется;
    /// — «Ничего не выбрал» — авто-набор по умолчанию;
    /// — Esc / «Отмена» в любой момент — назад в Exploration без боя (InputFacade.CancelDown).
    ///
    /// Визуал: плитки из префаба карты через CardView; плитки появляются через PopIn.
    /// Подтверждение — onConfirm.
    /// </summary>
    public class DeckScreen : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awakened screen; OnDestroy clears it only if it still
        /// points to this one.
        /// </summary>
        public static DeckScreen Instance { get; private set; }

        [Header("Корень")]
        public GameObject root;

        [Header("Содержимое")]
        public RectTransform content;
        public GameObject cardPrefab;
        public Text titleText;
        public Text counterText;
        public Text hintText;

        [Header("Кнопки")]
        public Button fightButton;
        public Text fightLabel;
        public Button autoButton;
        public Text autoLabel;

        [Header("Отмена")]
        [Tooltip("Вернуться на кладбище, не вступая в бой. Esc работает всегда.")]
        public Button cancelButton;
        public Text cancelLabel;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Tiles owned by the screen; Hide and Rebuild destroy them all and empty the list.
        /// </summary>
        private readonly List<CardView> _views = new List<CardView>();
        private Action _onConfirm;
        private Action _onCancel;
        /// <summary>
        /// Effective minimum deck size, recomputed by every RefreshCounter call, so this initial
        /// value matters only until the first refresh.
        /// </summary>
        private int _requiredMin = CardProgression.MinDeckSize;

        private void Awake()
        {
            Instance = this;

            // Each listener added here is removed in OnDestroy with the same method group.
            if (fightButton != null) fightButton.onClick.AddListener(Confirm);
            if (autoButton != null) autoButton.onClick.AddListener(AutoFill);
            if (cancelButton != null) cancelButton.onClick.AddListener(Cancel);

            // Starts hidden, so nothing shows until Show is called.
            if (root != null && root.activeSelf) root.SetActive(false);
        }

        private void OnDestroy()
        {
            if (fightButton != null) fightButton.onClick.RemoveListener(Confirm);
            if (autoButton != null) autoButton.onClick.RemoveListener(AutoFill);
            if (cancelButton != null) cancelButton.onClick.RemoveListener(Cancel);

            if (Instance == this) Instance = null;
        }

        /// <summary>Открыть экран. <paramref name="onCancel"/> — необязательный колбэк на отмену
        /// (Esc/«Отмена»).</summary>
        public void Show(string enemyName, Action onConfirm, Action onCancel = null)
        {
            IsOpen = true;
            _onConfirm = onConfirm;
            _onCancel = onCancel;
            if (root != null) root.SetActive(true);
            // The state becomes Combat as soon as the screen opens, not on confirmation; Cancel is
            // what switches it back to Exploration.
            if (GameStateMachine.Instance != null) GameStateMachine.Instance.ChangeState(GameState.Combat);

            if (titleText != null)
                titleText.text = string.IsNullOrEmpty(enemyName) ? "Собери колоду" : $"Собери колоду против: {enemyName}";

            if (DeckManager.Instance != null && CardPool.Instance != null)
            {
                // Pruning runs before the top-up, so EnsureMinimum works on the already pruned
                // deck.
                DeckManager.Instance.RemoveMissing(CardPool.Instance);
                // Опустевшая в прошлом бою колода добивается авто-набором заново —
                // иначе после «пустого» боя кнопка «В бой» навсегда заблокирована.
                DeckManager.Instance.EnsureMinimum(CardPool.Instance);
            }

            Rebuild();
            PlayClick();
        }

        public void Hide()
        {
            IsOpen = false;
            _onConfirm = null;
            _onCancel = null;
            for (int i = 0; i < _views.Count; i++)
                if (_views[i] != null) Destroy(_views[i].gameObject);
            _views.Clear();

            if (root != null) root.SetActive(false);
        }

        private void Update()
        {
            // When the screen is closed, Esc is ignored here entirely.
            if (!IsOpen) return;
            // Esc работает всегда.
            if (InputFacade.CancelDown) Cancel();
        }

        /// <summary>Отмена: назад в Exploration без боя, затем колбэк <c>onCancel</c>.</summary>
        public void Cancel()
        {
            // After the first Hide, IsOpen is false, so a second Cancel in the same frame (button
            // plus Esc) does nothing.
            if (!IsOpen) return;
            // Copied first because Hide sets _onCancel to null.
            var cb = _onCancel;
            PlaySfx("ui_deny");
            Hide();
            if (GameStateMachine.Instance != null) GameStateMachine.Instance.ChangeState(GameState.Exploration);
            // The callback runs after the switch, so it already observes the Exploration state.
            cb?.Invoke();
        }

        // ----- построение плиток -----

        private void Rebuild()
        {
            // Every rebuild recreates all tiles from scratch rather than updating the existing
            // ones.
            for (int i = 0; i < _views.Count; i++)
                if (_views[i] != null) Destroy(_views[i].gameObject);
            _views.Clear();

            var pool = CardPool.Instance;
            if (pool == null || content == null || cardPrefab == null) return;

            var cards = pool.GetSorted();
            for (int i = 0; i < cards.Count; i++)
            {
                var go = Instantiate(cardPrefab, content);
                go.SetActive(true);
                var view = go.GetComponent<CardView>();
                if (view == null) continue;

                // Captured in a per-iteration local so each lambda toggles its own card; the
                // argument the view passes is ignored.
                var card = cards[i];
                view.Setup(card, i, _ => ToggleAt(card));
                // Staggered start: tile i waits i × 0.03 s, so the tenth tile (i = 9) starts after
                // 0.27 s. Because each toggle rebuilds, the pop-in replays on every tap.
                view.PlayPopIn(i * 0.03f);

                // Without a DeckManager, every tile shows as unselected.
                var selected = DeckManager.Instance != null && DeckManager.Instance.IsSelected(card.memId);
                view.SetSelected(selected);
                _views.Add(view);
            }

            RefreshCounter();
        }

        private void ToggleAt(PlayerCard card)
        {
            if (card == null || DeckManager.Instance == null) return;
            // A false result is treated as a rejected addition: a hint and a deny sound, with no
            // rebuild.
            if (!DeckManager.Instance.Toggle(card.memId))
            {
                if (hintText != null) hintText.text = "В колоде максимум 6 мемов";
                PlaySfx("ui_deny");
                return;
            }

            if (hintText != null) hintText.text = string.Empty;
            PlaySfx("ui_click");
            // The rebuild refreshes both the selection marks and the counter.
            Rebuild();
        }

        /// <summary>«Ничего не выбрал» — колода очищается и набирается по умолчанию.</summary>
        private void AutoFill()
        {
            var deck = DeckManager.Instance;
            var pool = CardPool.Instance;
            if (deck == null || pool == null) return;

            // Clearing first means the default set is built from an empty deck, not on top of the
            // current picks.
            deck.Clear();
            deck.EnsureMinimum(pool);
            Rebuild();
            PlaySfx("ui_click");
        }

        private void RefreshCounter()
        {
            var deck = DeckManager.Instance;
            if (deck == null) return;

            var pool = CardPool.Instance;
            var owned = pool != null ? pool.Count : 0;
            // Нельзя требовать больше карт, чем собрано, — иначе подтвердить
            // бой с пустой коллекцией/колодой невозможно вовсе.
            _requiredMin = Mathf.Clamp(Mathf.Min(deck.Min, Mathf.Max(1, owned)), 1, deck.Max);

            if (counterText != null)
                counterText.text = $"В колоде: {deck.Count} из {deck.Max} (минимум {_requiredMin})";

            // Fighting needs at least one card, the effective minimum, and no more than the
            // maximum.
            var canFight = deck.Count > 0 && deck.Count >= _requiredMin && deck.Count <= deck.Max;

            // Кнопка «В бой» видимо неактивна, пока не набрана минимальная колода.
            if (fightButton != null) fightButton.interactable = canFight;
            if (fightLabel != null)
                fightLabel.text = canFight
                    ? "В бой"
                    : $"Нужно минимум {_requiredMin} карт — тапни по карте";

            Debug.Log(
                $"[DeckScreen] count={deck.Count} owned={owned} min={_requiredMin} " +
                $"max={deck.Max} ready={canFight}");

            // Every tile is made clickable again after each refresh.
            for (int i = 0; i < _views.Count; i++)
                if (_views[i] != null) _views[i].SetClickable(true);
        }

        /// <summary>
        /// «В бой» — подтверждение. Пустая колода отклоняется, иначе экран
        /// закрывается и вызывается колбэк <c>onConfirm</c>.
        /// </summary>
        private void Confirm()
        {
            var deck = DeckManager.Instance;
            // Only emptiness is checked here; the effective minimum is enforced by the button's
            // interactable flag. With no DeckManager, the check is skipped and confirmation
            // proceeds.
            if (deck != null && deck.Count < 1)
            {
                PlaySfx("ui_deny");
                if (fightLabel != null) fightLabel.text = "Добавь хотя бы одну карту";
                Debug.LogWarning($"[DeckScreen] Confirm отклонён: count={deck.Count}");
                return;
            }

            PlaySfx("ui_confirm");
            // Copied first because Hide sets _onConfirm to null.
            var cb = _onConfirm;
            Hide();
            // Unlike Cancel, this leaves the game in the Combat state that Show set.
            cb?.Invoke();
        }

        private static void PlayClick() => PlaySfx("ui_click");
        /// <summary>
        /// Without an AudioManager, sounds are silently skipped.
        /// </summary>
        private static void PlaySfx(string key)
        {
            if (AudioManager.Instance != null) AudioManager.Instance.PlayUI(key);
        }
    }
}
