/*
 * Kill-or-revive screen for one mem. Show fills the panel from MemData, takes the reward and cost
 * from EconomyManager, and enables Revive only when the likes suffice and CardPool does not
 * already hold the card. Kill adds the reward, and Revive spends the cost and adds the card. Both
 * end in Finish, which hides the panel, despawns the current mem and returns the state machine to
 * Exploration. _data holds the mem between Show and Finish, and a null value blocks both actions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    /// <summary>
    /// Экран «убить или оживить». Разметка — стандартные Image + Text + Button.
    ///
    /// Оживление даёт карту только пока её нет в коллекции (CardPool.Has).
    /// </summary>
    public class ChoicePanel : MonoBehaviour
    {
        /// <summary>
        /// Update checks root before taking hotkeys, so with root unassigned the 1/2 keys never
        /// fire.
        /// </summary>
        [Header("Корень панели")]
        public GameObject root;

        [Header("Данные мема")]
        public Image portrait;
        public Text titleText;
        public Text typeText;
        public Text rewardText;
        public Text costText;
        public Text infoText;

        [Header("Кнопки")]
        public Button killButton;
        public Text killButtonText;
        public Button reviveButton;
        public Text reviveButtonText;

        public static ChoicePanel Instance { get; private set; }

        private MemData _data;
        private Color _normalColor = Color.white;
        /// <summary>
        /// Grey applied to the revive button text while revive is blocked.
        /// </summary>
        private readonly Color _blockedColor = new Color(0.45f, 0.45f, 0.45f, 1f);

        private void Awake()
        {
            Instance = this;
            if (killButton != null) killButton.onClick.AddListener(Kill);
            if (reviveButton != null) reviveButton.onClick.AddListener(Revive);
            // The panel starts hidden until Show is called.
            Hide();
        }

        private void OnDestroy()
        {
            if (killButton != null) killButton.onClick.RemoveListener(Kill);
            if (reviveButton != null) reviveButton.onClick.RemoveListener(Revive);
            // Cleared only if it still points here, so another panel's registration is not wiped.
            if (Instance == this) Instance = null;
        }

        /// <summary>Горячие клавиши 1/2 — только когда панель открыта.</summary>
        private void Update()
        {
            // activeSelf ignores parents, so the hotkeys stay live when root is enabled under a
            // hidden parent.
            if (root == null || !root.activeSelf) return;
            // With else-if, pressing 1 and 2 in the same frame runs only Kill.
            if (InputFacade.Digit1Down) Kill();
            else if (InputFacade.Digit2Down) Revive();
        }

        public void Show(MemData data, MemInstance instance)
        {
            _data = data;
            // Without data the choice is abandoned: the panel hides, the mem despawns, and the
            // state returns to Exploration only if it is still Choice.
            if (data == null)
            {
                Debug.LogError("[ChoicePanel] Нет данных мема — закрываю выбор и возвращаю управление.");
                Hide();
                if (MemSpawner.Instance != null) MemSpawner.Instance.DespawnCurrent();
                if (GameStateMachine.Instance != null && GameStateMachine.Instance.CurrentState == GameState.Choice)
                    GameStateMachine.Instance.ChangeState(GameState.Exploration);
                return;
            }

            if (root != null) root.SetActive(true);

            if (portrait != null) { portrait.sprite = data.portrait; portrait.enabled = data.portrait != null; }
            if (titleText != null) titleText.text = data.memName;
            if (typeText != null) { typeText.text = data.TypeName; typeText.color = data.TypeColor; }

            var eco = EconomyManager.Instance;
            // With no EconomyManager, both figures show as 0.
            int killReward = eco != null ? eco.KillReward(data.type) : 0;
            int reviveCost = eco != null ? eco.ReviveCost(data.type) : 0;

            if (rewardText != null) rewardText.text = string.Format("Убить: +{0} лайков", killReward);
            if (costText != null) costText.text = string.Format("Оживить: −{0} лайков", reviveCost);
            if (killButtonText != null) killButtonText.text = string.Format("1. Убить  (+{0})", killReward);
            if (reviveButtonText != null) reviveButtonText.text = string.Format("2. Оживить  (−{0})", reviveCost);

            // Must come after _data is set, because the availability check reads _data.type and
            // _data.memId.
            RefreshReviveAvailability();
        }

        private void RefreshReviveAvailability()
        {
            if (reviveButton == null) return;
            bool canAfford = EconomyManager.Instance != null
                && EconomyManager.Instance.CanAfford(EconomyManager.Instance.ReviveCost(_data.type));
            bool alreadyOwned = CardPool.Instance != null && CardPool.Instance.Has(_data.memId);
            bool enable = canAfford && !alreadyOwned;
            reviveButton.interactable = enable;
            if (reviveButtonText != null) reviveButtonText.color = enable ? _normalColor : _blockedColor;

            if (infoText != null)
            {
                // Ownership is reported before cost, so an owned card shows the collection message
                // even when likes are short.
                if (alreadyOwned)
                    infoText.text = "Этот мем уже в коллекции — оживление недоступно.";
                else if (!canAfford)
                    infoText.text = "Не хватает лайков на оживление.";
                else
                    infoText.text = string.Empty;
            }
        }

        private void Kill()
        {
            // Finish nulls _data, so a repeated click or key after a choice does nothing.
            if (_data == null) return;
            var eco = EconomyManager.Instance;
            if (eco != null) eco.AddLikes(eco.KillReward(_data.type));
            Finish();
        }

        private void Revive()
        {
            if (_data == null) return;
            var eco = EconomyManager.Instance;
            // Revive repeats the affordability and ownership checks itself, because hotkey 2 calls
            // it directly and bypasses the button's interactable flag.
            if (eco == null) return;

            int cost = eco.ReviveCost(_data.type);
            if (!eco.CanAfford(cost)) return;
            if (CardPool.Instance != null && CardPool.Instance.Has(_data.memId))
            {
                return;
            }
            // If SpendLikes fails, no card is added and the panel stays open.
            if (!eco.SpendLikes(cost)) return;

            // Without a CardPool, the likes are still spent and the choice still finishes.
            if (CardPool.Instance != null) CardPool.Instance.AddCard(_data);
            Finish();
        }

        private void Finish()
        {
            Hide();
            // Выбор сделан — мем исчезает.
            if (MemSpawner.Instance != null) MemSpawner.Instance.DespawnCurrent();
            // Cleared before the state change, so no stale mem remains if the new state reopens
            // the panel.
            _data = null;
            // Возврат в исследование.
            if (GameStateMachine.Instance != null)
                GameStateMachine.Instance.ChangeState(GameState.Exploration);
        }

        private void Hide()
        {
            if (root != null) root.SetActive(false);
        }
    }
}
