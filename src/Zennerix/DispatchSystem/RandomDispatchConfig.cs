/*
 * Asset that only stores data for random dispatch: a count curve, a level range curve and a
 * weighted list of events.
 */
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 随机派遣：同时进行的随机事件数随学校发展程度变化（countCurve），
    /// 可抽的事件等级范围随学校等级变化（levelCurve 的上下限），各事件的权重随发展程度变化
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MiniGame/Dispatch/RandomDispatchConfig", fileName = "RandomDispatchConfig")]
    public class RandomDispatchConfig : ScriptableObject
    {
        /// <summary>
        /// Defaults to a flat curve with value 1 across time 0 to 1.
        /// </summary>
        public AnimationCurve countCurve = AnimationCurve.Constant(0, 1, 1);
        public ParticleSystem.MinMaxCurve levelCurve;
        public CurveRandomList<DispatchEventV2> events = new CurveRandomList<DispatchEventV2>();
    }
}
