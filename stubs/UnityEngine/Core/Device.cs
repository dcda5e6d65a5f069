// Stand-in for the Unity engine: Screen, SystemInfo, QualitySettings and the old Input class (it reads the stand-in keyboard and mouse of UnityEngine.InputSystem).
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;
        public static int width => s_Width;
        public static int height => s_Height;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Rect safeArea => new Rect(0, 0, s_Width, s_Height);
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };
        /// <summary>
        /// This stub returns a fixed list of two modes, whatever the display, unlike Unity, which
        /// lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        /// <summary>
        /// The new size takes effect at once in this stub, while Unity applies a resolution change
        /// only when the current frame finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { s_Width = width; s_Height = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { s_Width = width; s_Height = height; fullScreenMode = fullscreenMode; }
        /// <summary>
        /// preferredRefreshRate is ignored in this stub, and currentResolution always reports 60.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = System.Security.Cryptography.SHA1.Create();
                // The identifier here is the lowercase hex SHA-1 of the machine name and user
                // name, so it changes when either name changes.
                var h = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
            }
        }
        /// <summary>
        /// This stub gives the process architecture name, unlike Unity, which describes the
        /// processor itself.
        /// </summary>
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>The old input manager over the stand-in keyboard and mouse: a key pressed or released through them is seen from the next frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => false;
        public static bool anyKey { get { foreach (var _ in InputSystem.InputSystem.PressedButtons()) return true; return false; } }
        public static bool anyKeyDown { get { foreach (var c in InputSystem.InputSystem.PressedButtons()) if (c.wasPressedThisFrame) return true; return false; } }
        public static string inputString => "";
        public static bool GetKey(KeyCode key) => Button(key)?.isPressed == true;
        /// <summary>
        /// Name-based key, button and axis queries always give false or zero in this stub, unlike
        /// Unity, which looks the names up in the input manager.
        /// </summary>
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => Button(key)?.wasPressedThisFrame == true;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => Button(key)?.wasReleasedThisFrame == true;
        public static bool GetKeyUp(string name) => false;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static void ResetInputAxes() { }

        /// <summary>The device button of a key code: the keyboard key of the same name (Alpha1 is Digit1, Return is Enter...), Mouse0-2 the mouse buttons.</summary>
        static InputSystem.Controls.ButtonControl Button(KeyCode key)
        {
            var mouse = InputSystem.Mouse.current;
            switch (key)
            {
                case KeyCode.Mouse0: return mouse.leftButton;
                case KeyCode.Mouse1: return mouse.rightButton;
                case KeyCode.Mouse2: return mouse.middleButton;
            }
            var name = key.ToString();
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) name = "Digit" + (key - KeyCode.Alpha0);
            else if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) name = "Numpad" + (key - KeyCode.Keypad0);
            else if (name.StartsWith("Keypad")) name = "Numpad" + name.Substring(6);
            else name = name.Replace("Control", "Ctrl").Replace("Command", "Meta").Replace("Windows", "Meta") switch
            {
                "Return" => "Enter", "BackQuote" => "Backquote", "Numlock" => "NumLock", "Print" => "PrintScreen", "Menu" => "ContextMenu", var n => n,
            };
            return Enum.TryParse(name, out InputSystem.Key k) ? InputSystem.Keyboard.current[k] : null;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36,
        Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62,
        Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod = 266, KeypadDivide = 267,
        KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
