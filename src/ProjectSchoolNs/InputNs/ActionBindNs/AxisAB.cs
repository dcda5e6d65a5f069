/*
 * Configures a base axis bind from an axis key config and maps its axis type onto one of the
 * static UI navigation actions. The Init overloads narrow step by step from a config reference to
 * raw values, which land in fields shared with the base class. OnInit then reads the stored axis
 * type, so Init has to run before OnInit for the mapping to match the config. With no other
 * handler, the bind uses an interval-trigger handler.
 */
using ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public class AxisAB : BaseAxisAB
    {
        private AxisActionType axisActionType;
        public AxisActionType AxisActionType => axisActionType;
        public void Init(KeyConfigRef<AxisKeyConfig> keyConfig)
        {
            this.Init(keyConfig.GetKeyConfig());
            // Flag is copied from the reference after Init, since AxisKeyConfig itself carries no
            // flag.
            Flag = keyConfig.Flag;
        }
        public void Init(AxisKeyConfig axisKeyConfig)
        {
            this.Init(axisKeyConfig.AxisActionType, axisKeyConfig.DirectionType, axisKeyConfig.ActionDescriptionInfo);
        }
        public void Init(AxisActionType axisActionType, CheckDirectionType checkDirectionType, ActionDescriptionInfo actionDescriptionInfo)
        {
            this.axisActionType = axisActionType;
            this.checkDirectionType = checkDirectionType;
            this.actionDescriptionInfo = actionDescriptionInfo;
        }
        protected override bool TryGetDefaultInteractionHandler(out IActionBindInteractionHandler<BaseAxisAB> interactionHandler)
        {
            interactionHandler = new BaseAxisAB.IntervalTriggerIH();
            return true;
        }
        protected override void OnInit()
        {
            switch (AxisActionType)
            {
                case AxisActionType.LeftAll: inputAction = playerInputControl.StaticUIBind.LeftNavigate; break;
                case AxisActionType.LeftStick: inputAction = playerInputControl.StaticUIBind.LeftStickNavigate; break;
                case AxisActionType.LeftDPad: inputAction = playerInputControl.StaticUIBind.DPadNavigate; break;
                case AxisActionType.RightStick: inputAction = playerInputControl.StaticUIBind.RightStickNavigate; break;
                // Axis types without a case get no input action.
                default: inputAction = null; break;
            }
        }
    }
}
