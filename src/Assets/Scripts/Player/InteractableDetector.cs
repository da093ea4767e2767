/*
 * Casts a ray from the camera at a fixed interval during exploration and picks the nearest hit
 * that resolves to a usable interactable as the hover target. SetTarget sends hover exit and enter
 * calls and shows or hides the HUD hint. Update reads interact input every frame and calls
 * Interact on the current target.
 */
using UnityEngine;

namespace Valtanex
{
    public class InteractableDetector : MonoBehaviour
    {
        [Header("Ссылки")]
        public Transform rayOrigin;

        [Header("Настройки")]
        public float rayLength = 3f;
        public LayerMask interactableMask = ~0;
        public string hoverHint = "E — раскопать могилу";

        [Header("Производительность")]
        [Tooltip("Как часто пускать луч, секунд. 0.05 = 20 раз в секунду — глазу хватает.")]
        public float raycastInterval = 0.05f;

        /// <summary>
        /// Reused hit buffer; hits beyond 24 are dropped, and RaycastNonAlloc returns them
        /// unsorted, hence the nearest-distance loop.
        /// </summary>
        readonly RaycastHit[] _hits = new RaycastHit[24];
        float _nextRaycast;

        IInteractable _current;

        void Start()
        {
            // Falls back to a camera on a child; without one the component disables itself, so
            // Update never runs.
            if (rayOrigin == null)
            {
                var cam = GetComponentInChildren<Camera>();
                if (cam != null)
                    rayOrigin = cam.transform;
            }
            if (rayOrigin == null)
            {
                Debug.LogError("[InteractableDetector] Не назначен rayOrigin (камера). Скрипт отключён.");
                enabled = false;
            }
        }

        void Update()
        {
            // Луч нужен только в режиме исследования.
            if (GameStateMachine.Instance == null)
                return;
            if (GameStateMachine.Instance.CurrentState != GameState.Exploration)
            {
                // Leaving exploration clears the target, so its hover ends and the hint hides.
                SetTarget(null);
                return;
            }

            if (Time.unscaledTime >= _nextRaycast)
            {
                // Unscaled time keeps the pace while the game is paused; an interval of 0 is
                // clamped to 0.01, at most 100 casts per second.
                _nextRaycast = Time.unscaledTime + Mathf.Max(0.01f, raycastInterval);

                IInteractable found = null;
                float best = float.MaxValue;

                int hitCount = Physics.RaycastNonAlloc(rayOrigin.position, rayOrigin.forward, _hits, rayLength,
                    interactableMask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < hitCount; i++)
                {
                    // Searches up the parent chain so a child collider maps to the interactable on
                    // an ancestor.
                    var candidate = _hits[i].collider.GetComponentInParent<IInteractable>();
                    if (candidate == null)
                        continue;
                    if (!candidate.CanInteract())
                        continue;
                    // Ties keep the earlier hit.
                    if (_hits[i].distance >= best)
                        continue;
                    best = _hits[i].distance;
                    found = candidate;
                }

                SetTarget(found);
            }

            // Ввод читаем каждый кадр — отзывчивость нажатия не зависит от интервала луча.
            var input = InputController.Instance;
            // _current may be up to one interval stale when the key is pressed.
            if (input != null && input.InteractPressedThisFrame && _current != null)
                _current.Interact();
        }

        void SetTarget(IInteractable next)
        {
            // The same target again sends no repeated hover events.
            if (ReferenceEquals(next, _current))
                return;

            if (_current != null)
                _current.OnHoverExit();

            _current = next;

            if (_current != null)
            {
                _current.OnHoverEnter();

                // Своя подсказка объекта, иначе общая.
                string hint = _current.Hint;
                if (string.IsNullOrEmpty(hint))
                    hint = hoverHint;

                if (HudPanel.Instance != null)
                    HudPanel.Instance.ShowHint(hint);
            }
            else
            {
                if (HudPanel.Instance != null)
                    HudPanel.Instance.HideHint();
            }
        }
    }
}
