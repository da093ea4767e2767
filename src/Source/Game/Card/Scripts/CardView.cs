/*
 * Shows one card: its frame, portrait, texts, level pips and type icon, and animates its scale.
 * Pointer events set a target scale, and Update eases a spring value toward it. When PlayPopIn has
 * started a pop-in, Update multiplies that spring value by a short delayed overshoot curve. Setup
 * fills the visuals and wires the click callback to the card's index. SetClickable and SetSelected
 * change how the card responds and how its frame is coloured.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Valtanex
{
    /// <summary>
    /// Одна карта в руке. Разметка — Image + Text. Анимации: hover/нажатие (пружина) и
    /// появление с задержкой (pop-in).
    /// </summary>
    public class CardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [Header("Ссылки")]
        public Image frame;
        public Image portrait;
        public Text nameText;
        public Text statsText;
        public Text typeText;
        [Tooltip("Точки уровня: ◆◆◇ вместо текста «ур.2».")]
        public Text levelText;
        [Tooltip("Иконка типа: злой/нейтральный/добрый/легендарный. Нужен скин интерфейса.")]
        public Image typeIcon;
        public Button button;

        [Header("Анимация")]
        public float hoverScale = 1.07f;
        public float pressScale = 0.97f;
        public float animationSpeed = 12f;

        private RectTransform _rect;
        private int _index = -1;
        private Vector3 _targetScale = Vector3.one;
        /// <summary>
        /// Kept apart from localScale, so the pop multiplier never feeds back into the spring.
        /// </summary>
        private Vector3 _springScale = Vector3.one; // масштаб пружинки без pop-in
        private float _popDelay;
        /// <summary>
        /// Counts up from the PlayPopIn call, including the delay.
        /// </summary>
        private float _popTime = -1f; // -1 = не проигрывается
        private const float PopDuration = 0.2f;

        private void Awake()
        {
            _rect = (RectTransform)transform;
        }

        private void Update()
        {
            if (_rect == null) return;
            // пружинка hover/press
            if (_popTime < 0f && (transform.localScale - _targetScale).sqrMagnitude < 0.00001f) return;
            // The lerp factor is animationSpeed times unscaled delta. At 12 and 60 fps it is 0.2,
            // closing 20% of the remaining gap each frame. A factor above 1 is clamped, so the
            // scale snaps to the target.
            Vector3 cur = _springScale = Vector3.Lerp(_springScale, _targetScale, animationSpeed * Time.unscaledDeltaTime);
            // pop-in поверх (с задержкой, лёгкий перелёт)
            if (_popTime >= 0f)
            {
                _popTime += Time.unscaledDeltaTime;
                // p stays 0 during the delay, so a waiting card is held at 0.82 of its spring
                // scale.
                float p = Mathf.Clamp01((_popTime - _popDelay) / PopDuration);
                // The scale rises to 1.04 over the first 75% of p, then settles to 1. At p 0.375
                // the factor is 0.93, and at p 0.875 it is 1.02.
                float pop = p < 0.75f ? Mathf.Lerp(0.82f, 1.04f, p / 0.75f) : Mathf.Lerp(1.04f, 1f, (p - 0.75f) / 0.25f);
                cur *= pop;
                // Until the pop ends, the idle skip above is bypassed.
                if (p >= 1f) _popTime = -1f;
            }
            _rect.localScale = cur;
        }

        public void PlayPopIn(float delay)
        {
            _popTime = 0f;
            _popDelay = Mathf.Max(0f, delay);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enter and down are ignored when the card is not clickable, but exit and up still
            // reset the scale.
            if (!_interactable) return;
            _targetScale = Vector3.one * hoverScale;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _targetScale = Vector3.one;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_interactable) return;
            _targetScale = Vector3.one * pressScale;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Assumes the pointer is still over the card, so the scale returns to hover size.
            _targetScale = _interactable ? Vector3.one * hoverScale : Vector3.one;
        }

        public void Setup(PlayerCard card, int index, System.Action<int> onClick)
        {
            _index = index;
            // A null card hides the view. _index has already been updated.
            if (card == null) { gameObject.SetActive(false); return; }
            gameObject.SetActive(true);
            // The rarity is remembered so SetSelected can restore the frame colour later.
            _lastRarity = card.rarity;
            // The selection colour takes precedence over the rarity colour.
            if (frame != null) frame.color = _selected ? selectedFrame : RarityColor(card.rarity);
            if (portrait != null) { portrait.sprite = card.portrait; portrait.enabled = card.portrait != null; }
            if (nameText != null) nameText.text = card.memName;
            if (statsText != null)
            {
                // For example, 3 copies append "   ×3". A single copy appends nothing.
                string dup = card.copies > 1 ? string.Format("   ×{0}", card.copies) : string.Empty;
                statsText.text = string.Format("{0} урон   {1} HP{2}", CardProgression.DamageOf(card), card.hp, dup);
            }
            if (levelText != null)
            {
                levelText.text = LevelPips(card.level);
                // The Legendary colour is used when CanUpgrade returns false.
                levelText.color = !CardProgression.CanUpgrade(card) ? UiColors.Legendary : new Color(0.55f, 0.52f, 0.45f, 1f);
            }
            if (typeText != null) { typeText.text = TypeName(card.type); typeText.color = TypeColor(card.type); }
            if (typeIcon != null)
            {
                var skin = UiSkinData.Instance;
                var sprite = skin != null ? skin.IconFor(card.type) : null;
                typeIcon.sprite = sprite;
                typeIcon.enabled = sprite != null;
            }
            if (button != null)
            {
                // Old listeners are removed so reused views do not stack handlers. The lambda
                // captures this call's index.
                button.onClick.RemoveAllListeners();
                if (onClick != null)
                    button.onClick.AddListener(() => onClick(index));
            }
        }

        /// <summary>Активна ли карта для взаимодействия (в руке — да, в витрине колоды — нет).</summary>
        public void SetClickable(bool clickable)
        {
            _interactable = clickable;
            if (button != null) button.interactable = clickable;
            // Drops any hover or press scale at once.
            if (!clickable) _targetScale = Vector3.one;
        }

        public int Index => _index;

        [Header("Выделение (сбор колоды)")]
        public Color selectedFrame = new Color(1f, 0.84f, 0.2f, 1f);
        private bool _selected;
        private Rarity _lastRarity;

        /// <summary>Подсветка рамки: карта выбрана для колоды.</summary>
        public void SetSelected(bool selected)
        {
            _selected = selected;
            if (frame == null) return;
            frame.color = selected ? selectedFrame : RarityColor(_lastRarity);
        }

        private bool _interactable = true;

        /// <summary>Уровень карты: три точки, закрашенные ◆ по уровню. Без текста «ур.2».</summary>
        public static string LevelPips(int level)
        {
            int max = CardProgression.MaxLevel;
            var sb = new System.Text.StringBuilder(max * 2);
            // With MaxLevel 3 and level 2 this gives "◆ ◆ ◇". A level of 0 or less gives all
            // hollow pips, and any level at or above max gives all filled.
            for (int i = 0; i < max; i++)
            {
                if (i > 0) sb.Append(' ');
                sb.Append(i < level ? '◆' : '◇');
            }
            return sb.ToString();
        }

        public static Color RarityColor(Rarity rarity)
        {
            // Any rarity other than Rare or Legendary falls to grey.
            switch (rarity)
            {
                case Rarity.Rare: return new Color(0.2f, 0.45f, 1f, 1f);
                case Rarity.Legendary: return new Color(1f, 0.84f, 0f, 1f);
                default: return new Color(0.45f, 0.46f, 0.5f, 1f);
            }
        }

        public static Color TypeColor(MemType type)
        {
            switch (type)
            {
                case MemType.Good: return new Color(0.5f, 0.9f, 0.55f, 1f);
                case MemType.Evil: return new Color(0.95f, 0.42f, 0.42f, 1f);
                case MemType.Legendary: return new Color(1f, 0.84f, 0f, 1f);
                default: return new Color(0.78f, 0.78f, 0.82f, 1f);
            }
        }

        public static string TypeName(MemType type)
        {
            switch (type)
            {
                case MemType.Good: return "Добрый";
                case MemType.Evil: return "Злой";
                case MemType.Legendary: return "Легендарный";
                default: return "Нейтральный";
            }
        }
    }
}
