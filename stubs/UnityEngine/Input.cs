// Stand-in for the Unity engine API (legacy input): keys, mouse and scroll as the host sets them through EngineHost
// (Loop.cs); "down" and "up" hold for the one frame in which the state changed. No touches; no cursor drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Input turns the key set that the host fills into per-frame state: BeginFrame compares that
    /// set with the previous frame's set, so a key pressed and released between two frames reports
    /// neither down nor up. Scroll adds up until the next frame begins.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum CursorMode { Auto, ForceSoftware }
    /// <summary>There is no pointer to draw: setting its shape does nothing.</summary>
    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> heldNext = new HashSet<KeyCode>();
        internal static Vector2 mouseNext, scrollNext;
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Vector3 mouse;
        static Vector2 scroll;

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in heldNext) if (!held.Contains(k)) down.Add(k);
            foreach (var k in held) if (!heldNext.Contains(k)) up.Add(k);
            held.Clear(); held.UnionWith(heldNext);
            mouse = new Vector3(mouseNext.x, mouseNext.y, 0f);
            scroll = scrollNext; scrollNext = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static bool anyKeyDown => down.Count > 0;
        public static Vector3 mousePosition => mouse;
        public static Vector2 mouseScrollDelta => scroll;
        /// <summary>
        /// Always zero, even on touch hardware, unlike Unity.
        /// </summary>
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
    }
}
