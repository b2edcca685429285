// Stand-in for the Unity engine (not the engine): keys, mouse buttons, mouse position and wheel, as the host
// sets them. Down and Up hold for exactly the frame after the change.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queuedDown = new HashSet<KeyCode>(), queuedUp = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        static readonly bool[] queuedMouseDown = new bool[3], queuedMouseUp = new bool[3];
        static Vector2 queuedScroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKey => held.Count > 0 || mouseHeld[0] || mouseHeld[1] || mouseHeld[2];
        public static bool anyKeyDown => down.Count > 0 || mouseDown[0] || mouseDown[1] || mouseDown[2];
        /// <summary>
        /// Always true in this stub, whatever the host does, while Unity reports whether a mouse
        /// device is actually present.
        /// </summary>
        public static bool mousePresent => true;

        public static bool GetKey(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? mouseHeld[key - KeyCode.Mouse0] : held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? mouseDown[key - KeyCode.Mouse0] : down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? mouseUp[key - KeyCode.Mouse0] : up.Contains(key);
        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mouseDown[button];
        public static bool GetMouseButtonUp(int button) => mouseUp[button];

        // ---- host API: each change shows in the next frame ----
        public static void PressKey(KeyCode key) { if (held.Add(key)) queuedDown.Add(key); }
        public static void ReleaseKey(KeyCode key) { if (held.Remove(key)) queuedUp.Add(key); }
        public static void PressMouse(int button) { if (!mouseHeld[button]) { mouseHeld[button] = true; queuedMouseDown[button] = true; } }
        public static void ReleaseMouse(int button) { if (mouseHeld[button]) { mouseHeld[button] = false; queuedMouseUp[button] = true; } }
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void Scroll(float delta) => queuedScroll += new Vector2(0f, delta);

        internal static void BeginFrame()
        {
            down.UnionWith(queuedDown); up.UnionWith(queuedUp); queuedDown.Clear(); queuedUp.Clear();
            for (int i = 0; i < 3; i++)
            {
                mouseDown[i] = queuedMouseDown[i]; mouseUp[i] = queuedMouseUp[i];
                queuedMouseDown[i] = queuedMouseUp[i] = false;
            }
            mouseScrollDelta = queuedScroll; queuedScroll = Vector2.zero;
        }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 3; i++) mouseDown[i] = mouseUp[i] = false;
            mouseScrollDelta = Vector2.zero;
        }
        internal static void ResetState()
        {
            held.Clear(); queuedDown.Clear(); queuedUp.Clear(); EndFrame(); queuedScroll = Vector2.zero;
            for (int i = 0; i < 3; i++) mouseHeld[i] = queuedMouseDown[i] = queuedMouseUp[i] = false;
            mousePosition = Vector3.zero;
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
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }
}
