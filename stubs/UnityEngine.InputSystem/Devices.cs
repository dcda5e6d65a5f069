// Stand-in for the Unity Input System: controls and devices. A keyboard and a mouse are present; a caller presses and releases their buttons
// as the device would (ButtonControl.Press/Release, Keyboard.Press/Release), and the next frame's input update applies it; no gamepad is connected.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputDevice m_Device;
        public string name { get; internal set; }
        /// <summary>
        /// Always the control's name in this stub; in Unity the display name comes from the layout
        /// or the keyboard, so the mouse's leftButton reads "Left Button" there.
        /// </summary>
        public string displayName => name;
        public string layout { get; internal set; }
        public InputDevice device => m_Device;
        public string path => m_Device == null || m_Device == this ? "/" + name : $"/{m_Device.name}/{name}";
        public abstract object ReadValueAsObject();
        public override string ToString() => $"{layout}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;
        public TValue ReadValue() => m_Value;
        public override object ReadValueAsObject() => m_Value;
    }

    public class InputDevice : InputControl
    {
        /// <summary>
        /// Always true in this stub, even for a device made with new and never added; in Unity it
        /// is true only while the device is among InputSystem.devices.
        /// </summary>
        public bool added => true;
        public InputDevice(string layout) { name = layout; this.layout = layout; m_Device = this; }
        public override object ReadValueAsObject() => null;

        /// <summary>True for "&lt;Layout&gt;" paths naming this device's layout or one it derives from.</summary>
        internal bool MatchesPath(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath)) return false;
            var want = devicePath.Trim().TrimStart('<').Split('>')[0];
            for (var t = GetType(); t != typeof(InputControl) && t != null; t = t.BaseType)
                if (string.Equals(t.Name, want, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; } = new Keyboard();
        public Keyboard() : base("Keyboard") { }
        public KeyControl this[Key key]
        {
            get
            {
                // Key names are the enum name with its first letter lower-cased, so Digit1 gives
                // "digit1", where Unity names that key "1" and binds it as "<Keyboard>/1".
                if (!m_Keys.TryGetValue(key, out var k)) m_Keys[key] = k = new KeyControl { keyCode = key, name = char.ToLowerInvariant(key.ToString()[0]) + key.ToString().Substring(1), layout = "Key", m_Device = this };
                return k;
            }
        }
        public void Press(Key key) => this[key].Press();
        public void Release(Key key) => this[key].Release();

        /// <summary>The key a control name stands for, and the synthetic "ctrl", "shift", "alt" and "anyKey" controls.</summary>
        internal bool Names(string control, KeyControl key)
        {
            if (string.Equals(control, key.name, StringComparison.OrdinalIgnoreCase)) return true;
            switch (control.ToLowerInvariant())
            {
                case "ctrl": return key.keyCode == Key.LeftCtrl || key.keyCode == Key.RightCtrl;
                case "shift": return key.keyCode == Key.LeftShift || key.keyCode == Key.RightShift;
                case "alt": return key.keyCode == Key.LeftAlt || key.keyCode == Key.RightAlt;
                case "anykey": return true;
                default: return false;
            }
        }
        internal IEnumerable<KeyControl> PressedKeys() { foreach (var k in m_Keys.Values) if (k.isPressed) yield return k; }
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        /// <summary>
        /// This is the left Ctrl key in this stub, and shiftKey and altKey below are likewise the
        /// left keys; in Unity these are synthetic buttons that either key of the pair presses.
        /// </summary>
        public KeyControl ctrlKey => this[Key.LeftCtrl];
        public KeyControl shiftKey => this[Key.LeftShift];
        public KeyControl altKey => this[Key.LeftAlt];
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Pointer(string layout) : base(layout)
        {
            position = new Vector2Control { name = "position", layout = "Vector2", m_Device = this };
            delta = new Vector2Control { name = "delta", layout = "Vector2", m_Device = this };
        }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }
        public Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl { name = "leftButton", layout = "Button", m_Device = this };
            rightButton = new ButtonControl { name = "rightButton", layout = "Button", m_Device = this };
            middleButton = new ButtonControl { name = "middleButton", layout = "Button", m_Device = this };
            scroll = new Vector2Control { name = "scroll", layout = "Vector2", m_Device = this };
        }
        /// <summary>Stand-in for the device: the pointer moves to the screen position.</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.m_Value = position;
    }

    public class Gamepad : InputDevice
    {
        /// <summary>
        /// Always null in this stub, even after AddDevice adds a gamepad; in Unity it is the
        /// gamepad last added or used.
        /// </summary>
        public static Gamepad current => null;
        public ButtonControl buttonSouth { get; }
        public Gamepad() : this("Gamepad") { }
        protected Gamepad(string layout) : base(layout)
        {
            buttonSouth = new ButtonControl { name = "buttonSouth", layout = "Button", m_Device = this };
        }
    }

    /// <summary>An Xbox pad (the Xbox control scheme's device).</summary>
    public class XInputController : Gamepad
    {
        public XInputController() : base("XInputController") { }
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice> { Keyboard.current, Mouse.current };
        public static IReadOnlyList<InputDevice> devices => s_Devices;

        /// <summary>Stand-in for plugging a device in: it joins the devices.</summary>
        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            s_Devices.Add(device);
            return device;
        }

        static readonly List<(ButtonControl control, bool pressed)> s_Queue = new List<(ButtonControl, bool)>();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> s_Rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

        internal static void Queue(ButtonControl control, bool pressed) => s_Queue.Add((control, pressed));

        /// <summary>The input update at the start of a frame: the queued presses and releases reach the controls, a running
        /// interactive rebind takes the pressed control, and the enabled actions bound to it start, perform (with the value of
        /// their pressed controls) or cancel.</summary>
        internal static void Update()
        {
            var events = s_Queue.ToArray();
            s_Queue.Clear();
            foreach (var (control, pressed) in events)
            {
                if (control.isPressed == pressed) continue;
                control.m_Value = pressed ? 1f : 0f;
                if (pressed) control.m_PressFrame = Time.frameCount; else control.m_ReleaseFrame = Time.frameCount;
                if (pressed)
                    foreach (var op in s_Rebinds.ToArray()) op.Complete(control.bindingPath);
                if (pressed) Users.InputUser.NotifyIfUnpaired(control);
                foreach (var action in s_EnabledActions.ToArray())
                {
                    if (!action.IsBoundTo(control)) continue;
                    var value = action.ValueOfBoundControls();
                    if (value != null) action.Trigger(value);
                    else action.Release();
                }
            }
        }

        /// <summary>True when the binding path ("&lt;Keyboard&gt;/t", "&lt;Mouse&gt;/leftButton") names the control.</summary>
        internal static bool PathNames(string path, ButtonControl control)
        {
            if (string.IsNullOrEmpty(path)) return false;
            int slash = path.IndexOf('/', 1);
            if (slash < 0 || !control.device.MatchesPath(path.Substring(0, slash).Trim('/'))) return false;
            var name = path.Substring(slash + 1);
            return control is KeyControl key && control.device is Keyboard k ? k.Names(name, key) : string.Equals(name, control.name, StringComparison.OrdinalIgnoreCase);
        }

        internal static IEnumerable<ButtonControl> PressedButtons()
        {
            foreach (var c in Keyboard.current.PressedKeys()) yield return c;
            // Only the current keyboard and mouse are scanned, so in this stub buttons on an added
            // gamepad never drive actions.
            foreach (var c in new[] { Mouse.current.leftButton, Mouse.current.rightButton, Mouse.current.middleButton }) if (c.isPressed) yield return c;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        internal int m_PressFrame = -1, m_ReleaseFrame = -1;
        public bool isPressed => m_Value >= 0.5f;
        public bool wasPressedThisFrame => m_PressFrame == Time.frameCount;
        public bool wasReleasedThisFrame => m_ReleaseFrame == Time.frameCount;
        /// <summary>The path a rebind to this control gives: "&lt;Keyboard&gt;/t".</summary>
        internal string bindingPath => $"<{device.layout}>/{name}";

        /// <summary>Stand-in for the device: the button goes down; the next frame's input update applies it.</summary>
        public void Press() => InputSystem.Queue(this, true);
        /// <summary>Stand-in for the device: the button comes up; the next frame's input update applies it.</summary>
        public void Release() => InputSystem.Queue(this, false);
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2> { }
}

namespace UnityEngine.InputSystem.UI
{
    internal static class InputSystemUIModule { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct InputEventPtr
    {
        public bool valid => false;
    }
}
