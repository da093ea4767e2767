/*
 * Draws the combat UI: the player's HP bar and low-HP vignette, enemy type and intent, a log line,
 * the hand of cards, and timed effects such as a banner, screen flash, panel shake and floating
 * numbers. A click on a card goes through HandleCardClicked, which disables every hand view and
 * then raises CardClicked with the card's index; clicks stay disabled until SetInteractable(true)
 * is called. All effects run as coroutines on unscaled time, so they keep moving when
 * Time.timeScale is 0. The banner, flash and shake each keep one routine that a new call restarts,
 * while every floating number gets its own routine and is recycled through a stack pool. Hand
 * views are reused across RenderHand calls and destroyed only by Hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    /// <summary>
    /// UI боя: рука, HP игрока, тип и намерение врага, баннеры, вспышки и всплывающие числа.
    /// Клики по картам пробрасываются через <see cref="CardClicked"/>.
    /// </summary>
    public class CombatPanel : MonoBehaviour
    {
        [Header("Корень")]
        public GameObject root;

        [Header("Враг")]
        public EnemyController enemy;

        [Header("Игрок")]
        public Image playerHpFill;
        public Text playerHpText;

        [Header("Рука")]
        public RectTransform handRoot;
        public GameObject cardPrefab;
        /// <summary>
        /// Persistent across turns; view i shows hand[i] while it is active.
        /// </summary>
        private readonly List<CardView> _views = new List<CardView>();

        [Header("Кинематограф")]
        [Tooltip("Красная рамка, пульсирующая при низком HP игрока.")]
        public Image lowHpVignette;

        [Tooltip("Большой текст по центру: «ЗАБВЕНИЕ».")]
        public Text bannerText;
        public GameObject bannerRoot;

        [Header("Эффекты")]
        [Tooltip("Картинка вспышки на весь экран (красная при уроне).")]
        public Image hitFlash;

        [Tooltip("Куда складывать всплывающие числа урона. Обычно центр экрана.")]
        public RectTransform floatRoot;

        /// <summary>
        /// When unset, floating numbers use logText's font.
        /// </summary>
        public Font floatFont;

        [Header("Прочее")]
        public Text logText;
        public Text enemyTypeText;

        [Tooltip("Что враг сделает на следующем ходу.")]
        public Text enemyIntentText;

        public Button fleeButton;

        /// <summary>
        /// Captured on the first PlayHitShake together with its rest position; later shakes reuse
        /// that rest, so restarting one mid-shake does not shift the panel.
        /// </summary>
        RectTransform _shakeTarget;
        Vector2 _shakeRest;
        Coroutine _shakeRoutine;

        public static CombatPanel Instance { get; private set; }

        /// <summary>
        /// Receives the clicked card's index in the hand.
        /// </summary>
        public event Action<int> CardClicked;

        void Awake()
        {
            Instance = this;
            if (root != null && root.activeSelf) root.SetActive(false);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void Show(MemData enemyData)
        {
            if (root != null) root.SetActive(true);

            if (enemyTypeText != null && enemyData != null)
            {
                // Bosses get a prefix and a fixed orange colour instead of TypeColor.
                enemyTypeText.text = enemyData.isBoss ? "БОСС · " + enemyData.TypeName : enemyData.TypeName;
                enemyTypeText.color = enemyData.isBoss ? new Color(1.0f, 0.55f, 0.2f, 1f) : enemyData.TypeColor;
            }

            // Each new fight starts with a blank intent and an intro log line.
            SetIntent(string.Empty);
            SetLog(enemyData != null ? $"{enemyData.memName} выбирается из могилы..." : string.Empty);
        }

        /// <summary>
        /// Большой текст по центру. Появляется и затухает за <paramref name="duration"/>,
        /// бой при этом не блокируется.
        /// </summary>
        public void ShowBanner(string text, float duration = 1.6f)
        {
            if (bannerRoot == null || bannerText == null) return;

            bannerText.text = text;
            bannerRoot.SetActive(true);

            // A new banner replaces a running one, and its fade restarts from t = 0.
            if (_bannerRoutine != null) StopCoroutine(_bannerRoutine);
            _bannerRoutine = StartCoroutine(BannerRoutine(duration));
        }

        Coroutine _bannerRoutine;

        IEnumerator BannerRoutine(float duration)
        {
            float t = 0f;
            // Only the RGB of this colour matters, because alpha is overwritten every frame.
            Color start = bannerText.color;

            while (t < duration)
            {
                t += Time.unscaledDeltaTime;

                // появление / затухание вместо резкого исчезновения
                float k = Mathf.Clamp01(t / duration);
                // Fades in over the first 15% and out over the last 25%. With duration 1.6, alpha
                // is 0.5 at 0.12 s, 1 from 0.24 s to 1.2 s, and 0.5 again at 1.4 s.
                float fade = k < 0.15f ? k / 0.15f : (k > 0.75f ? (1f - k) / 0.25f : 1f);

                Color c = start;
                c.a = Mathf.Clamp01(fade);
                bannerText.color = c;

                yield return null;
            }

            bannerRoot.SetActive(false);
            _bannerRoutine = null;
        }

        /// <summary>
        /// Красная виньетка при HP ниже 35%: чем меньше HP, тем она ярче, с пульсацией по синусу.
        /// При нуле и от 35% — прозрачная.
        /// </summary>
        public void SetDangerLevel(float hpPercent)
        {
            if (lowHpVignette == null) return;

            // At zero HP or at 35% and above the vignette is fully transparent, so a dead player
            // shows none.
            if (hpPercent <= 0f || hpPercent >= 0.35f)
            {
                lowHpVignette.color = new Color(1f, 0.15f, 0.2f, 0f);
                return;
            }

            // Pulse swings between 0.16 and 0.40, with |sin| repeating about every 0.92 s.
            float pulse = 0.16f + Mathf.Abs(Mathf.Sin(Time.unscaledTime * 3.4f)) * 0.24f;
            // The factor ranges from 1 at zero HP down to 0.6 near 35%; at 17.5% HP it is 1 − 0.5
            // × 0.4 = 0.8.
            lowHpVignette.color = new Color(1f, 0.15f, 0.2f, pulse * (1f - hpPercent / 0.35f * 0.4f));
        }

        public void Hide()
        {
            // Hand views are destroyed here, so the next RenderHand creates new ones.
            ClearHand();
            if (bannerRoot != null) bannerRoot.SetActive(false);
            if (lowHpVignette != null) lowHpVignette.color = new Color(1f, 0.15f, 0.2f, 0f);
            if (root != null) root.SetActive(false);
        }

        /// <summary>
        /// Показывает руку. Виджеты карт переиспользуются, а не пересоздаются каждый ход;
        /// лишние вьюшки скрываются, а не удаляются.
        /// </summary>
        public void RenderHand(IReadOnlyList<PlayerCard> hand)
        {
            if (handRoot == null || cardPrefab == null) return;

            // A null hand counts as empty and hides every view.
            int needed = hand != null ? hand.Count : 0;

            // Создаём только тем, кому не хватает.
            while (_views.Count < needed)
            {
                GameObject obj = Instantiate(cardPrefab, handRoot);
                obj.SetActive(true);

                CardView fresh = obj.GetComponent<CardView>();
                // On a prefab without CardView the object is destroyed and creation stops; the
                // loop below then covers only the views that exist.
                if (fresh == null)
                {
                    Debug.LogError("[CombatPanel] На префабе карты нет CardView.");
                    Destroy(obj);
                    break;
                }

                _views.Add(fresh);
            }

            for (int i = 0; i < _views.Count; i++)
            {
                CardView view = _views[i];
                if (view == null) continue;

                bool shouldShow = i < needed;
                if (view.gameObject.activeSelf != shouldShow) view.gameObject.SetActive(shouldShow);
                if (!shouldShow) continue;

                // Every call rebinds each visible view to its current card and index, then starts
                // a pop-in 0.045 s per position, so the fifth card (i = 4) appears after 0.18 s.
                view.Setup(hand[i], i, HandleCardClicked);

                // Рука не хлопает вся разом — карты появляются по очереди.
                view.PlayPopIn(i * 0.045f);
            }
        }

        void HandleCardClicked(int index)
        {
            Debug.Log($"[CombatPanel] Клик по карте #{index}");
            // All views are disabled before the event is raised, so a second click cannot fire
            // while the turn resolves.
            SetInteractable(false);
            if (CardClicked != null) CardClicked.Invoke(index);
        }

        void ClearHand()
        {
            for (int i = 0; i < _views.Count; i++)
            {
                if (_views[i] != null) Destroy(_views[i].gameObject);
            }
            _views.Clear();
        }

        public void SetInteractable(bool value)
        {
            for (int i = 0; i < _views.Count; i++)
            {
                if (_views[i] != null) _views[i].SetClickable(value);
            }
        }

        public void SetPlayerHp(int hp, int maxHp)
        {
            // A maxHp of 0 passes 1, which shows no vignette, and empties the fill.
            SetDangerLevel(maxHp > 0 ? hp / (float)maxHp : 1f);

            if (playerHpFill != null)
                playerHpFill.fillAmount = maxHp > 0 ? Mathf.Clamp01(hp / (float)maxHp) : 0f;

            if (playerHpText != null)
                playerHpText.text = $"{hp}/{maxHp}";
        }

        /// <summary>
        /// Тряска бокса боя при получении урона. Двигаем корень панели —
        /// после тряски возвращаем ровно в исходную позицию.
        /// </summary>
        public void PlayHitShake(float strength = 14f, float duration = 0.25f)
        {
            if (root == null) return;

            if (_shakeTarget == null)
            {
                _shakeTarget = root.transform as RectTransform;
                // If root has no RectTransform, shaking is skipped.
                if (_shakeTarget == null) return;
                _shakeRest = _shakeTarget.anchoredPosition;
            }

            if (_shakeRoutine != null) StopCoroutine(_shakeRoutine);
            _shakeRoutine = StartCoroutine(ShakeRoutine(strength, duration));
        }

        IEnumerator ShakeRoutine(float strength, float duration)
        {
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // Damping falls linearly from 1 to 0, and sin(t × 90) moves the panel only along
                // x, about 14 times per second.
                float damp = 1f - Mathf.Clamp01(t / duration);
                float x = Mathf.Sin(t * 90f) * strength * damp;
                _shakeTarget.anchoredPosition = new Vector2(_shakeRest.x + x, _shakeRest.y);
                yield return null;
            }

            // Restores the exact rest position so no offset is left behind.
            _shakeTarget.anchoredPosition = _shakeRest;
            _shakeRoutine = null;
        }

        public void SetIntent(string text)
        {
            if (enemyIntentText != null) enemyIntentText.text = text;
        }

        // Всплывающие числа берутся из пула: их в бою бывает много.
        readonly Stack<Text> _floatPool = new Stack<Text>();

        Text TakeFloat()
        {
            // Destroyed entries in the pool are discarded until a live one is found.
            while (_floatPool.Count > 0)
            {
                Text reused = _floatPool.Pop();
                if (reused != null) return reused;
            }

            if (floatRoot == null) return null;

            // This size is overwritten to 420×80 in SpawnFloatingText.
            RectTransform rt = UiRuntime.NewRect(floatRoot, "FloatText");
            rt.sizeDelta = new Vector2(240f, 60f);
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);

            Text t = rt.gameObject.AddComponent<Text>();
            t.font = floatFont != null ? floatFont : (logText != null ? logText.font : null);
            t.fontSize = 40;
            t.alignment = TextAnchor.MiddleCenter;
            t.raycastTarget = false;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            return t;
        }

        void ReturnFloat(Text text)
        {
            if (text == null) return;
            // Deactivated and pushed back for reuse rather than destroyed.
            text.gameObject.SetActive(false);
            _floatPool.Push(text);
        }

        public void SpawnFloatingText(string text, Color color, Vector2 offset)
        {
            if (floatRoot == null) return;

            Text label = TakeFloat();
            if (label == null) return;

            RectTransform rt = label.rectTransform;
            // Passing false keeps local values, so the anchored offset set below applies in
            // floatRoot's space.
            rt.SetParent(floatRoot, false);
            rt.anchoredPosition = offset;
            rt.sizeDelta = new Vector2(420f, 80f);
            rt.localScale = Vector3.one;
            label.text = text;
            label.color = color;
            label.gameObject.SetActive(true);
            // Each number runs its own untracked routine, so several can rise at once.
            StartCoroutine(FloatRoutine(rt, label, color));
        }

        IEnumerator FloatRoutine(RectTransform rt, Text label, Color color)
        {
            float t = 0f;
            Vector2 start = rt.anchoredPosition;
            // The loop also ends if the rect was destroyed mid-animation.
            while (t < 0.85f && rt != null)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / 0.85f);
                // Rises 90 units over 0.85 s while alpha follows 1 − k², so at half time alpha is
                // 0.75.
                rt.anchoredPosition = start + new Vector2(0f, 90f * k);
                var c = color;
                c.a = 1f - k * k;
                label.color = c;
                yield return null;
            }
            ReturnFloat(label);
        }

        /// <summary>
        /// Вспышка на уроне/блоке/лечении. Цвет — поверх экрана и сразу затухает.
        /// </summary>
        public void Flash(Color color, float duration = 0.25f)
        {
            if (hitFlash == null) return;
            if (_flashRoutine != null) StopCoroutine(_flashRoutine);
            _flashRoutine = StartCoroutine(FlashRoutine(color, duration));
        }

        Coroutine _flashRoutine;

        IEnumerator FlashRoutine(Color color, float duration)
        {
            float t = 0f;
            // Peak alpha is fixed at 0.34 whatever alpha the given colour carries.
            Color target = new Color(color.r, color.g, color.b, 0.34f);
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // Alpha decays linearly to zero over the duration.
                float k = 1f - Mathf.Clamp01(t / duration);
                Color c = target;
                c.a = target.a * k;
                hitFlash.color = c;
                yield return null;
            }
            // Ends fully transparent, even when the last frame overshot the duration.
            hitFlash.color = new Color(color.r, color.g, color.b, 0f);
            _flashRoutine = null;
        }

        public void SetLog(string text)
        {
            if (logText != null) logText.text = text;
        }
    }
}
