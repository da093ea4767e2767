/*
 * Rocks the object it sits on back and forth around its starting rotation for the length of a dig.
 * Play arms a timer and activates the object, and Update swings it on the local X axis. Stop
 * restores the rest pose and hides the object again.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Анимация лопаты вниз-вверх во время раскопки.
    /// Активируется раскопкой.
    /// </summary>
    public class ShovelAnimator : MonoBehaviour
    {
        [Header("Настройки")]
        [Tooltip("Амплитуда качания в градусах.")]
        public float amplitude = 15f;

        [Tooltip("Сколько качаний за одну раскопку (2 сек).")]
        public float cyclesPerDig = 4f;

        public static ShovelAnimator Instance { get; private set; }

        public bool IsPlaying { get; private set; }

        private Quaternion _restRotation;
        private float _duration = 1f;
        private float _time;

        private void Awake()
        {
            Instance = this;
            _restRotation = transform.localRotation;
            // The rest rotation is captured before hiding; while the object is inactive, Update
            // does not run.
            gameObject.SetActive(false);
        }

        public void Play(float digDuration)
        {
            _duration = Mathf.Max(0.1f, digDuration);
            _time = 0f;
            IsPlaying = true;
            gameObject.SetActive(true);
        }

        public void Stop()
        {
            IsPlaying = false;
            transform.localRotation = _restRotation;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }

            _time += Time.deltaTime;

            // v is the period of one swing: a 2 s dig with 4 cycles gives 0.5 s, so the sine
            // completes a full back-and-forth every half second; cycle counts below 1 count as 1.
            float v = _duration / Mathf.Max(1f, cyclesPerDig);
            float angle = Mathf.Sin((_time / v) * Mathf.PI * 2f) * amplitude;

            transform.localRotation = _restRotation * Quaternion.Euler(angle, 0f, 0f);

            if (_time >= _duration)
            {
                transform.localRotation = _restRotation;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
