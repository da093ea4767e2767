// Stand-in for Unity: the legacy Input and the Input System, both reading one key state that the host sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftArrow, RightArrow, UpArrow, DownArrow, Space, Return, Escape, Tab, Backspace,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    /// <summary>The keys and the mouse as the host set them for this frame.</summary>
    internal static class InputState
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static Vector2 MouseDelta;
        internal static float Scroll;

        internal static void Press(KeyCode key)
        {
            if (Held.Add(key)) Down.Add(key);
        }

        /// <summary>After a frame: key-down edges and one-frame mouse input are spent.</summary>
        internal static void EndFrame()
        {
            Down.Clear();
            MouseDelta = Vector2.zero;
            Scroll = 0;
        }

        internal static void Reset()
        {
            Held.Clear();
            EndFrame();
        }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => InputState.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.Down.Contains(key);

        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return InputState.MouseDelta.x;
                case "Mouse Y": return InputState.MouseDelta.y;
                default: throw new ArgumentException($"Input Axis {axis} is not setup.");
            }
        }

        /// <summary>
        /// Returns the raw value in this stub, so keys jump straight to -1, 0 or 1, unlike Unity,
        /// which smooths keyboard axes over time.
        /// </summary>
        public static float GetAxis(string axis) => GetAxisRaw(axis);

        static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftArrow, RightArrow, UpArrow, DownArrow, Space, Enter, Escape, Tab, Backspace,
        LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt
    }

    public sealed class KeyControl
    {
        readonly KeyCode _code;
        internal KeyControl(KeyCode code) { _code = code; }
        public bool isPressed => InputState.Held.Contains(_code);
        public bool wasPressedThisFrame => InputState.Down.Contains(_code);
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                string name = key.ToString();
                if (name.StartsWith("Digit")) name = "Alpha" + name.Substring(5);
                else if (key == Key.Enter) name = "Return";
                else if (key == Key.LeftCtrl) name = "LeftControl";
                else if (key == Key.RightCtrl) name = "RightControl";
                return new KeyControl((KeyCode)Enum.Parse(typeof(KeyCode), name));
            }
        }
    }

    public sealed class Vector2Control
    {
        /// <summary>
        /// The x part is always 0 in this stub, unlike the Input System, where it carries
        /// horizontal scroll.
        /// </summary>
        public Vector2 ReadValue() => new Vector2(0, InputState.Scroll);
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control scroll { get; } = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// An empty component in this stub, while the Input System's module turns input into UI events.
    /// </summary>
    public class InputSystemUIInputModule : Behaviour { }
}
