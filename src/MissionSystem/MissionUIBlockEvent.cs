#nullable enable

namespace MissionSystem
{
    public enum MissionUIBlockEvent
    {
        OnAddCondition, // 增加约束条件
        OnRemoveCondition, // 移除约束条件
        OnRemoveUIBlock, //移除当前 UIBlock函数壳
    }
}
