using BehaviourNs;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 角色行为节点操作接口
    /// </summary>
    public interface ICharacterBehaviourNodeOperator:INodeOperator
    {
        //角色行为图
        CharacterBehaviour.CharacterBehaviourGroupV2 Graph { get; }
    }
}
