/*
 * Turns a navigate-style zoom bind into zoom notifications on InputModule, passing on only the
 * direction of each event.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using UnityEngine;
using ActionBindNs = ProjectSchoolNs.InputNs.ActionBindNs;
using PresetNs = ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/ControlZoomCameraFC")]
    public class ControlZoomCameraFC : FocusController
    {
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.NavigateKeyConfig> zoomKCR;
        [SerializeField]
        private bool reverse;
        private IActionBindHandle<ActionBindNs.NavigateAB> zoomABH;

        protected override void OnInitController()
        {
            zoomABH = this.ReqActionBind<ActionBindNs.NavigateAB>(true);
            zoomABH.ActionBind.Init(zoomKCR);
            zoomABH.ActionBind.SetCallback(new ActionBindNs.NavigateAB.TriggerEvent(OnTriggerZoom));
        }
        /// <summary>
        /// IsPositive is passed on as it is, or inverted when reverse is set, so the same bind can
        /// zoom either way round.
        /// </summary>
        private void OnTriggerZoom(ActionBindNs.NavigateEventArgs eventargs)
        {
            Module<InputModule>.Instance.NotifyZoomView(reverse ? !eventargs.IsPositive : eventargs.IsPositive);
        }
    }
}
