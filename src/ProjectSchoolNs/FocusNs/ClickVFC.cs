/*
 * Virtual focus controller that raises OnConfirm from two ButtonAB bindings sharing one callback.
 * The Confirm key is described for gamepads, and the left mouse button is described for keyboard
 * and mouse. The mouse binding also gets a point-down handler.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs;
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using System;
    using UnityEngine;

    [Serializable]
    public class ClickVFC : VirtualFocusController
    {
        private IActionBindHandle<ButtonAB> confirmHandle;

        private IActionBindHandle<ButtonAB> leftClickHandle;

        public event Action OnConfirm;

        protected override void OnInitController()
        {
            confirmHandle = this.ReqActionBind<ButtonAB>(true);
            confirmHandle.ActionBind.Init(ButtonKeyType.Confirm);
            // The label is looked up through I18nMgr at init, and the looked-up text is wrapped,
            // rather than the raw key being passed as the other files do.
            confirmHandle.ActionBind.SetDescription(new ActionDescriptionInfo()
            {
                DescI18n = new I18nText(Framework.I18nMgr.GetText("确定")),
                DeviceMask = InputDeviceMask.Gamepad
            });
            confirmHandle.ActionBind.SetCallback(OnTrigger);

            leftClickHandle = this.ReqActionBind<ButtonAB>(true);
            leftClickHandle.ActionBind.Init(ButtonKeyType.LeftMouseButton);
            leftClickHandle.ActionBind.SetDescription(new ActionDescriptionInfo()
            {
                DescI18n = new I18nText(Framework.I18nMgr.GetText("左键点击")),
                DeviceMask = InputDeviceMask.KeyboardMouse
            });
            // Only the mouse binding gets ButtonAB.PointDownIH. The confirm binding keeps whatever
            // handler Init gives it.
            leftClickHandle.ActionBind.SetHandler(new ButtonAB.PointDownIH());
            leftClickHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            OnConfirm?.Invoke();
        }
    }
}
