/*
 * Moves a ColorSelectionBlock's position from a free-navigation axis. Each trigger clamps the
 * input vector to length 1 and scales it by a smoothed speed and the event delta time.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FE/ColorSelectionBlockFE")]
    public class ColorSelectionBlockFE : SelectableFE
    {
        [UnityEngine.SerializeField] private SmoothValue smoothValue;
        [UnityEngine.SerializeField] private AxisActionType navActionType;
        [UnityEngine.SerializeField][InitComponent(InitComponentAttribute.FindType.Child)] private ColorSelectionBlock colorSelectionBlock;
        [UnityEngine.SerializeField] private ActionDescriptionInfo modifyValueDescInfo;

        private IActionBindHandle<FreeNavAB> actionBindHandle;

        protected override void OnInitController()
        {
            actionBindHandle = this.ReqActionBind<FreeNavAB>(true);
            actionBindHandle.ActionBind.NavActionType = navActionType;
            actionBindHandle.ActionBind.SetDescription(modifyValueDescInfo);
            actionBindHandle.ActionBind.SetCheckDirectionType(CheckDirectionType.Full);
            actionBindHandle.ActionBind.SetCallback(OnTrigger);
        }

        void OnTrigger(FreeNavEventArgs eventargs)
        {
            // Vectors of length 1 or more are normalized and shorter ones are kept, so (1,1)
            // becomes about (0.707,0.707) while (0.3,0) passes through unchanged.
            eventargs.Value = eventargs.Value.magnitude >= 1 ? eventargs.Value.normalized : eventargs.Value;
            var delta = InputManager.Instance.EventDeltaTime;
            // smoothValue is advanced by delta once per trigger, and its result is multiplied by
            // delta again, so each step is direction × speed × delta.
            colorSelectionBlock.UpdatePos(eventargs.Value * (smoothValue.Update(delta) * delta));
        }
    }
}
