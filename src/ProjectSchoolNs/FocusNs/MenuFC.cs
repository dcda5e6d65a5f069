/*
 * Binds the start-type button to pausing the UI module singleton while this controller is active.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/MenuFC")]
    public class MenuFC : FocusController
    {
        [SerializeField] protected KeyConfigRef<ButtonKeyConfig> buttonKeyConfig =
            new KeyConfigRef<ButtonKeyConfig>() { KeyConfig = new ButtonKeyConfig(ButtonKeyType.Start, new I18nText("菜单")) };
        
        private IActionBindHandle<ButtonAB> buttonHandle;

        protected override void OnInitController()
        {
            // Requested without the false argument that other controllers pass for bindings they
            // gate themselves, and nothing in this class shuts it down.
            buttonHandle = this.ReqActionBind<ButtonAB>();
            buttonHandle.ActionBind.Init(buttonKeyConfig);
            buttonHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            Module<UIModule>.Instance.Pause();
        }
    }
}
