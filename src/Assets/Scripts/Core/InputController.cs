/*
 * Filters raw input from InputFacade by the current input context and republishes it each frame as
 * properties and events. Update copies move, look, interact and sprint only in Exploration and
 * zeroes them otherwise, while Esc is reported in every context. SetContext clears the held values
 * and raises OnContextChanged, and SetContextForState maps a GameState onto one of the three
 * contexts. The negative execution order runs Update before default-order scripts, so they read
 * this frame's values.
 */
using System;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Источник действий игрока с учётом контекста ввода (исследование, бой, интерфейс).
    /// </summary>
    [DefaultExecutionOrder(-100)] // состояние контекста выставляется раньше рабочих скриптов
    public class InputController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no check for an existing instance, so the last one to wake wins.
        /// </summary>
        public static InputController Instance { get; private set; }

        /// <summary>
        /// Starting in UI keeps world input zeroed until a state or context is set.
        /// </summary>
        public InputContext Context { get; private set; } = InputContext.UI;

        public Vector2 Move { get; private set; }
        public Vector2 Look { get; private set; }
        public bool InteractHeld { get; private set; }
        public bool SprintHeld { get; private set; }
        /// <summary>
        /// True only in the Update where E went down while exploring.
        /// </summary>
        public bool InteractPressedThisFrame { get; private set; }

        /// <summary>Нажатие Esc в этом кадре.</summary>
        public bool CancelPressedThisFrame { get; private set; }

        public event Action<InputContext> OnContextChanged;

        public event Action OnInteractPressed;
        public event Action OnCancelPressed;

        private void Awake() { Instance = this; }

        private void Update()
        {
            // Combat counts as non-exploring here, so in Combat the world values are zero just as
            // in UI.
            bool exploring = Context == InputContext.Exploration;

            // В UI-режиме ввод мира зануляется: панели не мешают персонажу.
            Move = exploring ? InputFacade.Move : Vector2.zero;
            Look = exploring ? InputFacade.Look : Vector2.zero;
            InteractHeld = exploring && InputFacade.InteractHeld;
            SprintHeld = exploring && InputFacade.SprintHeld;

            // Cleared every frame before the checks, so last frame's press never lingers.
            InteractPressedThisFrame = false;
            CancelPressedThisFrame = false;

            if (exploring && InputFacade.InteractDown)
            {
                InteractPressedThisFrame = true;
                OnInteractPressed?.Invoke();
            }
            // Not gated by context, so Esc raises OnCancelPressed in UI and Combat too.
            if (InputFacade.CancelDown)
            {
                CancelPressedThisFrame = true;
                OnCancelPressed?.Invoke();
            }
        }

        public void SetContext(InputContext context)
        {
            // Setting the same context returns early, with no event and no clearing of held
            // values.
            if (context == Context) return;
            Context = context;
            Move = Vector2.zero;
            Look = Vector2.zero;
            InteractHeld = false;
            SprintHeld = false;
            // Raised after Context is assigned, so handlers that read Context see the new value.
            OnContextChanged?.Invoke(context);
        }

        /// <summary>
        /// Состояние игры → контекст ввода. Exploration, Digging и Choice — контекст исследования,
        /// Combat — боевой, всё остальное — интерфейс.
        /// </summary>
        public void SetContextForState(GameState state)
        {
            switch (state)
            {
                case GameState.Exploration:
                case GameState.Digging:
                case GameState.Choice:
                    SetContext(InputContext.Exploration);
                    break;
                case GameState.Combat:
                    SetContext(InputContext.Combat);
                    break;
                default:
                    SetContext(InputContext.UI);
                    break;
            }
        }
    }
}
