/*
 * Runs a rename widget from a gamepad. Four button bindings activate the input field, clear it,
 * apply the rename or cancel it, and the platform's gamepad text input is shown while the
 * controller is enabled. Enabling locks device switching in the focus manager, and disabling
 * unlocks it and hides the text input, so these two calls must stay paired. While the controller
 * is enabled, Update picks each frame which of the two Confirm-key bindings is set up.
 */
using UnityEngine;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using System;
using FrameworkNs;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/RenameFC")]
    [FocusProxyTarget(typeof(RenameWidget))]
    public class RenameFC : FocusController<RenameWidget>
    {
        /// <summary>
        /// Activate and apply share the Confirm key. Update keeps only one of them set up at a
        /// time, so Confirm activates the field while it is unfocused and applies the rename while
        /// the player is typing.
        /// </summary>
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> activeKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("激活输入"))
        };
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> clearKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Special2, new I18nText("清空"))
        };
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> applyKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("应用"))
        };
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> cancelApplyKeyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Back, new I18nText("取消"))
        };
        
        private IActionBindHandle<ButtonAB> confirmHandle;
        private IActionBindHandle<ButtonAB> clearHandle;
        private IActionBindHandle<ButtonAB> applyHandle;
        private IActionBindHandle<ButtonAB> cancelApplyHandle;

        protected override void OnInitController()
        {
            confirmHandle = ReqActionBind<ButtonAB>();
            confirmHandle.ActionBind.Init(activeKeyConfig);
            confirmHandle.ActionBind.SetCallback(OnConfirm);

            clearHandle = ReqActionBind<ButtonAB>();
            clearHandle.ActionBind.Init(clearKeyConfig);
            clearHandle.ActionBind.SetCallback(OnClear);

            applyHandle = ReqActionBind<ButtonAB>();
            applyHandle.ActionBind.Init(applyKeyConfig);
            applyHandle.ActionBind.SetCallback(OnSubmit);

            cancelApplyHandle = ReqActionBind<ButtonAB>();
            cancelApplyHandle.ActionBind.Init(cancelApplyKeyConfig);
            cancelApplyHandle.ActionBind.SetCallback(OnCancel);

            // Submitting from the input field itself also applies the rename, but
            // OnInputFieldSubmit ignores the submit unless the controller is enabled.
            component.InputField.onSubmit.AddListener(OnInputFieldSubmit);
        }

        private void OnInputFieldSubmit(string arg0)
        {
            if (!isEnabled) return;
            component.ApplyRename();
        }

        protected override void OnEnableController()
        {
            base.OnEnableController();
            Singleton<FocusManager>.Instance.DeviceChangeLock.Lock(this);
            // The gamepad text input is capped at 256 characters by default. If the field has an
            // InputFieldValidator, each length-limit rule overwrites the cap, so the last such
            // rule in the list wins.
            uint maxLimit = 256u;
            if (component.InputField.TryGetComponent<InputFieldValidator>(out var inputFieldValidator))
            {
                foreach (var item in inputFieldValidator.InputFieldValidates)
                {
                    if (item is InputFieldValidateLengthLimit lengthLimit)
                    {
                        maxLimit = Math.Max(0u, (uint)lengthLimit.MaxLimit);
                    }
                }
            }

            // The callback writes the text entered on the platform keyboard back into the field
            // and applies the rename right away.
            Framework.DistributeChannel.Current.ShowGamepadTextInput(component.InputField.text, false, true, null,
            maxLimit, (str) =>
            {
                component.InputField.text = str;
                component.ApplyRename();
            });
        }

        protected override void OnDisableController()
        {
            // Undoes the lock and the text input before the base disable. This is the reverse of
            // OnEnableController, which runs its base call first.
            Singleton<FocusManager>.Instance.DeviceChangeLock.Unlock(this);
            Framework.DistributeChannel.Current.HideGamepadTextInput();
            base.OnDisableController();
        }

        private void OnClear()
        {
            component.InputField.text = "";
        }

        private void OnSubmit()
        {
            component.ApplyRename();
        }

        private void OnCancel()
        {
            component.CancelRename();
        }

        private void OnConfirm()
        {
            component.InputField.ActivateInputField();
        }

        private void Update()
        {
            if (!isEnabled) return;

            if (component.InputField.isFocused)
            {
                confirmHandle.Shutdown();
                applyHandle.Setup();
            }
            else
            {
                applyHandle.Shutdown();
                confirmHandle.Setup();
            }
        }
    }
}
