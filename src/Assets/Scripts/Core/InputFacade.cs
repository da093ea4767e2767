/*
 * Thin static wrapper over Unity's legacy Input Manager that names the axes and keys the game
 * reads. Every member except Move queries Input on each access, and Move caches its result per
 * frame.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>Фасад чтения ввода через Input Manager.</summary>
    public static class InputFacade
    {
        public static Vector2 Move
        {
            get
            {
                // A second read in the same frame returns the cached vector; the initial -1 cannot
                // match a frame count, so the first read always computes.
                if (_cachedMoveFrame == Time.frameCount) return _cachedMove;
                Vector2 v = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
                // Diagonals are clamped to length 1: raw (1, 1) has sqrMagnitude 2 and becomes
                // about (0.707, 0.707), while shorter vectors pass unchanged.
                _cachedMove = v.sqrMagnitude > 1f ? v.normalized : v;
                _cachedMoveFrame = Time.frameCount;
                return _cachedMove;
            }
        }

        /// <summary>
        /// Uses GetAxis rather than GetAxisRaw and is not cached, unlike Move.
        /// </summary>
        public static Vector2 Look => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        public static bool InteractDown => Input.GetKeyDown(KeyCode.E);
        public static bool InteractHeld => Input.GetKey(KeyCode.E);
        public static bool CancelDown => Input.GetKeyDown(KeyCode.Escape);
        public static bool TabDown => Input.GetKeyDown(KeyCode.Tab);
        public static bool SprintHeld => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        public static bool Digit1Down => Input.GetKeyDown(KeyCode.Alpha1);
        public static bool Digit2Down => Input.GetKeyDown(KeyCode.Alpha2);

        /// <summary>"Подтвердить": Enter/Space.</summary>
        public static bool AnyConfirmDown => Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space);

        /// <summary>Есть ли ввод: всегда true.</summary>
        public static bool HasAnyInput => true;

        private static int _cachedMoveFrame = -1;
        private static Vector2 _cachedMove;
    }
}
