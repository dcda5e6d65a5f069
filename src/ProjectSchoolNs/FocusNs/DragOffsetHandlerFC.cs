/*
 * Turns right-stick input into an offset for a DragOffsetHandler. Each trigger that has a
 * direction can flip either axis, clamps the vector to length 1, and passes it to NotifyOffset
 * scaled per axis by scale and by unscaled frame time. Because of the unscaled time, the offset
 * still moves when Time.timeScale is 0.
 */
using System;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [UnityEngine.AddComponentMenu("FC/DragOffsetHandlerFC")]
    [FocusProxyTarget(typeof(DragOffsetHandler), ComponentField = "component")]
    public class DragOffsetHandlerFC : FocusController<DragOffsetHandler>
    {
        /// <summary>
        /// Defaults to the right stick, checked in the horizontal direction, with a description
        /// text.
        /// </summary>
        [UnityEngine.SerializeField] private KeyConfigRef<AxisKeyConfig> keyConfig = new KeyConfigRef<AxisKeyConfig>
        {
            KeyConfig = new AxisKeyConfig
            {
                AxisActionType = AxisActionType.RightStick,
                ActionDescriptionInfo = new ActionDescriptionInfo
                {
                    DescI18n = new I18nText("旋转")
                },
                DirectionType = CheckDirectionType.Horizontal
            }
        };

        [UnityEngine.SerializeField] bool reverseHorizontal;
        [UnityEngine.SerializeField] bool reverseVeritcal;

        [UnityEngine.SerializeField] private Vector2 scale = Vector2.one;

        private IActionBindHandle<AxisAB> axisHandle;

        protected override void OnInitController()
        {
            axisHandle = this.ReqActionBind<AxisAB>(true);
            axisHandle.ActionBind.Init(keyConfig);
            axisHandle.ActionBind.SetHandler(new BaseAxisAB.TriggerIH());
            axisHandle.ActionBind.SetCallback(OnTrigger);
        }

        void OnTrigger(AxisEventArgs eventargs)
        {
            // Events with no direction are dropped, so NotifyOffset is not called for them.
            if (eventargs.DirectionType == DirectionType.None)
            {
                return;
            }

            // Zero components are left as they are; with reverseHorizontal set, x = 0.4 becomes
            // -0.4.
            if (!Mathf.Approximately(eventargs.Value.x, 0f) && reverseHorizontal)
            {
                eventargs.Value.x = -eventargs.Value.x;
            }

            if (!Mathf.Approximately(eventargs.Value.y, 0f) && reverseVeritcal)
            {
                eventargs.Value.y = -eventargs.Value.y;
            }

            var offset = new Vector2(eventargs.Value.x, eventargs.Value.y);
            if (offset.magnitude >= 1)
            {
                offset.Normalize();
            }

            // Vector2 multiplication is per component, so (1,0) with scale (2,1) at 0.016 s gives
            // (0.032,0).
            component.NotifyOffset(offset * scale * Time.unscaledDeltaTime);
        }
    }
}
