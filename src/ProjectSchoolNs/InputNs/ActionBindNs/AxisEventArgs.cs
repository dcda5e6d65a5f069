/*
 * Carries axis event data: lifecycle phase, trigger count, current value and its change, plus a
 * dominant direction derived from Value.
 */
using UnityEngine;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 轴向事件参数
    /// </summary>
    public class AxisEventArgs : InputActionEventArgs
    {
        /// <summary>
        /// 事件的生命周期函数类型
        /// </summary>
        public EventLifeCycleType LifeCycle;

        /// <summary>
        /// 当前事件触发次数
        /// </summary>
        public int TriggerCount;

        /// <summary>
        /// 值，根据当前按下的轴向 x，y 分别得到范围是 0-1 或者 -1~0
        /// 当前轴向点击的方向
        /// </summary>
        public Vector2 Value;

        /// <summary>
        /// 差值向量值
        /// </summary>
        public Vector2 DeltaValue;

        /// <summary>
        /// 方向类型
        /// </summary>
        public DirectionType DirectionType
        {
            get
            {
                // Both components approximately zero gives None; a tiny non-zero value such as
                // (0.001, 0) still yields a direction.
                if (Mathf.Approximately(Value.x, Value.y) && Mathf.Approximately(Value.x, 0))
                {
                    return DirectionType.None;
                }

                float xAbsValue = Mathf.Abs(Value.x);
                float yAbsValue = Mathf.Abs(Value.y);

                // Ties go to the horizontal axis: (0.5, -0.5) gives Right, while (-0.3, 0.8) gives
                // Up.
                if (xAbsValue >= yAbsValue)
                {
                    return Value.x > 0 ? DirectionType.Right : DirectionType.Left;
                }

                return Value.y > 0 ? DirectionType.Up : DirectionType.Down;
            }
        }
    }
}
