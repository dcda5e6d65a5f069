#nullable enable
namespace Zennerix.MissionSystem
{
    /// <summary>
    /// NodeStateData keeps one reference for the node's life, so WriteToStateData must fill it in
    /// place, never replace it.
    /// </summary>
    public interface IMissionGraphNode
    {
        /// <summary>
        /// 节点唯一Id
        /// </summary>
        long NodeId { get; }
        /// <summary>
        /// 节点状态数据
        /// </summary>
        MissionGraphNodeStateData NodeStateData { get; }
        /// <summary>
        /// 初始化时触发，只会触发一次
        /// </summary>
        void InitNode();
        /// <summary>
        /// 节点销毁时触发，只会触发一次
        /// </summary>
        void ReleaseNode();
        /// <summary>
        /// 写入数据到节点状态数据，节点状态数据的引用不会变动，直接写入节点状态数据的数据即可
        /// </summary>
        void WriteToStateData();
        /// <summary>
        /// 从节点状态数据读取数据
        /// </summary>
        void ReadFromStateData();
    }
}
