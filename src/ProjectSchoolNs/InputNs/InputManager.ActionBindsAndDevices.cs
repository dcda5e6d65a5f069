/*
 * Keeps two parts of the input manager's state: a Priority-sorted list of enabled action-bind
 * handles ticked from Update, and an Input System InputUser whose scheme and paired devices follow
 * the device the player last used. Handles enter through SetupActionBindHandle and leave through
 * ShutdownActionBindHandle, or through the destroyed-holder sweep in UpdateActionBinds that those
 * calls arm. Device switching flows from InputUser.onUnpairedDeviceUsed to a re-pairing, then
 * through onChange to a coroutine that refreshes InputDeviceType and raises OnInputDeviceChanged.
 * InitInputUser reads playerInputControl, so it must run after the control exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 输入类型比较器
    /// </summary>
    internal class InputTypeComparer : EqualityComparer<ActionType>
    {
        /// <inheritdoc />
        public override bool Equals(ActionType x, ActionType y) => x == y;

        /// <inheritdoc />
        public override int GetHashCode(ActionType obj) => (int)obj;
    }

    /// <summary>
    /// 输入管理器
    /// </summary>
    public partial class InputManager : Singleton<InputManager>, IManager
    {
        /// <summary>
        /// 输入动作文本解析器
        /// </summary>
        private InputActionTextParser inputActionTextParser = new InputActionTextParser();

        /// <summary>
        /// Emoji（输入按键）文本解析器
        /// </summary>
        private EmojiKeyTextParser EmojiKeyTextParser = new EmojiKeyTextParser();
        
        /// <summary>
        /// 输入配置 - 动作类型与配置字典
        /// </summary>
        private Dictionary<ActionType, InputActionConfig> inputActionConfigDict = new Dictionary<ActionType, InputActionConfig>();

        /// <summary>
        /// 输入配置 - 按键地址与按键映射配置
        /// </summary>
        private Dictionary<string, InputKeyConfig> inputKeyConfigDict = new Dictionary<string, InputKeyConfig>();

        /// <summary>
        /// 绑定动作处理器列表
        /// </summary>
        private List<IActionBindHandle> actionBindHandles = new List<IActionBindHandle>();

        /// <inheritdoc cref="IActionBindHandle"/>
        public IReadOnlyList<IActionBindHandle> ActionBindHandles => actionBindHandles;

        #region 输入绑定数据

        /// <summary>
        /// 最小触发间隔
        /// </summary>
        public const float TriggerIntervalMin = 0.008333334f;

        /// <summary>
        /// 最大触发间隔
        /// </summary>
        public const float TriggerIntervalMax = 0.06666667f;

        /// <summary>
        /// 上次触发时间
        /// </summary>
        private float lastTriggerTime;

        /// <summary>
        /// 绑定动作是否需要清理
        /// </summary>
        private bool actionBindDirty;

        /// <summary>
        /// 输入绑定数据
        /// </summary>
        public event Action OnInputBindChanged;

        /// <summary>
        /// 经过截断后的事件增量时间
        /// </summary>
        public float EventDeltaTime => Mathf.Clamp(Time.unscaledDeltaTime, TriggerIntervalMin, TriggerIntervalMax);
        
        /// <summary>
        /// 初始化绑定动作
        /// </summary>
        private void InitActionBinds()
        {
        }

        /// <summary>
        /// 反初始化绑定动作
        /// </summary>
        private void DisposeActionBinds()
        {
            // Every tracked handle is disabled before the list is cleared, so none keeps running
            // after the manager is disposed.
            foreach (var item in actionBindHandles)
            {
                item.ActionBind.Disable();
            }

            actionBindHandles.Clear();
        }

        /// <summary>
        /// 更新绑定动作
        /// </summary>
        private void UpdateActionBinds()
        {
            // The sweep runs only after a setup or shutdown call armed it, not every frame.
            if (actionBindDirty)
            {
                actionBindDirty = false;
                for (int i = 0; i < actionBindHandles.Count; i++)
                {
                    // Keeps handles whose holder is not a Unity object or is still alive; only a
                    // holder that is a destroyed Unity object (its bool conversion is false) is
                    // disabled and removed.
                    if (actionBindHandles[i].Holder is not UnityEngine.Object holder || holder)
                    {
                        continue;
                    }

                    actionBindHandles[i].ActionBind.Disable();
                    actionBindHandles.RemoveAt(i);
                    // Steps the index back because RemoveAt shifted the next handle into slot i.
                    i--;
                }
            }

            // Ticks at most once per TriggerIntervalMin (about 8.3 ms) of real time; on a 240 fps
            // frame 4.2 ms after the last tick, the handles are skipped.
            if (Time.realtimeSinceStartup - lastTriggerTime < TriggerIntervalMin)
            {
                return;
            }

            lastTriggerTime = Time.realtimeSinceStartup;
            // EventDeltaTime clamps the unscaled frame time to the trigger interval range: a 0.2 s
            // hitch becomes about 0.0667 s, and 0.001 s becomes about 0.0083 s.
            var deltaTime = EventDeltaTime;

            // Handles run in ascending Priority order, as kept by the sort in
            // SetupActionBindHandle.
            for (int i = 0; i < actionBindHandles.Count; i++)
            {
                var actionBindHandle = actionBindHandles[i];
                actionBindHandle.ActionBind.Update(deltaTime);
            }
        }

        /// <summary>
        /// 设置绑定数据
        /// </summary>
        /// <param name="actionBindHandle"></param>
        public void SetupActionBindHandle(IActionBindHandle actionBindHandle)
        {
            // Arms the destroyed-holder sweep even when the handle is rejected below.
            actionBindDirty = true;
            // An already enabled handle is not added again, which keeps duplicates out of the
            // list.
            if (actionBindHandle.ActionBind.IsEnabled)
            {
                return;
            }

            if (!actionBindHandle.CanEnable)
            {
                return;
            }

            actionBindHandle.ActionBind.Enable();
            actionBindHandles.Add(actionBindHandle);
            // Re-sorts by Priority ascending after each add; List.Sort is unstable, so handles
            // with equal Priority have no guaranteed relative order.
            actionBindHandles.Sort((t1, t2) => Comparer<float>.Default.Compare(t1.ActionBind.Priority, t2.ActionBind.Priority));
            OnInputBindChanged?.Invoke();
        }

        /// <summary>
        /// 销毁绑定数据
        /// </summary>
        /// <param name="actionBindHandle"></param>
        public void ShutdownActionBindHandle(IActionBindHandle actionBindHandle)
        {
            actionBindDirty = true;
            // Disables the bind even if the handle was never tracked; the change event fires only
            // when it was actually in the list.
            actionBindHandle.ActionBind.Disable();
            if (!actionBindHandles.Remove(actionBindHandle))
            {
                return;
            }
            
            OnInputBindChanged?.Invoke();
        }

        /// <summary>
        /// 通知输入绑定发生改变
        /// </summary>
        public void NotifyInputBindChanged()
        {
            OnInputBindChanged?.Invoke();
        }

        #endregion

        #region 输入系统

        /// <summary>
        /// 是否自动切换输入方案
        /// </summary>
        private bool autoSwitchSchemes = true;

        /// <summary>
        /// 默认输入方案名称
        /// </summary>
        private string defaultSchemeName = "KeyboardMouse";

        /// <summary>
        /// 输入用户
        /// </summary>
        private InputUser inputUser;

        /// <summary>
        /// 当前输入设备类型
        /// </summary>
        private InputDeviceType inputDeviceType;

        /// <summary>
        /// 输入设备类型
        /// </summary>
        public InputDeviceType InputDeviceType => inputDeviceType;

        /// <summary>
        /// 输入方案名称
        /// </summary>
        public string ControlScheme => inputUser.controlScheme?.name;

        /// <summary>
        /// 输入设备发生改变事件
        /// </summary>
        public event Action OnInputDeviceChanged;

        /// <summary>
        /// 当输入用户改变时，注册相关事件
        /// </summary>
        private void RegisterInputUserEvent()
        {
            InputUser.onUnpairedDeviceUsed += OnUnpairedDeviceUsed;
            InputUser.onChange += OnInputUserChanged;
            // listenForUnpairedDeviceActivity is a counter, not a flag, so every increment here
            // must be matched by one decrement in UnregisterInputUserEvent.
            InputUser.listenForUnpairedDeviceActivity++;
        }

        /// <summary>
        /// 当输入用户改变时，反注册相关事件
        /// </summary>
        private void UnregisterInputUserEvent()
        {
            InputUser.onUnpairedDeviceUsed -= OnUnpairedDeviceUsed;
            InputUser.onChange -= OnInputUserChanged;
            InputUser.listenForUnpairedDeviceActivity--;
        }

        /// <summary>
        /// 初始化输入用户
        /// </summary>
        private void InitInputUser()
        {
            // Starts with no devices; pairing happens only through scheme activation below or in
            // OnUnpairedDeviceUsed.
            inputUser = InputUser.CreateUserWithoutPairedDevices();
            // With no control schemes the user stays unpaired and RefreshInputDevice is skipped,
            // so InputDeviceType keeps its default value.
            if (playerInputControl.controlSchemes.Count <= 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(defaultSchemeName))
            {
                var defaultInputControlScheme = playerInputControl.asset.FindControlScheme(defaultSchemeName);
                if (defaultInputControlScheme.HasValue)
                {
                    TryToActivateControlScheme(defaultInputControlScheme.Value);
                }
            }

            // Falls back to the scheme that fits the currently unpaired devices when the default
            // scheme is missing or unnamed, or was rolled back by TryToActivateControlScheme for
            // missing devices.
            if (!inputUser.controlScheme.HasValue || string.IsNullOrEmpty(defaultSchemeName))
            {
                using var unpairDevices = InputUser.GetUnpairedInputDevices();
                var control = InputControlScheme.FindControlSchemeForDevices(unpairDevices,
                    playerInputControl.controlSchemes);
                if (control != null)
                {
                    TryToActivateControlScheme(control.Value);
                }
            }

            // Derives InputDeviceType from the active scheme, raising OnInputDeviceChanged only if
            // it differs from the stored value.
            RefreshInputDevice();
        }

        /// <summary>
        /// 释放输入用户
        /// </summary>
        private void DisposeInputUser()
        {
            if (!inputUser.valid)
            {
                return;
            }

            // Deactivates the scheme before unpairing all devices, then drops the user handle.
            inputUser.ActivateControlScheme(null);
            inputUser.UnpairDevices();
            inputUser = default;
        }

        /// <summary>
        /// 当未配对设备被使用时
        /// </summary>
        /// <param name="inputControl"></param>
        /// <param name="inputEventPtr"></param>
        private void OnUnpairedDeviceUsed(InputControl inputControl, InputEventPtr inputEventPtr)
        {
            // Ignored while auto-switching is off or before the input control exists.
            if (!autoSwitchSchemes || playerInputControl == null)
            {
                return;
            }

            var currentDevice = inputControl.device;
            using var unpairDevices = InputUser.GetUnpairedInputDevices();

            // Moves the device just used to the front of the candidate list so scheme matching
            // considers it first.
            if (unpairDevices.Count > 1)
            {
                var currentDeviceIndex = unpairDevices.IndexOf(currentDevice);
                unpairDevices.SwapElements(0, currentDeviceIndex);
            }

            // Adds the user's already paired devices so that a scheme needing several devices can
            // still be completed from them.
            var existDevices = inputUser.pairedDevices;
            for (int i = 0; i < existDevices.Count; i++)
            {
                unpairDevices.Add(existDevices[i]);
            }

            // The match must include currentDevice. On success the user is re-paired to exactly
            // the matched devices and that scheme is activated; a scheme change is then reported
            // through InputUser.onChange.
            if (InputControlScheme.FindControlSchemeForDevices(unpairDevices, playerInputControl.controlSchemes,
                    out var policy, out var matchResult,
                    currentDevice))
            {
                if (inputUser.valid)
                {
                    inputUser.UnpairDevices();
                }

                foreach (var device in matchResult.devices)
                {
                    // PerformPairingWithDevice returns the user to pair the next device with, so
                    // each matched device lands on the same user.
                    inputUser = InputUser.PerformPairingWithDevice(device, inputUser);
                }

                inputUser.ActivateControlScheme(policy);
            }

            // The match result is disposed whether or not a scheme was found.
            matchResult.Dispose();
        }

        /// <summary>
        /// 尝试激活输入方案
        /// </summary>
        /// <param name="inputControlScheme"></param>
        /// <returns></returns>
        private bool TryToActivateControlScheme(InputControlScheme inputControlScheme)
        {
            // 配对设备
            inputUser.ActivateControlScheme(inputControlScheme).AndPairRemainingDevices();

            // 如果没有足够的设备就不正常工作。
            if (inputUser.hasMissingRequiredDevices)
            {
                // Rolls back a scheme that lacks required devices, leaving the user unpaired and
                // without a scheme so the caller can try another.
                inputUser.ActivateControlScheme(null);
                inputUser.UnpairDevices();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 当输入用户改变时
        /// </summary>
        /// <param name="inputUser"></param>
        /// <param name="inputUserChange"></param>
        /// <param name="inputDevice"></param>
        private void OnInputUserChanged(InputUser inputUser, InputUserChange inputUserChange, InputDevice inputDevice)
        {
            // Only a control-scheme change is acted on; the other listed changes are accepted and
            // ignored.
            switch (inputUserChange)
            {
                case InputUserChange.DeviceLost:
                    break;
                case InputUserChange.DeviceRegained:
                    break;
                case InputUserChange.ControlSchemeChanged:
                    monoProxy.StartCoroutine(OnControlSchemeChanged());
                    break;
                case InputUserChange.DevicePaired:
                    break;
                case InputUserChange.DeviceUnpaired:
                    break;
            }
        }

        /// <summary>
        /// 当输入方案改变时
        /// </summary>
        private IEnumerator OnControlSchemeChanged()
        {
            // Pauses unpaired-device listening during the refresh and the next two frames, so no
            // automatic switch is handled meanwhile; the matching increment restores the counter.
            InputUser.listenForUnpairedDeviceActivity--;
            RefreshInputDevice();
            yield return null;
            yield return null;
            InputUser.listenForUnpairedDeviceActivity++;
        }

        /// <summary>
        /// 刷新输入设备
        /// </summary>
        private void RefreshInputDevice()
        {
            var current = InputUtil.GetDeviceType(inputUser.controlScheme);
            // Nothing is raised when the mapped type is unchanged, for example when moving between
            // the "Switch Pro" and "Switch" schemes, which both map to Switch.
            if (inputDeviceType == current)
            {
                return;
            }

            inputDeviceType = current;
            // A subscriber exception is logged instead of thrown, so it cannot break the InputUser
            // callback or coroutine that called this method.
            try
            {
                OnInputDeviceChanged?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion
    }
}
