/*
 * Sets up and tears down the input manager. Init, reached from IManager.InitAsync, hooks Update
 * onto a Mono proxy and loads InputConfig and InputKeyMapConfig into lookup dictionaries. It then
 * registers the text parsers and creates the generated input control with stored binding
 * overrides. Finally it creates the input user, starts listening for device changes and registers
 * a sequenced task that records the input version in PlayerPrefs. The order matters because
 * InitInputUser reads the control schemes of playerInputControl. Dispose releases the proxy, user
 * events, user, control and action binds.
 */
using System;
using System.Collections;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.SequencedTaskNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TaskSequenceNs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs
{
    public partial class InputManager : Singleton<InputManager>, IManager
    {
        /// <summary>
        /// 输入控件
        /// </summary>
        private PlayerInputControl playerInputControl;

        /// <summary>
        /// 输入配置
        /// </summary>
        private InputConfig inputConfig;

        /// <summary>
        /// 输入按键配置
        /// </summary>
        private InputKeyMapConfig inputKeyMapConfig;

        /// <summary>
        /// 输入版本
        /// </summary>
        public const int InputVersion = 1;

        /// <summary>
        /// Mono代理
        /// </summary>
        private MonoProxy monoProxy;

        public InputConfig InputConfig => inputConfig;
        public InputKeyMapConfig InputKeyMapConfig => inputKeyMapConfig;

        public PlayerInputControl PlayerInputControl => playerInputControl;

        public bool TryGetInputActionConfig(ActionType actionType, out InputActionConfig inputActionConfig)
        {
            return inputActionConfigDict.TryGetValue(actionType, out inputActionConfig);
        }

        public bool TryGetInputKeyConfig(string keyPath, out InputKeyConfig inputKeyConfig)
        {
            // Empty or null paths return false before the lookup, which would throw on a null key.
            if (string.IsNullOrEmpty(keyPath))
            {
                inputKeyConfig = null;
                return false;
            }

            return inputKeyConfigDict.TryGetValue(keyPath, out inputKeyConfig);
        }

        private void InitInputConfig()
        {
            inputConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<InputConfig>();

            inputActionConfigDict.Clear();

            foreach (var group in inputConfig.InputActionConfigGroups)
            {
                // Groups with a null or empty InputActionConfigs array contribute nothing.
                if (group.InputActionConfigs is { Length: > 0 })
                {
                    for (int i = 0; i < group.InputActionConfigs.Length; i++)
                    {
                        var inputActionConfig = group.InputActionConfigs[i];
                        // A repeated ActionType is logged with both localized names, and the later
                        // entry still replaces the earlier one.
                        if (inputActionConfigDict.TryGetValue(inputActionConfig.ActionType, out var hasConfig))
                        {
                            Debug.LogError($"{hasConfig.NameI18n.Value}与{inputActionConfig.NameI18n.Value}使用了配置冲突了，请修改指定配置的ActionType!");
                        }

                        inputActionConfigDict[inputActionConfig.ActionType] = inputActionConfig;
                    }
                }
            }

            inputKeyConfigDict.Clear();

            {
                this.inputKeyMapConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<InputKeyMapConfig>();
                foreach (var config in this.inputKeyMapConfig.InputKeyConfigs)
                {
                    // Entries with no key path are skipped; a repeated path silently keeps the
                    // last entry.
                    if (string.IsNullOrEmpty(config.Key))
                    {
                        continue;
                    }

                    inputKeyConfigDict[config.Key] = config;
                }
            }

            // These parsers are registered here and unregistered in DisposeInputControl.
            TextUtility.Register(inputActionTextParser);
            TextUtility.Register(EmojiKeyTextParser);
        }

        /// <summary>
        /// 初始化输入控件
        /// </summary>
        private void InitInputControl()
        {
            // A second call keeps the existing control and does not register the binding callback
            // twice.
            if (playerInputControl != null)
            {
                return;
            }

            playerInputControl = new PlayerInputControl();

            GameSettingManager.Instance.GameSettings.InputSettings.Binding
                              .AddRawValueChangedCallbackAndInvokeOnce(OnInputBindingChanged);
        }

        /// <summary>
        /// 反初始化输入控件
        /// </summary>
        private void DisposeInputControl()
        {
            if (playerInputControl == null)
            {
                return;
            }

            TextUtility.Unregister(inputActionTextParser);
            TextUtility.Unregister(EmojiKeyTextParser);
            GameSettingManager.Instance.GameSettings.InputSettings.Binding
                              .OnRawValueChanged -= OnInputBindingChanged;

            playerInputControl.Disable();
            playerInputControl.Dispose();
            playerInputControl = null;
        }

        private void OnInputBindingChanged(string binding)
        {
            // The control is disabled while overrides change and re-enabled afterward; an empty
            // setting clears all overrides, otherwise the string is read as binding-override JSON.
            playerInputControl.Disable();
            if (string.IsNullOrEmpty(binding))
            {
                playerInputControl.RemoveAllBindingOverrides();
            }
            else
            {
                playerInputControl.LoadBindingOverridesFromJson(binding);
            }

            playerInputControl.Enable();
        }

        /// <summary>
        /// 每帧更新
        /// </summary>
        private void Update()
        {
            UpdateActionBinds();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Creates the proxy first because both the Update hook and the control-scheme
            // coroutine depend on it.
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += Update;
            InitInputConfig();
            InitInputControl();
            InitInputUser();
            RegisterInputUserEvent();
            InitActionBinds();
            TaskSequenceManager.Instance.Register(new InputUpgradeHandle());
        }

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Destroys the proxy first, then releases user events, user, control and action binds,
            // roughly in reverse of Init.
            MonoProxyUtil.Destroy(ref monoProxy);
            UnregisterInputUserEvent();
            DisposeInputUser();
            DisposeInputControl();
            DisposeActionBinds();
        }

        /// <summary>
        /// 输入版本升级处理
        /// </summary>
        private class InputUpgradeHandle : ISequencedTask
        {
            private const string InputVersionKey = "InputVersion";

            private Action onCompleted;

            public void Start(Action onCompleted)
            {
                // A missing key reads as 0, so a first run always differs from InputVersion 1 and
                // takes the write path.
                if (PlayerPrefs.GetInt(InputVersionKey, 0) == InputVersion)
                {
                    onCompleted?.Invoke();
                    return;
                }

                this.onCompleted = onCompleted;
                // Stores the current version and then completes immediately; both paths invoke the
                // callback once.
                PlayerPrefs.SetInt(InputVersionKey, InputVersion);
                onCompleted?.Invoke();
            }
        }
    }
}
