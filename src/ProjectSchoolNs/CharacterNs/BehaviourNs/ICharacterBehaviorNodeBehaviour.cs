/*
 * Character behaviour graph node that combines the generic node behaviour and node operator
 * contracts and adds a reference to a character behaviour graph behaviour.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 角色行为图节点
    /// </summary>
    public interface ICharacterBehaviorNodeBehaviour : INodeBehaviour, ICharacterBehaviourNodeOperator
    {
        ICharacterBehaviourGraphBehaviour CharacterBehaviourGraphBehaviour { get;}
    }
}
