/*
 * Switches the HUD and main-menu roots to follow GameStateMachine's static state-change event. The
 * HUD shows during Exploration, Digging and Choice, and the menu root shows only in MainMenu. The
 * subscription lives in OnEnable and OnDisable, and Start applies the current state once, so the
 * roots match before any change event arrives.
 */
using UnityEngine;

namespace Valtanex
{
    public class UIManager : MonoBehaviour
    {
        [Header("Ссылки")]
        public GameObject hudRoot;
        public GameObject mainMenuRoot;

        public static UIManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            GameStateMachine.OnAnyStateChanged += HandleStateChanged;
        }

        private void OnDisable()
        {
            GameStateMachine.OnAnyStateChanged -= HandleStateChanged;
        }

        private void Start()
        {
            if (GameStateMachine.Instance != null)
            {
                HandleStateChanged(GameStateMachine.Instance.CurrentState);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void HandleStateChanged(GameState state)
        {
            // Any other state hides the HUD, and a state in neither set hides both roots.
            bool hud = state == GameState.Exploration
                   || state == GameState.Digging
                   || state == GameState.Choice;

            SetActive(hudRoot, hud);
            SetActive(mainMenuRoot, state == GameState.MainMenu);
        }

        /// <summary>
        /// Null targets are ignored, and SetActive is called only when the state actually changes.
        /// </summary>
        private static void SetActive(GameObject target, bool value)
        {
            if (target != null && target.activeSelf != value)
            {
                target.SetActive(value);
            }
        }
    }
}
