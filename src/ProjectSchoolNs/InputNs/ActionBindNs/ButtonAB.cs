/*
 * Wraps one button input action as a bind. It chooses the action from a button key type or a
 * custom action name, fills in a default description for a few keys, and installs the interaction
 * handler named by the config. Init(KeyConfigRef) feeds Init(ButtonKeyConfig), which feeds
 * Init(ButtonKeyType, desc), and the key-type path reads playerInputControl, so it has to be
 * assigned before that call. The stored action is exposed through the GetInputAction override.
 * GetButtonInputAction is static and is also used by NavigateAB to resolve its button pairs.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public class ButtonAB : BaseButtonAB
    {
        private ButtonKeyType keyType;
        public ButtonKeyType KeyType => keyType;
        /// <summary>
        /// Null when the key type has no mapping.
        /// </summary>
        private InputAction inputAction;
        public void Init(KeyConfigRef<ButtonKeyConfig> keyConfigRef)
        {
            Init(keyConfigRef.GetKeyConfig());
            // Flag comes from the reference, not from the config, and is set after the config has
            // been applied.
            Flag = keyConfigRef.Flag;
        }
        /// <summary>
        /// A None-key bind gets a NoneIH handler, which this property treats as not displayable;
        /// any other handler is displayable.
        /// </summary>
        public override bool CanDisplay => Handler is not NoneIH;
        public void Init(ButtonKeyConfig buttonKeyConfig)
        {
            // A null config leaves the bind untouched.
            if (buttonKeyConfig == null) return;
            // None keys get no input action and no default priority; only the description and a
            // NoneIH handler are set.
            if (buttonKeyConfig.KeyType == ButtonKeyType.None)
            {
                this.actionDescriptionInfo = buttonKeyConfig.ActionDescriptionInfo;
                this.SetHandler(new NoneIH());
                return;
            }
            Init(buttonKeyConfig.KeyType, buttonKeyConfig.ActionDescriptionInfo);
            switch (buttonKeyConfig.HandlerType)
            {
                // No handler is set here, so any handler already on the bind stays.
                case InteractionHandlerType.None:
                    break;
                case InteractionHandlerType.Click:
                    SetHandler(new ClickIH());
                    break;
                case InteractionHandlerType.DoubleClick:
                    SetHandler(new DoubleClickIH());
                    break;
                case InteractionHandlerType.LongPress:
                    SetHandler(new LongPressTriggerIH
                    {
                        KeepTime = buttonKeyConfig.LongPressTime,
                    });
                    break;
                case InteractionHandlerType.Interval:
                    SetHandler(new IntervalTriggerIH
                    {
                        Config = buttonKeyConfig.IntervalConfig
                    });
                    break;
                case InteractionHandlerType.Combo1Click:
                    SetHandler(new Combo1ClickIH
                    {
                        ModifierAction = GetButtonInputAction(playerInputControl, buttonKeyConfig.Modifier1KeyType),
                    });
                    break;
            }
        }

        /// <summary>
        /// Stores the key and its action, then fills in the description. A supplied desc always
        /// wins. Otherwise Confirm, Cancel, Back and the three mouse buttons get a built-in text
        /// shown in detail, and every other key keeps desc even when it is null.
        /// </summary>
        public void Init(ButtonKeyType keyType, ActionDescriptionInfo desc = null)
        {
            this.keyType = keyType;
            this.inputAction = GetButtonInputAction(playerInputControl, keyType);
            switch (keyType)
            {
                case ButtonKeyType.Confirm:
                    actionDescriptionInfo = desc != null ? desc : new ActionDescriptionInfo
                    {
                        DescI18n = new I18nText("确定"),
                        DisplayType = DisplayType.ShowDetails,
                    };
                    break;
                case ButtonKeyType.Cancel:
                    actionDescriptionInfo = desc != null ? desc : new ActionDescriptionInfo
                    {
                        DescI18n = new I18nText("取消"),
                        DisplayType = DisplayType.ShowDetails,
                    };
                    break;
                case ButtonKeyType.Back:
                    actionDescriptionInfo = desc != null ? desc : new ActionDescriptionInfo
                    {
                        DescI18n = new I18nText("返回"),
                        DisplayType = DisplayType.ShowDetails,
                    };
                    break;

                // Mouse descriptions are resolved through I18nMgr at this point and stored via
                // Desc as a raw text value, rather than as a keyed I18nText like the three keys
                // above. Their device mask limits them to keyboard and mouse.
                case ButtonKeyType.LeftMouseButton:
                    actionDescriptionInfo = desc != null ? desc : new ActionDescriptionInfo
                    {
                        Desc = Framework.I18nMgr.GetText("左键点击"),
                        DisplayType = DisplayType.ShowDetails,
                        DeviceMask = InputDeviceMask.KeyboardMouse
                    };
                    break;
                case ButtonKeyType.RightMouseButton:
                    actionDescriptionInfo = desc != null ? desc : new ActionDescriptionInfo
                    {
                        Desc = Framework.I18nMgr.GetText("右键点击"),
                        DisplayType = DisplayType.ShowDetails,
                        DeviceMask = InputDeviceMask.KeyboardMouse
                    };
                    break;
                case ButtonKeyType.MiddleMouseButton:
                    actionDescriptionInfo = desc != null ? desc : new ActionDescriptionInfo
                    {
                        Desc = Framework.I18nMgr.GetText("中键点击"),
                        DisplayType = DisplayType.ShowDetails,
                        DeviceMask = InputDeviceMask.KeyboardMouse
                    };
                    break;
                default:
                    actionDescriptionInfo = desc;
                    break;
            }
            // Priority is computed last, once key type, action and description hold their final
            // values, so whatever the utility reads from this bind is already up to date.
            Priority = ActionBindUtil.GetActionBindDefaultPriority(this);
        }

        /// <summary>
        /// Binds an arbitrary action looked up by name or id. The key type is marked Custom, so
        /// GetButtonInputAction is not used and no default description applies.
        /// </summary>
        public void Init(string actionNameOrId, ActionDescriptionInfo desc)
        {
            keyType = ButtonKeyType.Custom;
            actionDescriptionInfo = desc;
            inputAction = playerInputControl.FindAction(actionNameOrId);
            Priority = ActionBindUtil.GetActionBindDefaultPriority(this);
        }

        protected override void GetInputAction(out InputAction buttonInputAction)
        {
            buttonInputAction = this.inputAction;
        }
        /// <summary>
        /// Maps a key type to an action: mouse buttons come from the UI map, all other listed keys
        /// come from StaticUIBind, and None, Custom or unlisted keys give null.
        /// </summary>
        public static InputAction GetButtonInputAction(PlayerInputControl playerInputControl, ButtonKeyType keyType)
        {
            switch (keyType)
            {
                case ButtonKeyType.Confirm: return playerInputControl.StaticUIBind.Confirm;
                case ButtonKeyType.Cancel: return playerInputControl.StaticUIBind.Cancel;
                // Back and Cancel share the StaticUIBind Cancel action, so both fire from the same
                // input and differ only in their default description text.
                case ButtonKeyType.Back: return playerInputControl.StaticUIBind.Cancel;
                case ButtonKeyType.Special1: return playerInputControl.StaticUIBind.Special1;
                case ButtonKeyType.Special2: return playerInputControl.StaticUIBind.Special2;
                case ButtonKeyType.Select: return playerInputControl.StaticUIBind.Select;
                case ButtonKeyType.Start: return playerInputControl.StaticUIBind.Start;
                case ButtonKeyType.LeftStickPress: return playerInputControl.StaticUIBind.LeftStickPress;
                case ButtonKeyType.RightStickPress: return playerInputControl.StaticUIBind.RightStickPress;
                case ButtonKeyType.LeftShoulder: return playerInputControl.StaticUIBind.LeftShoulder;
                case ButtonKeyType.RightShoulder: return playerInputControl.StaticUIBind.RightShoulder;
                case ButtonKeyType.LeftTrigger: return playerInputControl.StaticUIBind.LeftTrigger;
                case ButtonKeyType.RightTrigger: return playerInputControl.StaticUIBind.RightTrigger;
                case ButtonKeyType.D_Down: return playerInputControl.StaticUIBind.D_Down;
                case ButtonKeyType.D_Up: return playerInputControl.StaticUIBind.D_Up;
                case ButtonKeyType.D_Left: return playerInputControl.StaticUIBind.D_Left;
                case ButtonKeyType.D_Right: return playerInputControl.StaticUIBind.D_Right;
                case ButtonKeyType.LS_Down: return playerInputControl.StaticUIBind.LS_Down;
                case ButtonKeyType.LS_Up: return playerInputControl.StaticUIBind.LS_Up;
                case ButtonKeyType.LS_Left: return playerInputControl.StaticUIBind.LS_Left;
                case ButtonKeyType.LS_Right: return playerInputControl.StaticUIBind.LS_Right;
                case ButtonKeyType.RS_Down: return playerInputControl.StaticUIBind.RS_Down;
                case ButtonKeyType.RS_Up: return playerInputControl.StaticUIBind.RS_Up;
                case ButtonKeyType.RS_Left: return playerInputControl.StaticUIBind.RS_Left;
                case ButtonKeyType.RS_Right: return playerInputControl.StaticUIBind.RS_Right;

                case ButtonKeyType.LeftMouseButton: return playerInputControl.UI.Click;
                case ButtonKeyType.RightMouseButton: return playerInputControl.UI.RightClick;
                case ButtonKeyType.MiddleMouseButton: return playerInputControl.UI.MiddleClick;
                case ButtonKeyType.None:
                default:
                    return null;
            }
        }
    }
}
