using UnityEngine;
using XNode;

namespace MathfGraph
{
    /// <summary>
    /// The order of members is their stored value; reordering would remap saved data.
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// 招生约束
        /// </summary>
        RecruitCondition,

        /// <summary>
        /// 世界约束
        /// </summary>
        GlobalCondition,

        /// <summary>
        /// 分支节点
        /// </summary>
        ConditionSelector

    }

    interface I_ConditionNode 
    {
        string GetReason();
    }
}
