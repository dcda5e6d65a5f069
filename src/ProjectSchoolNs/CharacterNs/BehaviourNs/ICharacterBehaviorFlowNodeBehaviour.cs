using BehaviourNs;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 角色行为图节点 : 流程行行为
    /// </summary>
    public interface ICharacterBehaviorFlowNodeBehaviour : ICharacterBehaviorNodeBehaviour, IBootableNodeBehaviour
    {
        /// <summary>
        /// 节点状态
        /// </summary>
        NodeBehaviourState State { get; }

        /// <summary>
        /// 输出节点名字
        /// 分支节点用于判断使用哪个分支主干
        /// 线性节点使用当前节点名字
        /// </summary>
        string OutPutNodeName { get; }

        /// <summary>
        /// 重置状态 [Start状态]
        /// </summary>
        void ResetState();

        /// <summary>
        /// Json序列化保存节点状态动态数据
        /// </summary>
        /// <returns></returns>
        string GetState();

        /// <summary>
        /// 流程节点状态更新
        /// 执行节点功能
        /// </summary>
        void Update();

        /// <summary>
        /// 当流程执行完毕才会调用
        /// 流程节点
        /// </summary>
        void Pause();

        /// <summary>
        /// 当流程执行完毕才会调用
        /// 流程节点
        /// </summary>
        void Resume();

        /// <summary>
        /// 打断或转向 
        /// </summary>
        void Break();
    }
}
