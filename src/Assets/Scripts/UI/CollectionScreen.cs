/*
 * Shows the player's card collection as a grid, lets the player pick one card, burn a copy of it
 * for likes, and buy or cycle tombstone styles. Update polls input: Tab opens the screen only
 * during exploration when no extra input block is set, and Tab or cancel closes it. Open and Close
 * toggle the root object and the state machine's UI block in pairs. Rebuild destroys the previous
 * cells and spawns one CardView per card from CardPool.GetSorted. Selection lives in the shared
 * _selected field, and burning or buying a style marks the save dirty afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    /// <summary>
    /// Коллекция карт игрока. Открывается клавишей <b>Tab</b> во время исследования
    /// (и закрывается тем же Tab или отменой).
    ///
    /// <para>Сетка карт собирается из префаба <c>CardView</c> внутри <c>content</c>.</para>
    ///
    /// <para>Здесь же — сжигание копий в лайки и покупка ступеней стиля надгробий.</para>
    /// </summary>
    public class CollectionScreen : MonoBehaviour
    {
        /// <summary>
        /// Panel shown by Open and hidden by Close; Awake hides it if it starts active, so the
        /// screen always begins closed.
        /// </summary>
        [Header("Корень")]
        public GameObject root;

        [Header("Содержимое")]
        public RectTransform content;
        /// <summary>
        /// Instantiated once per card under content; a spawned cell is tracked in _spawned only
        /// when it carries a CardView.
        /// </summary>
        public GameObject cardPrefab;
        /// <summary>
        /// Shown only when the collection has zero cards.
        /// </summary>
        public Text emptyText;
        public Text counterText;
        public Text infoText;

        [Header("Сжигание")]
        public Button burnButton;
        public Text burnLabel;

        [Header("Стиль могил")]
        public Button graveStyleButton;
        public Text graveStyleLabel;

        [Header("Кнопки")]
        public Button backButton;

        /// <summary>
        /// Set in Awake; OnDestroy clears it only if it still points to this instance.
        /// </summary>
        public static CollectionScreen Instance { get; private set; }

        /// <summary>Открыт ли экран.</summary>
        public bool IsOpen { get; private set; }

        /// <summary>Закрылся в этом кадре — чтобы вызывающий код не ловил и Tab/Esc дважды.</summary>
        public bool ClosedThisFrame => _closedFrame == Time.frameCount;

        /// <summary>
        /// Cells from the last Rebuild, in GetSorted order, so a view's Index matches a position in
        /// a freshly fetched sorted list.
        /// </summary>
        readonly List<CardView> _spawned = new List<CardView>();
        /// <summary>
        /// Starts at -1 so ClosedThisFrame stays false until the first Close, because frameCount is
        /// never negative.
        /// </summary>
        int _closedFrame = -1;
        /// <summary>
        /// Selected card or null; cleared on Open and, after a burn, replaced by the pool's current
        /// entry for the same memId.
        /// </summary>
        PlayerCard _selected;

        #region Жизненный цикл

        /// <summary>
        /// Listeners are wired once here and removed in OnDestroy.
        /// </summary>
        void Awake()
        {
            Instance = this;

            if (backButton != null) backButton.onClick.AddListener(Close);
            if (burnButton != null) burnButton.onClick.AddListener(BurnSelected);
            if (graveStyleButton != null) graveStyleButton.onClick.AddListener(BuyNextGraveStyle);

            if (root != null && root.activeSelf) root.SetActive(false);
        }

        void OnDestroy()
        {
            if (backButton != null) backButton.onClick.RemoveListener(Close);
            if (burnButton != null) burnButton.onClick.RemoveListener(BurnSelected);
            if (graveStyleButton != null) graveStyleButton.onClick.RemoveListener(BuyNextGraveStyle);

            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Опрос ввода каждый кадр: открытый экран закрывается по отмене или Tab,
        /// закрытый — открывается по Tab только во время исследования.
        /// </summary>
        void Update()
        {
            // While open, only closing is handled, and the return stops the same Tab press from
            // being read as an open in this Update.
            if (IsOpen)
            {
                if (InputFacade.CancelDown || InputFacade.TabDown) Close();
                return;
            }

            var gsm = GameStateMachine.Instance;
            if (gsm == null) return;

            // Только из исследования и только когда ввод не перекрыт другим UI.
            if (gsm.CurrentState != GameState.Exploration) return;
            if (gsm.ExtraInputBlock) return;

            if (InputFacade.TabDown) Open();
        }

        #endregion

        #region Открытие и закрытие

        public void Open()
        {
            // Guard keeps SetUiBlock calls paired and avoids rebuilding an already open grid.
            if (IsOpen) return;

            IsOpen = true;
            // A reopened screen starts with no card chosen.
            _selected = null;

            if (root != null) root.SetActive(true);
            if (GameStateMachine.Instance != null) GameStateMachine.Instance.SetUiBlock(true);

            Rebuild();
            PlayClick();
        }

        public void Close()
        {
            if (!IsOpen) return;

            IsOpen = false;
            // Records the frame so callers can ignore the Tab or cancel press that closed the
            // screen.
            _closedFrame = Time.frameCount;

            if (root != null) root.SetActive(false);
            if (GameStateMachine.Instance != null) GameStateMachine.Instance.SetUiBlock(false);

            PlayClick();
        }

        #endregion

        #region Сборка

        public void Rebuild()
        {
            // Clearing first keeps repeated rebuilds from stacking cells.
            Clear();

            var pool = CardPool.Instance;
            // Without a pool the list is empty, so the counter shows 0 and the empty text appears.
            List<PlayerCard> cards = pool != null ? pool.GetSorted() : new List<PlayerCard>();

            if (counterText != null)
            {
                // The copies suffix is omitted without a pool; with 5 cards and 12 copies the
                // counter reads "Мемов в коллекции: 5  ·  копий: 12".
                string copies = pool != null ? $"  ·  копий: {pool.TotalCopies}" : string.Empty;
                counterText.text = $"Мемов в коллекции: {cards.Count}{copies}";
            }

            if (emptyText != null) emptyText.gameObject.SetActive(cards.Count == 0);

            if (cardPrefab != null && content != null)
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    GameObject obj = Instantiate(cardPrefab, content);
                    obj.SetActive(true);

                    CardView view = obj.GetComponent<CardView>();
                    if (view == null) continue;

                    PlayerCard card = cards[i];
                    // The lambda captures this iteration's card and ignores the index argument, so
                    // a click selects exactly that card.
                    view.Setup(card, i, _ => SelectCard(card));
                    // Staggered pop-in of 0.02 s per position, so the tenth cell (i = 9) starts
                    // after 0.18 s.
                    view.PlayPopIn(i * 0.02f);
                    // Keeps the highlight after a rebuild caused by a burn, while _selected still
                    // refers to that card.
                    view.SetSelected(_selected != null && _selected.memId == card.memId);

                    _spawned.Add(view);
                }
            }

            RefreshSelection();
            RefreshGraveStyle();
        }

        void SelectCard(PlayerCard card)
        {
            if (card == null) return;

            // повторный тап по той же карте — снимает выбор
            _selected = _selected != null && _selected.memId == card.memId ? null : card;

            // обновляем подсветку всех ячеек по текущему выбору
            var pool = CardPool.Instance;
            // Refetches the sorted list to map each cell's Index back to a card; without a pool
            // cards is null and every cell is unhighlighted.
            List<PlayerCard> cards = pool != null ? pool.GetSorted() : null;

            for (int i = 0; i < _spawned.Count; i++)
            {
                CardView view = _spawned[i];
                if (view == null) continue;
                view.SetSelected(IsSelectedIndex(view, cards));
            }

            RefreshSelection();
            PlayClick();
        }

        /// <summary>
        /// Отмечена ли карта этой ячейки: по индексу ячейки берём карту из списка
        /// и сравниваем её <c>memId</c> с выбранной.
        /// </summary>
        bool IsSelectedIndex(CardView view, List<PlayerCard> cards)
        {
            if (_selected == null || cards == null) return false;

            int i = view.Index;
            // An index outside the list, for example after the pool shrank, counts as unselected.
            if (i < 0 || i >= cards.Count) return false;

            // Compared by memId rather than by reference, so a replaced card object in the pool
            // still matches.
            return cards[i].memId == _selected.memId;
        }

        void RefreshSelection()
        {
            bool hasSelection = _selected != null;

            if (burnButton != null) burnButton.interactable = hasSelection;
            if (burnLabel != null)
                burnLabel.text = hasSelection
                    ? $"Сжечь копию (+{CardProgression.BurnValue(_selected)})"
                    : "Выбери карту";

            if (infoText != null)
            {
                if (!hasSelection)
                {
                    infoText.text = "Тапни карту: увидишь уровень и сможешь сжечь лишнюю копию.";
                    // Returning here skips the level text; the burn button and label were already
                    // set above.
                    return;
                }

                int toNext = CardProgression.CopiesToNextLevel(_selected);
                // toNext is shown only while the card can still be upgraded.
                string progress = !CardProgression.CanUpgrade(_selected)
                    ? "максимальный уровень"
                    : $"до следующего уровня ещё {toNext} коп.";

                infoText.text = $"{_selected.memName} · ур. {_selected.level} · копий: {_selected.copies} · {progress}\n" +
                                $"Урон в бою: {CardProgression.DamageOf(_selected)}";
            }
        }

        #endregion

        #region Сжигание

        void BurnSelected()
        {
            if (_selected == null) return;

            var pool = CardPool.Instance;
            string id = _selected.memId;

            // BurnOne reports the likes gained; no pool gives 0, and zero or less means nothing
            // was burned, so no likes, sound, rebuild or save follow.
            int gained = pool != null ? pool.BurnOne(id) : 0;
            if (gained <= 0) return;

            if (EconomyManager.Instance != null) EconomyManager.Instance.AddLikes(gained);

            if (HudPanel.Instance != null)
                HudPanel.Instance.ShowMessage($"Сожжено: +{gained} лайков", 1.6f);

            PlaySfx("ui_confirm");

            // После сжигания карта могла исчезнуть целиком — тогда выбирать уже нечего.
            if (pool != null && pool.Get(id) == null) _selected = null;
            else if (pool != null) _selected = pool.Get(id);

            // Runs after _selected is updated, so the highlight and labels reflect the state after
            // the burn.
            Rebuild();

            if (SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        #endregion

        #region Могилы

        void RefreshGraveStyle()
        {
            // Without a label the button's interactable state is not updated either.
            if (graveStyleLabel == null) return;

            var gsm = GraveStyleManager.Instance;
            if (gsm == null)
            {
                graveStyleLabel.text = "Стиль надгробий недоступен";
                return;
            }

            // A negative index means no locked style remains.
            int next = gsm.NextLockedIndex();
            if (next < 0)
            {
                graveStyleLabel.text = $"Стиль: {gsm.CurrentName} (все открыты)";
                // Всё открыто — кнопка переключает, а не покупает.
                if (graveStyleButton != null) graveStyleButton.interactable = true;
                return;
            }

            // Cost of the next locked style; the button is enabled only when an economy exists and
            // can afford it.
            int cost = gsm.styles[next].cost;
            graveStyleLabel.text = $"Стиль: {gsm.CurrentName} → {gsm.styles[next].name} за {cost}";

            if (graveStyleButton != null)
                graveStyleButton.interactable = EconomyManager.Instance != null
                                             && EconomyManager.Instance.CanAfford(cost);
        }

        void BuyNextGraveStyle()
        {
            var gsm = GraveStyleManager.Instance;
            if (gsm == null) return;

            int next = gsm.NextLockedIndex();

            // Все куплены — кнопка становится переключателем стилей уже купленных.
            if (next < 0)
            {
                // Cycles through owned styles with wrap-around; Mathf.Max avoids a modulo by zero
                // on an empty list. With 3 styles and current index 2 the next is (2 + 1) % 3 = 0.
                int after = (gsm.CurrentIndex + 1) % Mathf.Max(1, gsm.styles.Count);
                gsm.SetStyle(after, true);
            }
            else
            {
                // A failed purchase plays the deny sound and returns before refreshing or marking
                // the save dirty.
                if (!gsm.TryBuy(next))
                {
                    PlaySfx("ui_deny");
                    return;
                }

                // Shows whatever name CurrentName reports after the purchase.
                if (HudPanel.Instance != null)
                    HudPanel.Instance.ShowMessage($"Новый стиль: {gsm.CurrentName}", 1.8f);
            }

            PlaySfx("ui_confirm");
            RefreshGraveStyle();

            if (SaveSystem.Instance != null) SaveSystem.Instance.MarkDirty();
        }

        #endregion

        #region Помощники

        void Clear()
        {
            for (int i = 0; i < _spawned.Count; i++)
            {
                // Null checks skip cells whose objects were already destroyed.
                if (_spawned[i] != null) Destroy(_spawned[i].gameObject);
            }
            _spawned.Clear();
        }

        void PlayClick() => PlaySfx("ui_click");

        /// <summary>
        /// Plays nothing when no AudioManager exists.
        /// </summary>
        static void PlaySfx(string key)
        {
            if (AudioManager.Instance != null) AudioManager.Instance.PlayUI(key);
        }

        #endregion
    }
}
