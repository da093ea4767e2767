/*
 * Shows the end-of-fight result: a title and color from the victory flag, the likes reward or
 * penalty, an optional card message, and a heal button whose state depends on affordability and
 * current health. Show stores the heal cost and availability, then hands the heal parts to
 * RefreshHeal, which is public and can be called again on its own. The buttons report back only
 * through the OnContinue and OnHeal events, and Awake starts the panel hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    public class ResultPanel : MonoBehaviour
    {
        [Header("Корень")]
        public GameObject root;

        [Header("Тексты")]
        public Text titleText;
        public Text rewardText;
        public Text infoText;

        [Tooltip("Что выпало за победу: новый мем, дубликат или ничего.")]
        public Text cardText;

        [Header("Кнопки")]
        public Button continueButton;
        public Text continueLabel;
        public Button healButton;
        public Text healLabel;

        /// <summary>
        /// This default appears in the heal label only if RefreshHeal runs before any Show.
        /// </summary>
        private int _healCost = 10;
        /// <summary>
        /// Mirrors the last canHeal value; HandleHeal checks it, while full health is enforced only
        /// through the button's interactable state.
        /// </summary>
        private bool _healAvailable;

        public static ResultPanel Instance { get; private set; }

        public event Action OnContinue;
        public event Action OnHeal;

        private void Awake()
        {
            Instance = this;

            if (continueButton != null) continueButton.onClick.AddListener(HandleContinue);
            if (healButton != null) healButton.onClick.AddListener(HandleHeal);

            if (root != null && root.activeSelf)
            {
                root.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (continueButton != null)
            {
                continueButton.onClick.RemoveListener(HandleContinue);
            }
            if (healButton != null)
            {
                healButton.onClick.RemoveListener(HandleHeal);
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// rewardOrPenalty is shown as a gain on victory and as a loss on defeat; for example, a
        /// defeat with 0 shows the nothing-to-give line instead of −0.
        /// </summary>
        public void Show(bool victory, int rewardOrPenalty, int healCost, bool canHeal, bool isFullHp, string cardMessage = null)
        {
            _healCost = healCost;
            _healAvailable = canHeal;
            if (root != null) root.SetActive(true);

            if (titleText != null)
            {
                titleText.text = victory ? "Победа" : "Поражение";
                titleText.color = victory
                    ? new Color(0.55f, 0.9f, 0.55f, 1f)
                    : new Color(0.95f, 0.45f, 0.45f, 1f);
            }

            if (rewardText != null)
            {
                if (victory)
                {
                    rewardText.text = string.Format("Лайки: +{0}", rewardOrPenalty);
                }
                else
                {
                    rewardText.text = rewardOrPenalty > 0
                        ? string.Format("Лайки: −{0}. Тебя оттащили к входу в зону.", rewardOrPenalty)
                        : "Лайки отдать нечего. Тебя оттащили к входу в зону.";
                }
            }

            if (cardText != null)
            {
                // A null or empty message clears any text left over from a previous result.
                cardText.text = string.IsNullOrEmpty(cardMessage) ? string.Empty : cardMessage;
                cardText.color = victory
                    ? new Color(1f, 0.84f, 0.3f, 1f)
                    : new Color(0.7f, 0.7f, 0.75f, 1f);
            }

            RefreshHeal(canHeal, isFullHp);

            if (continueLabel != null)
            {
                continueLabel.text = "Продолжить";
            }
        }

        public void RefreshHeal(bool canHeal, bool isFullHp)
        {
            _healAvailable = canHeal;
            if (healButton != null)
            {
                // The button is enabled only when healing is affordable and health is not full;
                // for example, canHeal true with full health stays disabled.
                healButton.interactable = canHeal && !isFullHp;
            }

            if (healLabel != null)
            {
                // The label uses the stored _healCost, so Show must set it before calling here, as
                // it does.
                healLabel.text = isFullHp
                    ? "Здоровье полное"
                    : string.Format("Подлатать  (−{0})", _healCost);
            }

            if (infoText != null)
            {
                // The shortage message appears only when health is not full and healing is
                // unaffordable; every other case clears the line.
                if (isFullHp)
                {
                    infoText.text = string.Empty;
                }
                else if (!canHeal)
                {
                    infoText.text = "Не хватает лайков на лечение.";
                }
                else
                {
                    infoText.text = string.Empty;
                }
            }
        }

        public void Hide()
        {
            if (root != null) root.SetActive(false);
        }

        private void HandleContinue()
        {
            if (OnContinue != null)
            {
                OnContinue();
            }
        }

        private void HandleHeal()
        {
            // Keeps the handler inert when healing was reported as unaffordable, even if the
            // button were clicked.
            if (!_healAvailable)
            {
                return;
            }

            if (OnHeal != null)
            {
                OnHeal();
            }
        }
    }
}
