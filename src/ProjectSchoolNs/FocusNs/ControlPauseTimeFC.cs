/*
 * Binds a serialized button config at init and, when it fires, calls PauseTime on the time control
 * widget of the main panel, reached through the UI_Main singleton.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FC/ControlPauseTimeFC")]
    public class ControlPauseTimeFC : FocusController
    {
        [UnityEngine.SerializeField] protected ButtonKeyConfig pauseTimeButtonKeyConfig;

        IActionBindHandle<ButtonAB> pauseTimeHandle;

        protected override void OnInitController()
        {
            pauseTimeHandle = this.ReqActionBind<ButtonAB>(true);
            pauseTimeHandle.ActionBind.Init(pauseTimeButtonKeyConfig);
            pauseTimeHandle.ActionBind.SetCallback(OnPauseTime);
        }

        void OnPauseTime()
        {
            UI_Main.Instance.uiMainPanel.TimeControlWidgetUI.PauseTime();
        }
    }
}
