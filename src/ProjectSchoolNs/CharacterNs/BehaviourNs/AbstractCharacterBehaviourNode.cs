/*
 * The abstract base for character behaviour graph nodes. It exposes the owning graph as the
 * character group type and stores a time mode. Its sealed behaviour factory passes the graph
 * behaviour, cast to the character interface, to a subclass factory. It then binds the result to
 * that graph behaviour and this node. Port value lookup is sealed to the base implementation.
 */
using BehaviourNs;
using XNode;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 角色行为节点 所有的行为节点都由此类衍生
    /// </summary>
    public abstract class AbstractCharacterBehaviourNode : ExecutableNode, ICharacterBehaviourNodeOperator
    {
        /// <summary>
        /// 时间类型
        /// </summary>
        public enum TimeMode
        {
            scaledtime,
            unscaledTime,
        }

        /// <summary>
        /// 行为图对象
        /// </summary>
        public CharacterBehaviour.CharacterBehaviourGroupV2 Graph => graph as CharacterBehaviour.CharacterBehaviourGroupV2;

        /// <summary>
        /// 时间类型
        /// </summary>
        [HideInNodeUI] public TimeMode timeMode;

        protected sealed override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            // If graphBehaviour is not a character graph behaviour, the subclass receives null.
            // The binding on the next line still receives the uncast graph behaviour.
            var behaviour = OnCreateBehaviour(graphBehaviour as ICharacterBehaviourGraphBehaviour);
            behaviour.InitGraphBehaviourAndNode(graphBehaviour, this);
            return behaviour;
        }

        protected abstract ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour);

        protected sealed override object OnGetValue(NodePort port)
        {
            return base.OnGetValue(port);
        }
    }
}
