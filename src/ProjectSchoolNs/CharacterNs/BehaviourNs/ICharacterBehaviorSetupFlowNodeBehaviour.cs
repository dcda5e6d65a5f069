/*
 * Setup and Shutdown pair for flow nodes that need install and removal steps.
 */
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    //角色行为流程节点安装完成/移除接口
    public interface ICharacterBehaviorSetupFlowNodeBehaviour
    {
        void Setup();
        void Shutdown();
    }
}
