/*
 * Binds a serialized button config at init and, when it fires, calls SwitchTime on the time
 * control widget of the main panel, reached through the UI_Main singleton.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FC/ControlSwitchTimeFC")]
    public class ControlSwitchTimeFC : FocusController
    {
        [UnityEngine.SerializeField] protected ButtonKeyConfig switchTimeButtonKeyConfig;

        IActionBindHandle<ButtonAB> switchTimeHandle;

        protected override void OnInitController()
        {
            switchTimeHandle = this.ReqActionBind<ButtonAB>(true);
            switchTimeHandle.ActionBind.Init(switchTimeButtonKeyConfig);
            switchTimeHandle.ActionBind.SetCallback(OnSwitchTime);
        }

        void OnSwitchTime()
        {
            UI_Main.Instance.uiMainPanel.TimeControlWidgetUI.SwitchTime();
        }
    }
}
