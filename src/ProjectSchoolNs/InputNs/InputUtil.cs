/*
 * Static helpers that map a control scheme name to an InputDeviceType, map that type to a device
 * mask or a gamepad flag, and resolve action names to InputAction objects from the generated input
 * control.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 输入工具类
    /// </summary>
    public static class InputUtil
    {
        /// <summary>
        /// 获取设备类型
        /// </summary>
        public static InputDeviceType GetDeviceType(InputControlScheme? controlScheme)
        {
            // No active scheme maps to None.
            if (!controlScheme.HasValue)
            {
                return InputDeviceType.None;
            }

            return GetDeviceType(controlScheme.Value.name);
        }

        /// <summary>
        /// 获取设备类型
        /// </summary>
        public static InputDeviceType GetDeviceType(string group)
        {
            // Matching is exact and case-sensitive: both "Switch Pro" and "Switch" map to Switch,
            // and any other name, such as "Gamepad", maps to None.
            switch (group)
            {
                case "KeyboardMouse":
                    return InputDeviceType.KeyboardMouse;
                case "PlayStation":
                    return InputDeviceType.PlayStation;
                case "Switch Pro":
                case "Switch":
                    return InputDeviceType.Switch;
                case "Xbox":
                    return InputDeviceType.Xbox;
                default:
                    return InputDeviceType.None;
            }
        }

        /// <summary>
        /// 转为遮罩
        /// </summary>
        /// <param name="inputDeviceType"></param>
        /// <returns></returns>
        public static InputDeviceMask ToMask(this InputDeviceType inputDeviceType)
        {
            switch (inputDeviceType)
            {
                case InputDeviceType.KeyboardMouse:
                    return InputDeviceMask.KeyboardMouse;
                case InputDeviceType.PlayStation:
                    return InputDeviceMask.PlayStation;
                case InputDeviceType.Switch:
                    return InputDeviceMask.Switch;
                case InputDeviceType.Xbox:
                    return InputDeviceMask.Xbox;
                default:
                    // Types without a mask, including None, map to Unknown.
                    return InputDeviceMask.Unknown;
            }
        }

        /// <summary>
        /// 是否为游戏手柄
        /// </summary>
        /// <param name="inputDeviceType"></param>
        /// <returns></returns>
        public static bool IsGamepad(this InputDeviceType inputDeviceType)
        {
            // Every type other than KeyboardMouse, including None, counts as a gamepad.
            switch (inputDeviceType)
            {
                case InputDeviceType.KeyboardMouse:
                    return false;
                default:
                    return true;
            }
        }
        
        public static void GetInputActions(PlayerInputControl playerInputControl, IList<string> actionNames, List<InputAction> inputActions)
        {
            // A null or empty name list leaves inputActions unchanged; the list is only appended
            // to, never cleared.
            if (actionNames == null || actionNames.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < actionNames.Count; i++)
            {
                // FindAction with throwIfNotFound false returns null for unknown names, which are
                // skipped, so the output can be shorter than actionNames.
                InputAction inputAction = playerInputControl.FindAction(actionNames[i], false);
                if (inputAction != null)
                {
                    inputActions.Add(inputAction);
                }
            }
        }
    }
}
