/*
 * Runs a chain of flow node behaviours, one step per Update. It starts from a graph's root node or
 * from a given flow node and resets each node to waiting before it runs. When the current node
 * reports End after its update, the chain advances along the node's chosen output port. A null
 * next node stops the chain. End breaks whichever node is still current.
 */
using CharacterBehaviour;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    public class CharacterSubBehaviour : ICharacterSubBehaviour
    {
        private readonly ICharacterBehaviourGraphBehaviour behaviour;
        private ICharacterBehaviorFlowNodeBehaviour currentNodeBehaviour;

        public ICharacterBehaviourGraphBehaviour Behaviour => behaviour;

        public CharacterSubBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            behaviour = characterBehaviourGraphBehaviour;
            currentNodeBehaviour = characterBehaviourGraphBehaviour.RootNodeBehaviour;
            currentNodeBehaviour?.ResetState();
        }

        public CharacterSubBehaviour(
            ICharacterBehaviorFlowNodeBehaviour characterBehaviorFlowNodeBehaviour)
        {
            currentNodeBehaviour = characterBehaviorFlowNodeBehaviour;
            behaviour = characterBehaviorFlowNodeBehaviour.CharacterBehaviourGraphBehaviour;
            currentNodeBehaviour?.ResetState();
        }

        public ICharacterBehaviorFlowNodeBehaviour CurrentNodeBehaviour => currentNodeBehaviour;

        public void Update()
        {
            if (currentNodeBehaviour == null)
            {
                return;
            }

            currentNodeBehaviour.Update();
            if (currentNodeBehaviour.State == NodeBehaviourState.End)
            {
                // The chain advances in the same call as the ending update, but the next node is
                // only started by the following Update.
                currentNodeBehaviour = currentNodeBehaviour.GetNextNodeBehaviour();
                currentNodeBehaviour?.ResetState();
            }
        }

        public void End()
        {
            currentNodeBehaviour?.Break();
        }
    }
}
