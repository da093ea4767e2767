/*
 * This raises the camera and turns the view up or down toward a target, holds it, then returns. It
 * does this only by writing movement.pitchOffset and headBob.extraHeight. Callers yield on the
 * static Reveal, which runs Run as a nested coroutine. Run computes the pitch, starts a rising
 * Animate, waits, swaps it for a returning Animate, and then clears IsActive. A rising Animate
 * never ends by itself; it runs until Run stops it.
 */
using System.Collections;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Показывает мем: камера приподнимается и наводит взгляд на него,
    /// затем возвращается обратно.
    /// </summary>
    public class MemReveal : MonoBehaviour
    {
        public static MemReveal Instance { get; private set; }

        [Header("Ссылки")]
        public PlayerMovement movement;
        public HeadBob headBob;

        [Header("Настройки")]
        [Tooltip("На сколько камера приподнимается, метров.")]
        public float raiseHeight = 0.35f;
        [Tooltip("Максимальный угол подъёма взгляда, градусы.")]
        public float maxPitch = 38f;
        [Tooltip("Скорость наведения и возврата.")]
        public float aimSpeed = 6f;
        [Tooltip("Сколько держится наведённый взгляд.")]
        public float holdSeconds = 1f;

        /// <summary>
        /// This stays true from the start of the rise until 0.6 s after the return begins.
        /// </summary>
        public static bool IsActive { get; private set; }

        private float _targetPitch;
        private float _targetRaise;
        private float _currentPitch;
        private float _currentRaise;
        private Coroutine _routine;

        private void Awake()
        {
            Instance = this;
            Resolve();
        }

        private void OnDestroy()
        {
            // Zeroing here keeps the camera from staying raised or tilted if the object is
            // destroyed mid-reveal.
            if (movement != null) movement.pitchOffset = 0f;
            if (headBob != null) headBob.extraHeight = 0f;
            if (Instance == this) Instance = null;
        }

        private void Resolve()
        {
            if (movement == null) movement = GetComponentInParent<PlayerMovement>();
            if (headBob == null && movement != null && movement.cameraRoot != null)
            {
                headBob = movement.cameraRoot.GetComponent<HeadBob>();
            }
        }

        public static IEnumerator Reveal(Transform target, float hold)
        {
            MemReveal r = Instance;
            if (r == null) yield break;
            yield return r.Run(target, hold);
        }

        private IEnumerator Run(Transform target, float hold)
        {
            Resolve();
            if (movement == null || movement.cameraRoot == null || target == null) yield break;

            // Наводим взгляд: высоту цели относительно камеры в угол.
            Vector3 eye = movement.cameraRoot.position;
            // The aim point is 0.6 m above the target's pivot.
            Vector3 to = target.position + Vector3.up * 0.6f - eye;
            float horizontal = new Vector2(to.x, to.z).magnitude;
            // Example: for to = (3, 1.5, 4), horizontal is 5 and the pitch is atan2(1.5, 5), about
            // 16.7°. The 0.01 floor keeps the divisor positive when the target is straight above.
            float pitch = Mathf.Atan2(to.y, Mathf.Max(0.01f, horizontal)) * Mathf.Rad2Deg;

            _targetPitch = Mathf.Clamp(pitch, -maxPitch, maxPitch);
            _targetRaise = raiseHeight;
            // Stopping the previous loop keeps two Animate loops from writing the same values at
            // once.
            if (_routine != null) StopCoroutine(_routine);
            _routine = StartCoroutine(Animate(true));
            IsActive = true;

            // Hold is floored at 0.2 s, and 0.35 s is added for the rise to settle: a hold of 1
            // gives 1.35 s.
            yield return new WaitForSeconds(Mathf.Max(0.2f, hold) + 0.35f);

            _targetPitch = 0f;
            _targetRaise = 0f;
            if (_routine != null) StopCoroutine(_routine);
            _routine = StartCoroutine(Animate(false));
            // This fixed wait does not check whether the returning Animate has finished.
            yield return new WaitForSeconds(0.6f);
            IsActive = false;
        }

        private IEnumerator Animate(bool rising)
        {
            while (true)
            {
                // At low frame rates the step can exceed 1. Lerp clamps it, so the value lands on
                // the target.
                float step = Time.deltaTime * aimSpeed;
                _currentPitch = Mathf.Lerp(_currentPitch, _targetPitch, step);
                _currentRaise = Mathf.Lerp(_currentRaise, _targetRaise, step);
                Apply();

                // При возврате дожидаемся почти нуля и только тогда
                // обнуляем окончательно.
                if (Mathf.Abs(_currentPitch - _targetPitch) < 0.3f
                    && Mathf.Abs(_currentRaise - _targetRaise) < 0.005f
                    && !rising)
                {
                    // Once it is within 0.3° and 5 mm, it snaps to exactly zero so no small offset
                    // is left behind.
                    _currentPitch = 0f;
                    _currentRaise = 0f;
                    Apply();
                    _routine = null;
                    yield break;
                }
                yield return null;
            }
        }

        private void Apply()
        {
            if (movement != null) movement.pitchOffset = _currentPitch;
            if (headBob != null) headBob.extraHeight = _currentRaise;
        }
    }
}
