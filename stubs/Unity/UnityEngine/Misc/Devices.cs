// Stand-in for UnityEngine's devices: Screen, Resolution, Display, Cursor, QualitySettings, SystemInfo, GUIUtility's clipboard, and Input (nothing pressed unless a test presses it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    /// <summary>The game window: its size and mode are what was last set (at first, the main display's size, windowed full screen).</summary>
    public static class Screen
    {
        static int currentWidth = Display.MainWidth, currentHeight = Display.MainHeight;

        public static int width { get { return currentWidth; } }
        public static int height { get { return currentHeight; } }
        public static bool fullScreen { get { return fullScreenMode != FullScreenMode.Windowed; } set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; } }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The common sizes that fit on the main display, smallest first, each at 60 Hz.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                int[][] sizes = { new[] { 800, 600 }, new[] { 1024, 768 }, new[] { 1280, 720 }, new[] { 1280, 1024 }, new[] { 1366, 768 }, new[] { 1600, 900 }, new[] { 1920, 1080 }, new[] { 2560, 1440 }, new[] { 3840, 2160 } };
                var list = sizes.Where(s => s[0] <= Display.MainWidth && s[1] <= Display.MainHeight).Select(s => new Resolution { width = s[0], height = s[1], refreshRate = 60 }).ToList();
                if (!list.Any(r => r.width == Display.MainWidth && r.height == Display.MainHeight))
                    list.Add(new Resolution { width = Display.MainWidth, height = Display.MainHeight, refreshRate = 60 });
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed); }
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            currentWidth = Math.Max(1, width);
            currentHeight = Math.Max(1, height);
            fullScreenMode = mode;
        }
    }

    /// <summary>The monitors: one main display of 1920x1080, side by side as Display.Connect adds more (stand-in only).</summary>
    public sealed class Display
    {
        internal const int MainWidth = 1920, MainHeight = 1080;
        static readonly List<Display> all = new List<Display> { new Display(MainWidth, MainHeight) };

        Display(int w, int h) { systemWidth = w; systemHeight = h; renderingWidth = w; renderingHeight = h; }

        public static Display[] displays { get { return all.ToArray(); } }
        public static Display main { get { return all[0]; } }
        /// <summary>Stand-in only: plugs in another monitor of the given size, to the right of the others.</summary>
        public static Display Connect(int width, int height) { var d = new Display(width, height); all.Add(d); return d; }
        /// <summary>Back to the main display alone.</summary>
        internal static void Clear() { all.RemoveRange(1, all.Count - 1); }

        public int systemWidth { get; private set; }
        public int systemHeight { get; private set; }
        public int renderingWidth { get; private set; }
        public int renderingHeight { get; private set; }
        public bool active { get; private set; }

        public void Activate() { active = true; }
        public void Activate(int width, int height, int refreshRate) { active = true; SetRenderingResolution(width, height); }
        public void SetRenderingResolution(int w, int h) { renderingWidth = w; renderingHeight = h; }

        /// <summary>A desktop position as (x, y) on the display under it and that display's number as z; the displays lie side by side from the main one rightwards.</summary>
        public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates)
        {
            float x = inputMouseCoordinates.x;
            for (int i = 0; i < all.Count; i++)
            {
                if (x < all[i].systemWidth || i == all.Count - 1) return new Vector3(x, inputMouseCoordinates.y, i);
                x -= all[i].systemWidth;
            }
            return inputMouseCoordinates;
        }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        /// <summary>Stand-in only: the cursor image last set (null is the system arrow) and its hotspot.</summary>
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SystemInfo
    {
        /// <summary>Stable for this machine: a SHA-1 of its name, in hex.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));
            }
        }
    }

    public class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>An input event of the immediate-mode GUI; there is no GUI pass here, so there is never a current one.</summary>
    public sealed class Event
    {
        public static Event current { get { return null; } }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Keyboard, mouse and touch. Nothing is pressed until a test calls the Set… methods (stand-in only).
    /// A key or button is "Down"/"Up" from the Set call that changed it until ResetFrame, which the frame loop calls at the end of each frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            else if (!pressed && held.Remove(key)) up.Add(key);
        }
        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        /// <summary>The scroll of this frame, until ResetFrame.</summary>
        public static void SetScroll(Vector2 delta) { mouseScrollDelta = delta; }
        public static void SetTouches(params Touch[] touches) { touchList = (Touch[])(touches ?? new Touch[0]).Clone(); }
        /// <summary>Ends the frame: no key is Down or Up any more and the scroll is spent.</summary>
        public static void ResetFrame() { down.Clear(); up.Clear(); mouseScrollDelta = Vector2.zero; }
        /// <summary>Nothing held, the mouse at the origin, no touches: the devices as a fresh process finds them.</summary>
        internal static void Clear() { ResetFrame(); held.Clear(); mousePosition = Vector3.zero; touchList = new Touch[0]; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return held.Count > 0; } }

        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
    }

    /// <summary>Keys and mouse buttons, numbered as Unity numbers them (saved hotkeys store these numbers): characters by their ASCII code, other keys from 256.</summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightMeta = 309, RightCommand = 309, RightApple = 309, LeftMeta = 310, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
