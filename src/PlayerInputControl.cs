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
    private const string KeyboardMouse = "KeyboardMouse";
    private const string Gamepad = "Xbox;PlayStation";

    // 动作表：map, action, type, 绑定（"方案|路径"，多个以空格分隔）
    private static readonly string[][] actionTable =
    {
        new[] { "StaticBind", "Back", "Button", "K|<Keyboard>/escape G|<Gamepad>/buttonEast" },
        new[] { "StaticBind", "Control", "Button", "K|<Keyboard>/ctrl" },
        new[] { "StaticBind", "Shift", "Button", "K|<Keyboard>/shift" },
        // 以下动作的默认按键不在代码中，留空，由玩家改键（覆盖）给出
        new[] { "StaticBind", "Move", "Value", "" },
        new[] { "StaticBind", "SwitchTimeMode", "Button", "" },
        new[] { "StaticBind", "TimeSpeed1", "Button", "" },
        new[] { "StaticBind", "TimeSpeed2", "Button", "" },
        new[] { "StaticBind", "TimeSpeed4", "Button", "" },
        new[] { "StaticBind", "TimeSpeed5", "Button", "" },
        new[] { "DynamicBind", "ChangeWall", "Button", "" },
        new[] { "DynamicBind", "OpenBag", "Button", "" },
        new[] { "DynamicBind", "Interact", "Button", "" },
        new[] { "DynamicBind", "RemoveObject", "Button", "" },
        new[] { "DynamicBind", "RotateViewLeft", "Button", "" },
        new[] { "DynamicBind", "RotateViewRight", "Button", "" },
        new[] { "DynamicBind", "RotateObjectLeft", "Button", "" },
        new[] { "DynamicBind", "RotateObjectRight", "Button", "" },
        new[] { "DynamicBind", "FloorDown", "Button", "" },
        new[] { "DynamicBind", "FloorUp", "Button", "" },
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

    public InputActionAsset asset { get; }

    public PlayerInputControl()
    {
        asset = InputActionAsset.FromJson(BuildJson());
        asset.name = nameof(PlayerInputControl);
    }

    private static string BuildJson()
    {
        var maps = new JArray();
        var mapsByName = new Dictionary<string, JObject>();
        foreach (var row in actionTable)
        {
            if (!mapsByName.TryGetValue(row[0], out var map))
            {
                map = new JObject { ["name"] = row[0], ["actions"] = new JArray(), ["bindings"] = new JArray() };
                mapsByName[row[0]] = map;
                maps.Add(map);
            }

            ((JArray)map["actions"]).Add(new JObject { ["name"] = row[1], ["type"] = row[2] });
            foreach (var binding in row[3].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = binding.Split('|');
                ((JArray)map["bindings"]).Add(new JObject
                {
                    ["action"] = row[1],
                    ["path"] = parts[1],
                    ["groups"] = parts[0] == "K" ? KeyboardMouse : Gamepad,
                });
            }
        }

        var schemes = new JArray
        {
            Scheme(KeyboardMouse, "<Keyboard>", "<Mouse>"),
            Scheme("Xbox", "<XInputController>"),
            Scheme("PlayStation", "<DualShockGamepad>"),
        };
        return new JObject { ["name"] = nameof(PlayerInputControl), ["maps"] = maps, ["controlSchemes"] = schemes }.ToString();
    }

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
        asset.Disable();
        UnityEngine.Object.Destroy(asset);
    }

    public InputBinding? bindingMask { get => asset.bindingMask; set => asset.bindingMask = value; }

    public ReadOnlyArray<InputDevice>? devices { get => asset.devices; set => asset.devices = value; }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

    public IEnumerable<InputBinding> bindings => asset.bindings;

    public bool Contains(InputAction action) => asset.Contains(action);

    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);

    public int FindBinding(InputBinding bindingMask, out InputAction action) => asset.FindBinding(bindingMask, out action);

    private InputAction Get(string map, string action) => asset.FindActionMap(map, true).FindAction(action, true);

    /// <summary>
    /// 全局按键
    /// </summary>
    public struct StaticBindActions
    {
        private readonly PlayerInputControl wrapper;

        public StaticBindActions(PlayerInputControl wrapper) => this.wrapper = wrapper;

        public InputAction Back => wrapper.Get("StaticBind", "Back");
        public InputAction Control => wrapper.Get("StaticBind", "Control");
        public InputAction Shift => wrapper.Get("StaticBind", "Shift");
        public InputAction Move => wrapper.Get("StaticBind", "Move");
        public InputAction SwitchTimeMode => wrapper.Get("StaticBind", "SwitchTimeMode");
        public InputAction TimeSpeed1 => wrapper.Get("StaticBind", "TimeSpeed1");
        public InputAction TimeSpeed2 => wrapper.Get("StaticBind", "TimeSpeed2");
        public InputAction TimeSpeed4 => wrapper.Get("StaticBind", "TimeSpeed4");
        public InputAction TimeSpeed5 => wrapper.Get("StaticBind", "TimeSpeed5");

        public InputActionMap Get() => wrapper.asset.FindActionMap("StaticBind", true);
    }

    /// <summary>
    /// 玩家可改键的操作
    /// </summary>
    public struct DynamicBindActions
    {
        private readonly PlayerInputControl wrapper;

        public DynamicBindActions(PlayerInputControl wrapper) => this.wrapper = wrapper;

        private InputAction A(string name) => wrapper.Get("DynamicBind", name);

        public InputAction ChangeWall => A("ChangeWall");
        public InputAction OpenBag => A("OpenBag");
        public InputAction Interact => A("Interact");
        public InputAction RemoveObject => A("RemoveObject");
        public InputAction RotateViewLeft => A("RotateViewLeft");
        public InputAction RotateViewRight => A("RotateViewRight");
        public InputAction RotateObjectLeft => A("RotateObjectLeft");
        public InputAction RotateObjectRight => A("RotateObjectRight");
        public InputAction FloorDown => A("FloorDown");
        public InputAction FloorUp => A("FloorUp");

        public InputActionMap Get() => wrapper.asset.FindActionMap("DynamicBind", true);
    }

    /// <summary>
    /// 手柄的界面操作
    /// </summary>
    public struct StaticUIBindActions
    {
        private readonly PlayerInputControl wrapper;

        public StaticUIBindActions(PlayerInputControl wrapper) => this.wrapper = wrapper;

        private InputAction A(string name) => wrapper.Get("StaticUIBind", name);

        public InputAction Confirm => A("Confirm");
        public InputAction Cancel => A("Cancel");
        public InputAction Special1 => A("Special1");
        public InputAction Special2 => A("Special2");
        public InputAction Select => A("Select");
        public InputAction Start => A("Start");
        public InputAction LeftStickPress => A("LeftStickPress");
        public InputAction RightStickPress => A("RightStickPress");
        public InputAction LeftShoulder => A("LeftShoulder");
        public InputAction RightShoulder => A("RightShoulder");
        public InputAction LeftTrigger => A("LeftTrigger");
        public InputAction RightTrigger => A("RightTrigger");
        public InputAction D_Up => A("D_Up");
        public InputAction D_Down => A("D_Down");
        public InputAction D_Left => A("D_Left");
        public InputAction D_Right => A("D_Right");
        public InputAction LS_Up => A("LS_Up");
        public InputAction LS_Down => A("LS_Down");
        public InputAction LS_Left => A("LS_Left");
        public InputAction LS_Right => A("LS_Right");
        public InputAction RS_Up => A("RS_Up");
        public InputAction RS_Down => A("RS_Down");
        public InputAction RS_Left => A("RS_Left");
        public InputAction RS_Right => A("RS_Right");
        public InputAction LeftNavigate => A("LeftNavigate");
        public InputAction DPadNavigate => A("DPadNavigate");
        public InputAction LeftStickNavigate => A("LeftStickNavigate");
        public InputAction RightStickNavigate => A("RightStickNavigate");

        public InputActionMap Get() => wrapper.asset.FindActionMap("StaticUIBind", true);
    }

    /// <summary>
    /// 鼠标的界面操作
    /// </summary>
    public struct UIActions
    {
        private readonly PlayerInputControl wrapper;

        public UIActions(PlayerInputControl wrapper) => this.wrapper = wrapper;

        public InputAction Click => wrapper.Get("UI", "Click");
        public InputAction RightClick => wrapper.Get("UI", "RightClick");
        public InputAction MiddleClick => wrapper.Get("UI", "MiddleClick");
        public InputAction Point => wrapper.Get("UI", "Point");
        public InputAction ScrollWheel => wrapper.Get("UI", "ScrollWheel");

        public InputActionMap Get() => wrapper.asset.FindActionMap("UI", true);
    }

    public StaticBindActions StaticBind => new StaticBindActions(this);

    public DynamicBindActions DynamicBind => new DynamicBindActions(this);

    public StaticUIBindActions StaticUIBind => new StaticUIBindActions(this);

    public UIActions UI => new UIActions(this);
}
