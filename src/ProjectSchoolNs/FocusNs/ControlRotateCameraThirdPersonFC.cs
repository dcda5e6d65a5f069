/*
 * Feeds Cinemachine's axis input from a right-stick action bind while this controller is enabled,
 * and from the Mouse X and Mouse Y axes otherwise. OnTrigger turns each stick event into a scaled,
 * optionally inverted direction stored in dir, which GetAxisValue returns to Cinemachine. Enabling
 * and disabling zero dir so no old rotation carries over.
 */
using Cinemachine;
using ProjectSchoolNs.InputNs;
using UnityEngine;
using ActionBindNs = ProjectSchoolNs.InputNs.ActionBindNs;
using PresetNs = ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.FocusNs

{
    [AddComponentMenu("FC/ControlRotateCameraThirdPersonFC")]
    public class ControlRotateCameraThirdPersonFC : FocusController, AxisState.IInputAxisProvider
    {
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.AxisKeyConfig> keyConfig = new()
        {
            KeyConfig = new ActionBindNs.AxisKeyConfig(ActionBindNs.AxisActionType.RightStick)
            {
                ActionDescriptionInfo = new ActionBindNs.ActionDescriptionInfo()
                {
                    DescI18n = new I18nText("旋转视角"),
                },
                DirectionType = ActionBindNs.CheckDirectionType.Full,
            }
        };

        [SerializeField]
        private bool reverseVertical = true;

        [SerializeField]
        private bool reverseHorizontal = false;

        [SerializeField]
        private Vector2 offset = Vector2.one;//默认
        private IActionBindHandle<ActionBindNs.AxisAB> axisHandle;
        private Vector2 dir;

        protected override void OnInitController()
        {
            axisHandle = this.ReqActionBind<ActionBindNs.AxisAB>(true);
            axisHandle.ActionBind.Init(keyConfig);
            axisHandle.ActionBind.SetHandler(new ActionBindNs.BaseAxisAB.TriggerIH());
            axisHandle.ActionBind.SetCallback(new ActionBindNs.AxisAB.TriggerEvent(OnTrigger));
        }

        protected override void OnEnableController()
        {
            base.OnEnableController();
            dir = Vector2.zero;
        }
        protected override void OnDisableController()
        {
            dir = Vector2.zero;
            base.OnDisableController();
        }
        /// <summary>
        /// Starts from zero on each event, so a None direction or a near-zero component stops
        /// rotation on that axis. Example: value (0.5, 0.8) with reverseVertical true and offset
        /// (1, 1) gives dir (0.5, -0.8).
        /// </summary>
        private void OnTrigger(ActionBindNs.AxisEventArgs eventargs)
        {
            dir = Vector2.zero;
            if (eventargs.DirectionType == ActionBindNs.DirectionType.None)
                return;
            if (!Mathf.Approximately(eventargs.Value.x, 0))
                dir.x = (reverseHorizontal ? -eventargs.Value.x : eventargs.Value.x) * offset.x;
            if (!Mathf.Approximately(eventargs.Value.y, 0))
                dir.y = (reverseVertical ? -eventargs.Value.y : eventargs.Value.y) * offset.y;
        }
        /// <summary>
        /// Axis 0 is horizontal. While enabled, every other index returns dir.y; while disabled,
        /// indices past 1 return 0.
        /// </summary>
        public float GetAxisValue(int axis)
        {
            if (!isEnabled)
            {
                return axis switch
                {
                    0 => CinemachineCore.GetInputAxis("Mouse X"),
                    1 => CinemachineCore.GetInputAxis("Mouse Y"),
                    _ => 0,
                };
            }
            return axis switch
            {
                0 => dir.x,
                _ => dir.y,
            };
        }
    }
}
