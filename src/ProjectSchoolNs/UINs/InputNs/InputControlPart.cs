/*
 * Builds and runs the input page of the settings window. At Awake it creates one row per visible
 * input action config, grouped by config group, and each row edits a clone of its live action. A
 * rebind waits for a keyboard input and checks it against Escape, the config's filter and other
 * actions' paths. It then writes the input to the clone and records the action type in modifyList.
 * OnApply copies modified clones onto the live actions and stores the overrides, while OnRevert
 * and Reset rebuild clones from the live actions.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs.InputNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.InputSystem;



namespace ProjectSchoolNs.UINs.InputNs
{
    public class InputControlPart : TabPage, ISettingWindowPart
    {
        [SerializeField] private Transform groupRoot;

        [SerializeField] private TabControl tabControl;
            
        [SerializeField] private GameObject[] gamepads;

        [SerializeField] private SettingElement_toggle enableGamePad;
        
        [SerializeField] private SettingElement_toggle enableAdsorption;
        
        [SerializeField] private SettingElement_toggle autoEnterSubInspector_UI;
        
        [SerializeField] private SettingElement_toggle autoZoomAutoZoomInFurnitureBuilder_UI;
        
        [SerializeField] private InputBindElementGroup inputBindElementGroupPrefab;

        /// <summary>
        /// Keyed by ActionType; only actions whose names resolved to at least one live action get
        /// an entry, and a later config with the same ActionType replaces the earlier one.
        /// </summary>
        private Dictionary<ActionType,InputActionRebindInfo> inputActionDict= new Dictionary<ActionType, InputActionRebindInfo>();

        /// <summary>
        /// Action types whose clone was changed but not applied; it drives CanReset and is emptied
        /// by OnApply, OnRevert and Reset.
        /// </summary>
        private HashSet<ActionType> modifyList = new HashSet<ActionType>();

        /// <summary>
        /// 当前按键绑定的信息
        /// </summary>
        private InputActionRebindInfo curInputActionRebindInfo;

        /// <summary>
        /// Non-null only while a rebind is running; CancelRebind clears it together with
        /// curInputActionRebindInfo.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation curRebindOperation;

        private SettingWindow settingWindow;

        private void NewGroup(string title, List<InputActionRebindInfo> inputElements)
        {
            var playerInputControl = Singleton<InputManager>.Instance.PlayerInputControl;
            InputBindElementGroup elementGroup = Instantiate(inputBindElementGroupPrefab, groupRoot);
            elementGroup.SetData(title);
            
            foreach (InputActionRebindInfo inputActionRebindInfo in inputElements)
            {
                var config = inputActionRebindInfo.InputActionConfig;
                // Configs without action names get no row and no dictionary entry, and nothing is
                // logged for them.
                if (config.ActionNames != null && config.ActionNames.Length > 0)
                {
                    inputActionRebindInfo.RawInputActions = new List<InputAction>(config.ActionNames.Length);
                    InputUtil.GetInputActions(playerInputControl, config.ActionNames, inputActionRebindInfo.RawInputActions);
                    
                    if (inputActionRebindInfo.RawInputActions.Count <= 0)
                    {
                        Debug.LogError($"{config.ActionType} {config.NameI18n.Value} 没有配置任何可用的ActionName");
                        continue;
                    }

                    // The row edits this clone, not the live action, so changes stay local until
                    // OnApply copies them back.
                    inputActionRebindInfo.InputActionInstance = inputActionRebindInfo.RawInputActions[0].Clone();

                    inputActionRebindInfo.InputBindElement = elementGroup.NewElement();
                    // Non-rebindable configs get a null callback, so their row has no rebind
                    // handler.
                    inputActionRebindInfo.InputBindElement.SetData(inputActionRebindInfo,
                        config.AllowRebind ? new InputBindElement.OnRebindAction(OnStartRebind) : null);
                    inputActionDict[config.ActionType] = inputActionRebindInfo;
                }
            }
        }

        private void Awake()
        {
            List<InputActionRebindInfo> inputElements = new List<InputActionRebindInfo>();
            
            // 生成按键设置UI
            foreach (InputActionConfigGroup actionConfigGroup in Singleton<InputManager>.Instance.InputConfig.InputActionConfigGroups)
            {
                // The list is reused for each group; NewGroup only iterates it and keeps the info
                // objects, not the list itself.
                inputElements.Clear();
                if (actionConfigGroup.InputActionConfigs != null && actionConfigGroup.InputActionConfigs.Length > 0)
                {
                    foreach (InputActionConfig inputActionConfig in actionConfigGroup.InputActionConfigs)
                    {
                        if (inputActionConfig.HideInSetting)
                            continue;
                        inputElements.Add(new InputActionRebindInfo(inputActionConfig));
                    }

                    if (inputElements.Count > 0)
                    {
                        NewGroup(actionConfigGroup.NameI18n.GetText(),inputElements);
                    }
                }
            }
        }
        
        private void OnEnable()
        {
            OnRefreshUI();
            // OnRefreshUI runs first and shows the tab control on standalone; on other platforms
            // it is hidden again here, with the first tab page hidden and the second shown.
            if (!PlatformUtil.IsStandalone())
            {
                tabControl.gameObject.SetActive(false);
                if (tabControl.TabTitles[0].TabPage)
                    tabControl.TabTitles[0].TabPage.gameObject.SetActive(false);
                if (tabControl.TabTitles[1].TabPage)
                    tabControl.TabTitles[1].TabPage.gameObject.SetActive(true);
            }
        }

        private void OnStartRebind(InputBindElement inputBindElement, InputActionRebindInfo inputActionRebindInfo)
        {
            // Choosing a different row cancels the running operation while the field still points
            // at the old entry; the new entry is stored only afterwards.
            if (curInputActionRebindInfo != null)
            {
                // 是同一个直接返回 不然再次修改这个按键绑定修改不了，跟这个回调冲突了。
                if (curInputActionRebindInfo == inputActionRebindInfo)
                    return;
                curInputActionRebindInfo.InputBindElement.SetWaitInputState(false);
                curRebindOperation?.Cancel();
            }
            
            curInputActionRebindInfo = inputActionRebindInfo;
            inputBindElement.SetWaitInputState(true);
            
            // 只允许修改键盘
            int bindingIndex =
                curInputActionRebindInfo.InputActionInstance.GetBindingIndex(InputBinding.MaskByGroup("KeyboardMouse"));
            // bindingIndex is the first binding of the clone in the KeyboardMouse group; that same
            // binding is rebound on apply and restored from originalBinding on cancel.
            InputBinding originalBinding = curInputActionRebindInfo.InputActionInstance.bindings[bindingIndex];
            
            curRebindOperation = curInputActionRebindInfo.InputActionInstance.PerformInteractiveRebinding()
                .OnApplyBinding((c, path) =>
                {
                    // An empty path counts as a cancel, which also restores the original binding
                    // through OnCancel.
                    if (string.IsNullOrEmpty(path))
                    {
                        c.Cancel();
                        return;
                    } 
                    
                    // 不允许修改esc 防止无法打开设置界面
                    if (path == "<Keyboard>/escape")
                    {
                        c.Cancel();
                        return;
                    }
                    
                    // The filter fills result; on failure the rebind is cancelled and the message,
                    // if any, is shown as a tip.
                    Result result = new Result(true);
                    
                    var filter = curInputActionRebindInfo.InputActionConfig.BindFilter;
                    if (filter != null)
                    {
                        filter.CheckIsValid(path, result);
                        if (!result.IsSucceed)
                        {
                            // 取消更改 弹出提示
                            c.Cancel();
                            if (result.Message != null && result.Message.Length > 0)
                            {
                                Singleton<UIManager>.Instance.ShowTips(result.Message.ToString());
                            }
                            return;
                        }
                    }
                    
                    // Every other action already using the new path is handled. A fixed one aborts
                    // the rebind with a conflict tip, while a rebindable one gets its keyboard
                    // binding overridden with the bare "<Keyboard>/" path and is marked modified.
                    // Example: binding F to A while a rebindable B uses F leaves A on F, B on
                    // "<Keyboard>/", and both in modifyList once the rebind completes.
                    foreach ((ActionType actionType, InputActionRebindInfo rebindInfo) in inputActionDict)
                    {
                        // 不提示自己
                        if (rebindInfo == curInputActionRebindInfo)
                            continue;

                        if (InputUIUtil.GetPath(rebindInfo.InputActionInstance) == path || "<Keyboard>/" == path)
                        {
                            // 如果是不可修改的，则不可
                            if (!rebindInfo.InputActionConfig.AllowRebind)
                            {
                                var text = FrameworkNs.Framework.I18nMgr.GetFormartText("与x按键冲突", "与[{0}]按键冲突",
                                    rebindInfo.InputActionConfig.NameI18n.GetText());
                                    
                                Singleton<UIManager>.Instance.ShowTips(text);
                                c.Cancel();
                                return;
                            }

                            rebindInfo.InputActionInstance.ApplyBindingOverride(
                                rebindInfo.InputActionInstance.GetBindingIndex(InputBinding.MaskByGroup("KeyboardMouse")), "<Keyboard>/");
                            
                            // 被覆盖的按键修改状态
                            modifyList.Add(rebindInfo.InputActionConfig.ActionType);
                            rebindInfo.InputBindElement.Refresh();
                            settingWindow.IsModify = true;
                            settingWindow.RefreshResetBtn();
                        }
                    }

                    // The new path is written only after all checks pass, at the binding index
                    // captured before the operation started.
                    c.action.ApplyBindingOverride(bindingIndex, path);
                    
                })
                .OnCancel((c) =>
                {
                    // 还原
                    c.action.ApplyBindingOverride(bindingIndex, originalBinding);
                    // Cancelling restores the binding, takes the row out of its waiting state,
                    // clears both current fields and then disposes the operation.
                    CancelRebind();
                    c.Dispose();
                })
                .OnComplete((c) =>
                {
                    // The canceled guard keeps completion from marking a cancelled rebind as
                    // modified.
                    if (c.canceled)
                        return;
                    
                    // Only a completed rebind adds the action to modifyList, flags the window as
                    // modified and refreshes its reset button.
                    modifyList.Add(curInputActionRebindInfo.InputActionConfig.ActionType);
                    settingWindow.IsModify = true;
                    settingWindow.RefreshResetBtn();
                    CancelRebind();
                    c.Dispose();
                }).Start();
            
            
        }

        private void CancelRebind()
        {
            // Uses Unity's object check, so a destroyed row is skipped; both fields are cleared
            // either way.
            if (curInputActionRebindInfo?.InputBindElement)
            {
                curInputActionRebindInfo.InputBindElement.SetWaitInputState(false);
            }
            curInputActionRebindInfo = null;
            curRebindOperation = null;
        }

        private void OnDisable()
        {
            // Leaving the page stops any waiting rebind, and CancelRebind then clears state even
            // when no operation existed.
            curRebindOperation?.Cancel();
            CancelRebind();
        }

        #region ISettingWindowPart 接口实现

        public bool NeedResetBtn => true;

        /// <summary>
        /// True while any changed action waits in modifyList.
        /// </summary>
        public bool CanReset => modifyList.Count > 0;

        public void InitWindow(SettingWindow settingWindow)
        {
            this.settingWindow = settingWindow;
        }

        public bool BigBack()
        {
            // The window receives false while a row is still waiting for a key.
            if (curInputActionRebindInfo != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies each modified clone onto its live actions, then saves the overrides of the whole
        /// PlayerInputControl as JSON into the modify value. An empty modifyList skips the save.
        /// </summary>
        public void OnApply()
        {
            if (modifyList.Count <= 0)
                return;
            
            foreach (ActionType actionType in modifyList)
            {
                if (inputActionDict.TryGetValue(actionType, out var rebindInfo))
                {
                    // The override goes to every action the config names, not only RawInputActions[0],
                    // the one the clone was taken from.
                    foreach (InputAction rawInputAction in rebindInfo.RawInputActions)
                        InputUIUtil.ApplyBindingOverride(rawInputAction,rebindInfo.InputActionInstance);
                }
            }
            // Cleared before the overrides are serialised, so CanReset turns false once the
            // changes are applied.
            modifyList.Clear();

            var inputSettings = Singleton<GameSettingManager>.Instance.GameSettings.InputSettings;
            var inputBindingOverridesAsJson =
                Singleton<InputManager>.Instance.PlayerInputControl.SaveBindingOverridesAsJson();
            inputSettings.Binding.SetModifyValue(inputBindingOverridesAsJson);
        }

        public void OnRefreshUI()
        {
            var inputSettings = Singleton<GameSettingManager>.Instance.GameSettings.InputSettings;
            // The gamepad toggle is always hidden; each of the other three toggles writes its
            // ModifyValue and sets settingWindow.IsModify when changed.
            enableGamePad.gameObject.SetActive(false);
            // Showing the tab control here on standalone pairs with OnEnable hiding it on other
            // platforms.
            if (PlatformUtil.IsStandalone())
                tabControl.gameObject.SetActive(true);
            enableAdsorption.SetData(FrameworkNs.Framework.I18nMgr.GetText("启用吸附"),inputSettings.EnableAdsorption.ModifyValue,v=>{inputSettings.EnableAdsorption.SetModifyValue(v);settingWindow.IsModify = true;});
            autoEnterSubInspector_UI.gameObject.SetActive(true);
            autoEnterSubInspector_UI.SetData(FrameworkNs.Framework.I18nMgr.GetText("选择家具后自动进入家具详情页"),inputSettings.AutoEnterSubInspector.ModifyValue,v=>{inputSettings.AutoEnterSubInspector.SetModifyValue(v);settingWindow.IsModify = true;});
            autoZoomAutoZoomInFurnitureBuilder_UI.SetData(FrameworkNs.Framework.I18nMgr.GetText("建造家具时自动聚焦相机"),inputSettings.AutoZoomInFurnitureBuilder.ModifyValue,v=>{inputSettings.AutoZoomInFurnitureBuilder.SetModifyValue(v);settingWindow.IsModify = true;});
        }

        public void OnSwitchPart()
        {
            
        }

        public void OnRevert()
        {
            // Only modified rows are rebuilt: each clone is replaced with a fresh copy of its
            // first live action, which drops unapplied edits, and its row is refreshed.
            foreach (ActionType actionType in modifyList)
            {
                if (inputActionDict.TryGetValue(actionType, out var rebindInfo))
                {
                    rebindInfo.InputActionInstance = rebindInfo.RawInputActions[0].Clone();
                    rebindInfo.InputBindElement.Refresh();
                }
            }
            modifyList.Clear();
        }
        
        public void Reset()
        {
            modifyList.Clear();
            // Settings are reset and saved first; then every row, modified or not, gets a new
            // clone of its first live action.
            Singleton<GameSettingManager>.Instance.GameSettings.InputSettings.Reset();
            Singleton<GameSettingManager>.Instance.SaveSetting();
            
            foreach ((ActionType actionType, InputActionRebindInfo rebindInfo) in inputActionDict)
            {
                rebindInfo.InputActionInstance = rebindInfo.RawInputActions[0].Clone();
                rebindInfo.InputBindElement.Refresh();
            }
        }
        #endregion
        
    }
}
