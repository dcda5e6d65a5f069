/*
 * Builds the game's input actions at run time from a compact table instead of a stored asset.
 * BuildJson expands actionTable into Input System JSON with four action maps and three control
 * schemes, the constructor loads it into an InputActionAsset, and four struct wrappers then look
 * up each map and action by name once, giving typed properties. The interface members only forward
 * to that asset, and Dispose disables and destroys it, so the wrapper owns the asset for its whole
 * life.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// 游戏的输入动作表（按 Input System 生成类的形式）：StaticBind 为全局按键，StaticUIBind 为手柄界面导航，
/// UI 为鼠标；方案有 KeyboardMouse、Xbox、PlayStation，玩家改键以覆盖（override）的形式保存
/// </summary>
public class PlayerInputControl : IInputActionCollection2, IDisposable
{
    /// <summary>
    /// Binding group for rows marked K; it must equal the KeyboardMouse scheme's bindingGroup so
    /// those bindings belong to that scheme.
    /// </summary>
    private const string KeyboardMouse = "KeyboardMouse";
    /// <summary>
    /// Rows marked G join both gamepad schemes, since Input System separates binding groups with
    /// semicolons.
    /// </summary>
    private const string Gamepad = "Xbox;PlayStation";

    // 动作表：map, action, type, 绑定（"方案|路径"，多个以空格分隔；组合键为"方案|组合|部件=路径|..."）
    private static readonly string[][] actionTable =
    {
        new[] { "StaticBind", "Back", "Button", "K|<Keyboard>/escape G|<Gamepad>/buttonEast" },
        new[] { "StaticBind", "Control", "Button", "K|<Keyboard>/ctrl" },
        new[] { "StaticBind", "Shift", "Button", "K|<Keyboard>/shift" },
        new[] { "StaticBind", "Move", "Value", "K|2DVector|up=<Keyboard>/w|down=<Keyboard>/s|left=<Keyboard>/a|right=<Keyboard>/d" },
        new[] { "StaticBind", "SwitchTimeMode", "Button", "K|<Keyboard>/space" },
        new[] { "StaticBind", "TimeSpeed1", "Button", "K|<Keyboard>/digit1" },
        new[] { "StaticBind", "TimeSpeed2", "Button", "K|<Keyboard>/digit2" },
        new[] { "StaticBind", "TimeSpeed4", "Button", "K|<Keyboard>/digit3" },
        new[] { "StaticBind", "TimeSpeed5", "Button", "K|<Keyboard>/digit4" },
        new[] { "DynamicBind", "ChangeWall", "Button", "K|<Keyboard>/tab" },
        new[] { "DynamicBind", "OpenBag", "Button", "K|<Keyboard>/b" },
        new[] { "DynamicBind", "Interact", "Button", "K|<Keyboard>/f" },
        new[] { "DynamicBind", "RemoveObject", "Button", "K|<Keyboard>/delete" },
        new[] { "DynamicBind", "RotateViewLeft", "Button", "K|<Keyboard>/q" },
        new[] { "DynamicBind", "RotateViewRight", "Button", "K|<Keyboard>/e" },
        new[] { "DynamicBind", "RotateObjectLeft", "Button", "K|<Keyboard>/z" },
        new[] { "DynamicBind", "RotateObjectRight", "Button", "K|<Keyboard>/x" },
        new[] { "DynamicBind", "FloorDown", "Button", "K|<Keyboard>/pageDown" },
        new[] { "DynamicBind", "FloorUp", "Button", "K|<Keyboard>/pageUp" },
        new[] { "StaticUIBind", "Confirm", "Button", "K|<Keyboard>/enter G|<Gamepad>/buttonSouth" },
        new[] { "StaticUIBind", "Cancel", "Button", "K|<Keyboard>/escape G|<Gamepad>/buttonEast" },
        new[] { "StaticUIBind", "Special1", "Button", "G|<Gamepad>/buttonWest" },
        new[] { "StaticUIBind", "Special2", "Button", "G|<Gamepad>/buttonNorth" },
        new[] { "StaticUIBind", "Select", "Button", "G|<Gamepad>/select" },
        new[] { "StaticUIBind", "Start", "Button", "G|<Gamepad>/start" },
        new[] { "StaticUIBind", "LeftStickPress", "Button", "G|<Gamepad>/leftStickPress" },
        new[] { "StaticUIBind", "RightStickPress", "Button", "G|<Gamepad>/rightStickPress" },
        new[] { "StaticUIBind", "LeftShoulder", "Button", "G|<Gamepad>/leftShoulder" },
        new[] { "StaticUIBind", "RightShoulder", "Button", "G|<Gamepad>/rightShoulder" },
        new[] { "StaticUIBind", "LeftTrigger", "Button", "G|<Gamepad>/leftTrigger" },
        new[] { "StaticUIBind", "RightTrigger", "Button", "G|<Gamepad>/rightTrigger" },
        new[] { "StaticUIBind", "D_Up", "Button", "G|<Gamepad>/dpad/up" },
        new[] { "StaticUIBind", "D_Down", "Button", "G|<Gamepad>/dpad/down" },
        new[] { "StaticUIBind", "D_Left", "Button", "G|<Gamepad>/dpad/left" },
        new[] { "StaticUIBind", "D_Right", "Button", "G|<Gamepad>/dpad/right" },
        new[] { "StaticUIBind", "LS_Up", "Button", "G|<Gamepad>/leftStick/up" },
        new[] { "StaticUIBind", "LS_Down", "Button", "G|<Gamepad>/leftStick/down" },
        new[] { "StaticUIBind", "LS_Left", "Button", "G|<Gamepad>/leftStick/left" },
        new[] { "StaticUIBind", "LS_Right", "Button", "G|<Gamepad>/leftStick/right" },
        new[] { "StaticUIBind", "RS_Up", "Button", "G|<Gamepad>/rightStick/up" },
        new[] { "StaticUIBind", "RS_Down", "Button", "G|<Gamepad>/rightStick/down" },
        new[] { "StaticUIBind", "RS_Left", "Button", "G|<Gamepad>/rightStick/left" },
        new[] { "StaticUIBind", "RS_Right", "Button", "G|<Gamepad>/rightStick/right" },
        new[] { "StaticUIBind", "LeftNavigate", "Value", "G|<Gamepad>/leftStick G|<Gamepad>/dpad" },
        new[] { "StaticUIBind", "DPadNavigate", "Value", "G|<Gamepad>/dpad" },
        new[] { "StaticUIBind", "LeftStickNavigate", "Value", "G|<Gamepad>/leftStick" },
        new[] { "StaticUIBind", "RightStickNavigate", "Value", "G|<Gamepad>/rightStick" },
        new[] { "UI", "Click", "Button", "K|<Mouse>/leftButton" },
        new[] { "UI", "RightClick", "Button", "K|<Mouse>/rightButton" },
        new[] { "UI", "MiddleClick", "Button", "K|<Mouse>/middleButton" },
        new[] { "UI", "Point", "Value", "K|<Mouse>/position" },
        new[] { "UI", "ScrollWheel", "Value", "K|<Mouse>/scroll" },
    };

    /// <summary>
    /// Each instance builds its own asset, so enabling, masks and overrides on one instance do not
    /// affect another.
    /// </summary>
    public InputActionAsset asset { get; }

    public PlayerInputControl()
    {
        // The asset must exist before the wrappers below, because their constructors read
        // wrapper.asset.
        asset = InputActionAsset.FromJson(BuildJson());
        asset.name = nameof(PlayerInputControl);
        // Each wrapper constructor throws if a map or action it names is missing, so renaming a
        // row in actionTable needs the same change in its struct.
        StaticBind = new StaticBindActions(this);
        DynamicBind = new DynamicBindActions(this);
        StaticUIBind = new StaticUIBindActions(this);
        UI = new UIActions(this);
    }

    private static string BuildJson()
    {
        // maps keeps maps in the order their names first appear, and mapsByName finds a map again,
        // so the rows of one map need not be next to each other.
        var maps = new JArray();
        var mapsByName = new Dictionary<string, JObject>();
        foreach (var row in actionTable)
        {
            if (!mapsByName.TryGetValue(row[0], out var map))
            {
                // A new map starts with empty actions and bindings arrays that this and later rows
                // append to.
                map = new JObject { ["name"] = row[0], ["actions"] = new JArray(), ["bindings"] = new JArray() };
                mapsByName[row[0]] = map;
                maps.Add(map);
            }

            ((JArray)map["actions"]).Add(new JObject { ["name"] = row[1], ["type"] = row[2] });
            // Bindings within a row are split on spaces, so a path cannot contain one; e.g. Back
            // gives two bindings, Escape for keyboard and buttonEast for gamepad.
            foreach (var binding in row[3].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = binding.Split('|');
                // Any prefix other than K is treated as gamepad.
                var groups = parts[0] == "K" ? KeyboardMouse : Gamepad;
                // More than two parts marks a composite: e.g. the Move row splits into K, 2DVector
                // and four name=path parts, giving one composite binding whose name and path are
                // 2DVector, followed by part bindings up, down, left and right for W, S, A and D.
                if (parts.Length > 2)
                {
                    ((JArray)map["bindings"]).Add(new JObject { ["action"] = row[1], ["name"] = parts[1], ["path"] = parts[1], ["isComposite"] = true });
                    // Only the parts carry the scheme groups; the composite entry itself gets
                    // none.
                    for (int i = 2; i < parts.Length; i++)
                    {
                        // Each part must have the form name=path.
                        var part = parts[i].Split('=');
                        ((JArray)map["bindings"]).Add(new JObject { ["action"] = row[1], ["name"] = part[0], ["path"] = part[1], ["groups"] = groups, ["isPartOfComposite"] = true });
                    }

                    // Skips the plain binding below, which would otherwise take the composite type
                    // as a path.
                    continue;
                }

                ((JArray)map["bindings"]).Add(new JObject
                {
                    ["action"] = row[1],
                    ["path"] = parts[1],
                    ["groups"] = groups,
                });
            }
        }

        // Scheme names match the group strings above: KeyboardMouse for K rows, Xbox and
        // PlayStation for G rows.
        var schemes = new JArray
        {
            Scheme(KeyboardMouse, "<Keyboard>", "<Mouse>"),
            Scheme("Xbox", "<XInputController>"),
            Scheme("PlayStation", "<DualShockGamepad>"),
        };
        // The JSON name matches the asset name the constructor sets.
        return new JObject { ["name"] = nameof(PlayerInputControl), ["maps"] = maps, ["controlSchemes"] = schemes }.ToString();
    }

    /// <summary>
    /// Every listed device is required and combined with AND, so KeyboardMouse needs both a
    /// keyboard and a mouse; bindingGroup equals the name, which is the string binding groups refer
    /// to.
    /// </summary>
    private static JObject Scheme(string name, params string[] devices)
    {
        var list = new JArray();
        foreach (var device in devices)
        {
            list.Add(new JObject { ["devicePath"] = device, ["isOptional"] = false, ["isOR"] = false });
        }

        return new JObject { ["name"] = name, ["bindingGroup"] = name, ["devices"] = list };
    }

    public void Dispose()
    {
        // Actions are disabled before the asset is destroyed; the wrapper structs still refer to
        // its actions afterwards, so the instance must not be used after Dispose.
        asset.Disable();
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// A mask set here applies to all four maps, e.g. masking by group KeyboardMouse ignores every
    /// gamepad binding.
    /// </summary>
    public InputBinding? bindingMask { get => asset.bindingMask; set => asset.bindingMask = value; }

    /// <summary>
    /// Restricting devices here narrows what all actions listen to; null lets them use any device.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices { get => asset.devices; set => asset.devices = value; }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public IEnumerable<InputBinding> bindings => asset.bindings;

    public bool Contains(InputAction action) => asset.Contains(action);

    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Enables every map at once; a wrapper's Get enables a single map.
    /// </summary>
    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    /// <summary>
    /// Accepts an action name or a "Map/Action" path; with throwIfNotFound false a missing name
    /// returns null.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);

    public int FindBinding(InputBinding bindingMask, out InputAction action) => asset.FindBinding(bindingMask, out action);

    /// <summary>
    /// 全局按键
    /// </summary>
    public struct StaticBindActions
    {
        /// <summary>
        /// Map and actions are resolved once here, so each property is a stored reference rather
        /// than a lookup per access.
        /// </summary>
        private readonly InputActionMap map;

        public StaticBindActions(PlayerInputControl wrapper)
        {
            map = wrapper.asset.FindActionMap("StaticBind", true);
            Back = map.FindAction("Back", true);
            Control = map.FindAction("Control", true);
            Shift = map.FindAction("Shift", true);
            // Move is a Value action fed only by the WASD composite, so on keyboard it reads as a
            // Vector2.
            Move = map.FindAction("Move", true);
            SwitchTimeMode = map.FindAction("SwitchTimeMode", true);
            TimeSpeed1 = map.FindAction("TimeSpeed1", true);
            TimeSpeed2 = map.FindAction("TimeSpeed2", true);
            // TimeSpeed4 and TimeSpeed5 take the digit 3 and digit 4 keys, as listed in
            // actionTable.
            TimeSpeed4 = map.FindAction("TimeSpeed4", true);
            TimeSpeed5 = map.FindAction("TimeSpeed5", true);
        }

        public InputAction Back { get; }
        public InputAction Control { get; }
        public InputAction Shift { get; }
        public InputAction Move { get; }
        public InputAction SwitchTimeMode { get; }
        public InputAction TimeSpeed1 { get; }
        public InputAction TimeSpeed2 { get; }
        public InputAction TimeSpeed4 { get; }
        public InputAction TimeSpeed5 { get; }

        /// <summary>
        /// Returns the underlying map, e.g. to enable or disable this group alone.
        /// </summary>
        public InputActionMap Get() => map;
    }

    /// <summary>
    /// 玩家可改键的操作
    /// </summary>
    public struct DynamicBindActions
    {
        /// <summary>
        /// Every action in this map has only a keyboard binding in actionTable, so under a gamepad
        /// scheme or mask they have no controls.
        /// </summary>
        private readonly InputActionMap map;

        public DynamicBindActions(PlayerInputControl wrapper)
        {
            map = wrapper.asset.FindActionMap("DynamicBind", true);
            ChangeWall = map.FindAction("ChangeWall", true);
            OpenBag = map.FindAction("OpenBag", true);
            Interact = map.FindAction("Interact", true);
            RemoveObject = map.FindAction("RemoveObject", true);
            RotateViewLeft = map.FindAction("RotateViewLeft", true);
            RotateViewRight = map.FindAction("RotateViewRight", true);
            RotateObjectLeft = map.FindAction("RotateObjectLeft", true);
            RotateObjectRight = map.FindAction("RotateObjectRight", true);
            FloorDown = map.FindAction("FloorDown", true);
            FloorUp = map.FindAction("FloorUp", true);
        }

        public InputAction ChangeWall { get; }
        public InputAction OpenBag { get; }
        public InputAction Interact { get; }
        public InputAction RemoveObject { get; }
        public InputAction RotateViewLeft { get; }
        public InputAction RotateViewRight { get; }
        public InputAction RotateObjectLeft { get; }
        public InputAction RotateObjectRight { get; }
        public InputAction FloorDown { get; }
        public InputAction FloorUp { get; }

        /// <summary>
        /// The map handed out here is part of this instance's asset, so overrides applied to it act
        /// on this instance only.
        /// </summary>
        public InputActionMap Get() => map;
    }

    /// <summary>
    /// 手柄的界面操作
    /// </summary>
    public struct StaticUIBindActions
    {
        /// <summary>
        /// Apart from Confirm and Cancel, which also have keyboard keys, every action here is bound
        /// only to gamepad controls.
        /// </summary>
        private readonly InputActionMap map;

        public StaticUIBindActions(PlayerInputControl wrapper)
        {
            map = wrapper.asset.FindActionMap("StaticUIBind", true);
            Confirm = map.FindAction("Confirm", true);
            // Cancel shares Escape and buttonEast with StaticBind.Back, so both fire when both
            // maps are enabled.
            Cancel = map.FindAction("Cancel", true);
            Special1 = map.FindAction("Special1", true);
            Special2 = map.FindAction("Special2", true);
            Select = map.FindAction("Select", true);
            Start = map.FindAction("Start", true);
            LeftStickPress = map.FindAction("LeftStickPress", true);
            RightStickPress = map.FindAction("RightStickPress", true);
            LeftShoulder = map.FindAction("LeftShoulder", true);
            RightShoulder = map.FindAction("RightShoulder", true);
            LeftTrigger = map.FindAction("LeftTrigger", true);
            RightTrigger = map.FindAction("RightTrigger", true);
            // The D_, LS_ and RS_ actions are Buttons on single directions, so each reports a
            // press rather than a vector.
            D_Up = map.FindAction("D_Up", true);
            D_Down = map.FindAction("D_Down", true);
            D_Left = map.FindAction("D_Left", true);
            D_Right = map.FindAction("D_Right", true);
            LS_Up = map.FindAction("LS_Up", true);
            LS_Down = map.FindAction("LS_Down", true);
            LS_Left = map.FindAction("LS_Left", true);
            LS_Right = map.FindAction("LS_Right", true);
            RS_Up = map.FindAction("RS_Up", true);
            RS_Down = map.FindAction("RS_Down", true);
            RS_Left = map.FindAction("RS_Left", true);
            RS_Right = map.FindAction("RS_Right", true);
            // LeftNavigate has both the left stick and the d-pad bound, so either one drives it;
            // the three actions after it read one control each.
            LeftNavigate = map.FindAction("LeftNavigate", true);
            DPadNavigate = map.FindAction("DPadNavigate", true);
            LeftStickNavigate = map.FindAction("LeftStickNavigate", true);
            RightStickNavigate = map.FindAction("RightStickNavigate", true);
        }

        public InputAction Confirm { get; }
        public InputAction Cancel { get; }
        public InputAction Special1 { get; }
        public InputAction Special2 { get; }
        public InputAction Select { get; }
        public InputAction Start { get; }
        public InputAction LeftStickPress { get; }
        public InputAction RightStickPress { get; }
        public InputAction LeftShoulder { get; }
        public InputAction RightShoulder { get; }
        public InputAction LeftTrigger { get; }
        public InputAction RightTrigger { get; }
        public InputAction D_Up { get; }
        public InputAction D_Down { get; }
        public InputAction D_Left { get; }
        public InputAction D_Right { get; }
        public InputAction LS_Up { get; }
        public InputAction LS_Down { get; }
        public InputAction LS_Left { get; }
        public InputAction LS_Right { get; }
        public InputAction RS_Up { get; }
        public InputAction RS_Down { get; }
        public InputAction RS_Left { get; }
        public InputAction RS_Right { get; }
        public InputAction LeftNavigate { get; }
        public InputAction DPadNavigate { get; }
        public InputAction LeftStickNavigate { get; }
        public InputAction RightStickNavigate { get; }

        public InputActionMap Get() => map;
    }

    /// <summary>
    /// 鼠标的界面操作
    /// </summary>
    public struct UIActions
    {
        /// <summary>
        /// All bindings in this map are mouse controls in the KeyboardMouse group.
        /// </summary>
        private readonly InputActionMap map;

        public UIActions(PlayerInputControl wrapper)
        {
            map = wrapper.asset.FindActionMap("UI", true);
            Click = map.FindAction("Click", true);
            RightClick = map.FindAction("RightClick", true);
            MiddleClick = map.FindAction("MiddleClick", true);
            // Point and ScrollWheel are Value actions that read the pointer position and the
            // scroll amount as vectors.
            Point = map.FindAction("Point", true);
            ScrollWheel = map.FindAction("ScrollWheel", true);
        }

        public InputAction Click { get; }
        public InputAction RightClick { get; }
        public InputAction MiddleClick { get; }
        public InputAction Point { get; }
        public InputAction ScrollWheel { get; }

        public InputActionMap Get() => map;
    }

    /// <summary>
    /// Built once in the constructor; because these are structs, each read returns a copy that
    /// still refers to the same map and actions.
    /// </summary>
    public StaticBindActions StaticBind { get; }

    public DynamicBindActions DynamicBind { get; }

    public StaticUIBindActions StaticUIBind { get; }

    public UIActions UI { get; }
}
