/*
 * Shows one enemy on the battle panel and animates its portrait. Setup fills in the portrait, name
 * and HP from MemData, and stores the maximum that SetHp clamps against and divides by. PlayHit,
 * PlayAttack and PlayDeath are coroutines for a caller to start. They advance on unscaled time, so
 * they keep moving while timeScale is 0. Each works relative to the portrait's rest position,
 * which PortraitRect records the first time it sees the portrait. Hit and attack finish by
 * restoring the rest pose, while death leaves the portrait shrunk and transparent until ResetPose
 * runs again, for example from Setup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Valtanex
{
    /// <summary>
    /// Враг на панели боя: портрет, имя, полоса и текст HP.
    /// Удар, атака и гибель — короткие анимации портрета на unscaled-времени.
    /// </summary>
    public class EnemyController : MonoBehaviour
    {
        [Header("Ссылки")]
        public Image portrait;
        public Text nameText;
        public Image hpFill;
        public Text hpText;

        [Header("Анимация")]
        [Tooltip("Размах дрожи портрета при ударе, пикселей.")]
        public float hitShake = 16f;
        public float hitDuration = 0.25f;
        [Tooltip("Во сколько раз портрет увеличивается в выпаде.")]
        public float attackScale = 1.18f;
        public float attackDuration = 0.3f;

        private int _maxHp = 1;
        private Vector2 _restPosition;
        private bool _restCaptured;

        public void Setup(MemData data, int hp, int maxHp)
        {
            // At least 1, so the fill division in SetHp never divides by zero; Setup(data, 5, 0)
            // shows 1/1 because SetHp clamps 5 to the maximum of 1.
            _maxHp = Mathf.Max(1, maxHp);

            if (portrait != null)
            {
                portrait.sprite = data != null ? data.portrait : null;
                // The Image is hidden when there is no sprite, rather than drawn as an empty white
                // box.
                portrait.enabled = portrait.sprite != null;
                ResetPose();
            }

            if (nameText != null)
            {
                nameText.text = data != null ? data.memName : string.Empty;
            }

            SetHp(hp);
        }

        public void SetHp(int hp)
        {
            // Out-of-range values are clamped: with a maximum of 40, SetHp(-3) shows 0/40 and an
            // empty bar, and SetHp(55) shows 40/40.
            hp = Mathf.Clamp(hp, 0, _maxHp);

            if (hpFill != null)
            {
                hpFill.fillAmount = hp / (float)_maxHp;
            }

            if (hpText != null)
            {
                hpText.text = $"{hp}/{_maxHp}";
            }
        }

        /// <summary>Получил урон: портрет дрожит и краснеет.</summary>
        public IEnumerator PlayHit()
        {
            RectTransform rt = PortraitRect();
            float t = 0f;
            while (t < hitDuration)
            {
                t += Time.unscaledDeltaTime;
                // damp falls from 1 to 0 over hitDuration, so the shake width and the red tint
                // fade together; Sin(t * 80) swings about 12.7 times a second, and with hitShake
                // 16 the first swings reach nearly 16 pixels either side of rest.
                float damp = 1f - Mathf.Clamp01(t / hitDuration);
                if (rt != null) rt.anchoredPosition = _restPosition + new Vector2(Mathf.Sin(t * 80f) * hitShake * damp, 0f);
                if (portrait != null) portrait.color = Color.Lerp(Color.white, new Color(1f, 0.35f, 0.35f, 1f), damp);
                yield return null;
            }
            ResetPose();
        }

        /// <summary>Атака: выпад вперёд и обратно.</summary>
        public IEnumerator PlayAttack()
        {
            RectTransform rt = PortraitRect();
            float t = 0f;
            while (t < attackDuration)
            {
                t += Time.unscaledDeltaTime;
                // k rises from 0 to 1 at the midpoint and back to 0, so with attackScale 1.18 the
                // portrait peaks at 1.18 times its size halfway through; the clamp keeps the last,
                // overshooting frame at Sin(PI), which gives scale 1.
                float k = Mathf.Sin(Mathf.Clamp01(t / attackDuration) * Mathf.PI);
                if (rt != null) rt.localScale = Vector3.one * Mathf.Lerp(1f, attackScale, k);
                yield return null;
            }
            ResetPose();
        }

        /// <summary>Гибель: портрет тает и сжимается за <paramref name="seconds"/>.</summary>
        public IEnumerator PlayDeath(float seconds)
        {
            RectTransform rt = PortraitRect();
            // The 0.05 s floor keeps the loop finite and the division valid when seconds is zero
            // or negative.
            float duration = Mathf.Max(0.05f, seconds);
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / duration);
                if (rt != null) rt.localScale = Vector3.one * Mathf.Lerp(1f, 0.6f, k);
                if (portrait != null) portrait.color = new Color(1f, 1f, 1f, 1f - k);
                yield return null;
            }
        }

        private RectTransform PortraitRect()
        {
            RectTransform rt = portrait != null ? portrait.rectTransform : null;
            // The rest position is captured only once, so a call made while the portrait is shaken
            // or scaled does not record the displaced position as rest.
            if (rt != null && !_restCaptured)
            {
                _restPosition = rt.anchoredPosition;
                _restCaptured = true;
            }
            return rt;
        }

        private void ResetPose()
        {
            RectTransform rt = PortraitRect();
            if (rt != null)
            {
                rt.anchoredPosition = _restPosition;
                rt.localScale = Vector3.one;
            }
            if (portrait != null) portrait.color = Color.white;
        }
    }
}
