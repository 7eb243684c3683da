// Stand-in for Unity's Input System (UnityEngine.InputSystem): a keyboard and a mouse whose key and button
// states the host sets between frames; a press or release counts for the next frame only.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        // The host's side: the player presses or lets go of the button.
        public void Press()
        {
            if (isPressed) return;
            isPressed = wasPressedThisFrame = true;
        }

        public void Release()
        {
            if (!isPressed) return;
            isPressed = false;
            wasReleasedThisFrame = true;
        }

        internal void EndFrame() => wasPressedThisFrame = wasReleasedThisFrame = false;
    }

    public sealed class KeyControl : ButtonControl { }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, Backspace,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public sealed class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> keys = new();
        /// <summary>
        /// Always present here, as is Mouse.current; in the Input System, Keyboard.current and
        /// Mouse.current are null when no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new();

        public KeyControl this[Key key] => keys.TryGetValue(key, out KeyControl k) ? k : keys[key] = new KeyControl();
        public KeyControl f6Key => this[Key.F6];
        public KeyControl f7Key => this[Key.F7];

        internal void EndFrame()
        {
            foreach (KeyControl k in keys.Values) k.EndFrame();
        }
    }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new();
        public ButtonControl leftButton { get; } = new();
        public ButtonControl rightButton { get; } = new();
        public ButtonControl middleButton { get; } = new();

        internal void EndFrame()
        {
            leftButton.EndFrame();
            rightButton.EndFrame();
            middleButton.EndFrame();
        }
    }
}
