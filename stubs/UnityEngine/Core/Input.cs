// Stand-in for UnityEngine.Input: keys, named buttons, axes and the mouse, whose state is held by the
// stand-in and set by the host or a test through StandIn.Keys, StandIn.Buttons, StandIn.Mouse and StandIn.Axes.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKey(KeyCode key) { return InputState.Keys.Held(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return InputState.Keys.Down(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return InputState.Keys.Up(key.ToString()); }
        public static bool GetKey(string name) { return InputState.Keys.Held(KeyName(name)); }
        public static bool GetKeyDown(string name) { return InputState.Keys.Down(KeyName(name)); }
        public static bool GetKeyUp(string name) { return InputState.Keys.Up(KeyName(name)); }
        public static bool GetButton(string buttonName) { return InputState.Buttons.Held(buttonName); }
        public static bool GetButtonDown(string buttonName) { return InputState.Buttons.Down(buttonName); }
        public static bool GetButtonUp(string buttonName) { return InputState.Buttons.Up(buttonName); }
        public static bool GetMouseButton(int button) { return InputState.Keys.Held(MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return InputState.Keys.Down(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return InputState.Keys.Up(MouseKey(button)); }
        public static float GetAxis(string axisName) { return InputState.Axis(axisName); }
        /// <summary>
        /// GetAxisRaw and GetAxis return the same value in this stub, while Unity's GetAxis smooths
        /// keyboard and joystick axes toward their target over several frames.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return InputState.Axis(axisName); }
        public static Vector3 mousePosition { get { return InputState.mousePosition; } }
        public static Vector2 mouseScrollDelta { get { return new Vector2(0f, InputState.Axis("Mouse ScrollWheel")); } }
        public static bool anyKey { get { return InputState.Keys.AnyHeld() || InputState.Buttons.AnyHeld(); } }
        public static bool anyKeyDown { get { return InputState.Keys.AnyDown() || InputState.Buttons.AnyDown(); } }
        public static string inputString { get { return InputState.typed; } }

        private static string MouseKey(int button)
        {
            return "Mouse" + button;
        }

        /// <summary>Unity's key names ("a", "space", "left shift") as KeyCode names.</summary>
        private static string KeyName(string name)
        {
            foreach (string code in Enum.GetNames(typeof(KeyCode)))
            {
                if (string.Equals(code, name.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                {
                    return code;
                }
            }
            // A name that matches no KeyCode is passed on unchanged here, unlike Unity, which
            // throws an ArgumentException for an unknown key name.
            return name;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, LeftCommand = 310, LeftWindows = 311, RightCommand = 309, RightWindows = 312,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
        JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337
    }
}
