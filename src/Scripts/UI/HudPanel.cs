/*
 * Drives the persistent HUD, updating only the parts whose references are assigned. Start shows
 * the current likes and subscribes to their changes; the save event is subscribed lazily from
 * Update, since SaveSystem may appear later. Each frame, Update animates the likes punch, fades
 * the save indicator, refreshes clock and zone texts every 0.5 s, and hides expired messages, all
 * on unscaled time so they keep running during pause. Other code drives hints, messages and the
 * dig bar through the public methods, and OnDestroy undoes both subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    /// <summary>
    /// Минимальный постоянный HUD: лайки, подсказка-взаимодействие, часы и зона,
    /// индикация автосохранения, сообщения, прогресс раскопки.
    ///
    /// Все ссылки опциональны: HudPanel меняет только то, что ему выдали, и ничего
    /// не падает, пока панель собрана частично.
    /// </summary>
    public class HudPanel : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; OnDestroy clears it only if it still points to this panel.
        /// </summary>
        public static HudPanel Instance { get; private set; }

        // ----- лайки -----

        [Header("Лайки")]
        public Text likesText;

        /// <summary>
        /// Last shown free-grave count; -1 also means no grave data, in which case the zone name is
        /// shown alone.
        /// </summary>
        private int _lastFreeGraves = -1;
        // ----- подсказка -----

        [Header("Подсказка")]
        public GameObject hintRoot;
        public Text hintText;

        // ----- мир: часы и зона -----

        [Header("Мир")]
        [Tooltip("Время суток ЧЧ:ММ.")]
        public Text clockText;
        [Tooltip("Название текущей зоны.")]
        public Text zoneText;

        // ----- автосохранение: лёгкая видимая индикация -----

        [Header("Автосохранение")]
        [Tooltip("Мелкая надпись «сохранено» под плашкой лайков.")]
        public Text saveIndicator;
        /// <summary>
        /// Unscaled time at which the save indicator reaches zero alpha.
        /// </summary>
        private float _saveFlashUntil;
        /// <summary>
        /// Prevents double subscription and tells OnDestroy whether there is anything to
        /// unsubscribe.
        /// </summary>
        private bool _subscribedToSave;

        // Тексты часов/зоны меняются редко, поэтому обновляем их раз в 0.5 с.
        private const float SlowUpdateInterval = 0.5f;
        /// <summary>
        /// Starts at 0, so the first Update refreshes the slow texts at once.
        /// </summary>
        private float _nextSlowUpdate;
        private string _lastZoneName;

        // ----- сообщения (не блокируют, скрываются по таймеру) -----

        [Header("Сообщения")]
        public GameObject messageRoot;
        public Text messageText;
        /// <summary>
        /// Zero means no auto-hide is pending.
        /// </summary>
        private float _messageUntil;
        /// <summary>
        /// Punch strength: set to 1 when likes change, decays to 0.
        /// </summary>
        private float _likesPunch;

        // ----- раскопка -----

        [Header("Прогресс раскопки")]
        public GameObject digRoot;
        public Image digFill;
        public Text digPercentText;

        private void Awake() => Instance = this;

        private void Start()
        {
            if (EconomyManager.Instance != null)
            {
                // The current value is shown before subscribing, so the first change event only
                // has to apply deltas on top of it.
                RefreshLikes(EconomyManager.Instance.CurrentLikes);
                EconomyManager.Instance.OnLikesChanged += HandleLikesChanged;
            }

            HideHint();
            SetDigProgress(0f, false);
            HideMessage();
            if (saveIndicator != null) saveIndicator.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Изменение лайков — кратковременный «толчок» цифры. Таймер — на unscaledTime:
            // эффект должен быть виден из любого состояния, включая паузу.
            if (_likesPunch > 0f && likesText != null)
            {
                // Decays at 4 per second, so a full punch lasts 0.25 s. Scale goes from 1.28 at
                // punch 1 to 1.14 at 0.5; the frame that reaches 0 restores scale 1 and the normal
                // colour.
                _likesPunch = Mathf.MoveTowards(_likesPunch, 0f, Time.unscaledDeltaTime * 4f);
                float s = 1f + _likesPunch * 0.28f;
                likesText.rectTransform.localScale = new Vector3(s, s, 1f);
                likesText.color = Color.Lerp(UiColors.LikesHot, UiColors.Text, 1f - _likesPunch);
            }

            // Поздняя подписка: SaveSystem может появиться позже HUD.
            EnsureSaveSubscription();
            if (saveIndicator != null && saveIndicator.gameObject.activeSelf)
            {
                float rem = _saveFlashUntil - Time.unscaledTime;
                // Alpha equals the remaining seconds clamped to 0…1. With a 1.2 s flash, the
                // indicator stays opaque for 0.2 s, then fades over the last second (for example,
                // 0.4 s left gives alpha 0.4).
                var c = saveIndicator.color; c.a = Mathf.Clamp01(rem); saveIndicator.color = c;
                if (rem <= 0f) saveIndicator.gameObject.SetActive(false);
            }

            // Часы/зона — раз в 0.5 с; текст собирается только при изменении.
            if (Time.unscaledTime >= _nextSlowUpdate)
            {
                // The next deadline counts from now, not from the previous deadline.
                _nextSlowUpdate = Time.unscaledTime + SlowUpdateInterval;
                RefreshSlowTexts();
            }

            // Автоскрытие сообщения: таймер на unscaledTime (в паузе тоже читается).
            if (_messageUntil > 0f && Time.unscaledTime >= _messageUntil) HideMessage();
        }

        /// <summary>Редко меняющиеся тексты HUD: часы и зона (с могилами). Кэшируем по значению.</summary>
        private void RefreshSlowTexts()
        {
            var day = DayNightCycle.Instance;
            if (clockText != null && day != null)
            {
                var clock = day.ClockText;
                if (clockText.text != clock) clockText.text = clock;
            }

            var zone = ZoneManager.Instance;
            if (zoneText == null || zone == null) return;

            var graves = GraveManager.Instance;
            int freeGraves = -1, totalGraves = 0;
            // An empty or missing list leaves freeGraves at -1.
            if (graves != null && graves.graves != null && graves.graves.Count > 0)
            {
                totalGraves = graves.graves.Count;
                freeGraves = 0;
                for (int i = 0; i < totalGraves; i++)
                {
                    var g = graves.graves[i];
                    if (g != null && !g.IsDug) freeGraves++;
                }
            }

            // Текст пересобирается только при изменении числа могил или зоны.
            if (freeGraves == _lastFreeGraves && zone.CurrentName == _lastZoneName) return;
            _lastFreeGraves = freeGraves;
            _lastZoneName = zone.CurrentName;
            zoneText.text = freeGraves >= 0
                ? $"{_lastZoneName}  ·  могил: {freeGraves}/{totalGraves}"
                : _lastZoneName;
        }

        public void ShowMessage(string text, float seconds = 2f)
        {
            if (messageText != null) messageText.text = text;
            if (messageRoot != null && !messageRoot.activeSelf) messageRoot.SetActive(true);
            // Duration is at least 0.5 s: 0 or a negative value gives 0.5. A new call before
            // expiry replaces the text and restarts the timer.
            _messageUntil = Time.unscaledTime + Mathf.Max(0.5f, seconds);
        }

        public void HideMessage()
        {
            // Zero turns off the expiry check in Update.
            _messageUntil = 0f;
            if (messageRoot != null && messageRoot.activeSelf) messageRoot.SetActive(false);
        }

        private void OnDestroy()
        {
            if (EconomyManager.Instance != null)
                EconomyManager.Instance.OnLikesChanged -= HandleLikesChanged;
            if (_subscribedToSave && SaveSystem.Instance != null)
                SaveSystem.Instance.OnSaved -= HandleSaved;

            if (Instance == this) Instance = null;
        }

        /// <summary>Автосохранение: мелкая надпись на ~1.2 с.</summary>
        private void HandleSaved()
        {
            // The deadline is set even without an indicator; repeated saves extend it.
            _saveFlashUntil = Time.unscaledTime + 1.2f;
            if (saveIndicator == null) return;
            var c = saveIndicator.color; c.a = 1f; saveIndicator.color = c;
            if (!saveIndicator.gameObject.activeSelf) saveIndicator.gameObject.SetActive(true);
        }

        private void EnsureSaveSubscription()
        {
            if (_subscribedToSave) return;
            if (SaveSystem.Instance == null) return;
            // Called every frame from Update until SaveSystem exists; after that, the flag makes
            // each later call return immediately.
            SaveSystem.Instance.OnSaved += HandleSaved;
            _subscribedToSave = true;
        }

        private void HandleLikesChanged(int newAmount, int delta)
        {
            RefreshLikes(newAmount);
            // A zero delta updates the number without a punch.
            if (delta != 0) _likesPunch = 1f;
        }

        public void RefreshLikes(int amount)
        {
            if (likesText != null) likesText.text = amount.ToString();
        }

        // ----- подсказка -----

        public void ShowHint(string text)
        {
            if (hintRoot != null && !hintRoot.activeSelf) hintRoot.SetActive(true);
            if (hintText != null) hintText.text = text;
        }

        public void HideHint()
        {
            if (hintRoot != null && hintRoot.activeSelf) hintRoot.SetActive(false);
        }

        // ----- раскопка -----

        /// <param name="value01">0–1, заполнение полосы.</param>
        public void SetDigProgress(float value01, bool visible)
        {
            // Activation is changed only when it differs from the requested visibility.
            if (digRoot != null && digRoot.activeSelf != visible) digRoot.SetActive(visible);
            // A hidden bar is reset to empty.
            if (!visible) value01 = 0f;

            if (digFill != null) digFill.fillAmount = Mathf.Clamp01(value01);
            if (digPercentText != null)
                digPercentText.text = Mathf.RoundToInt(Mathf.Clamp01(value01) * 100f) + "%";
        }
    }
}
