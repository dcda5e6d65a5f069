/*
 * Graph node that clears all of the character's behaviours and ends at once.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using PlaceFinderTools;
using UnityEngine;
using FrameworkNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeTint(.7f, .3f, .3f)]
    [NodeWidth(300)]
    public class ClearBehaviourNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ClearBehaviourNodeBehaviour();
        }


        public class ClearBehaviourNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ClearBehaviourNode>
        {
            protected override string OnGetState()
            {
                // Fixed description of what the node is doing, reported while it runs.
                return "正在打消念头";
            }
            protected override void OnStart()
            {
                // Ends without setting an output name, and the node declares no output ports.
                CharacterEntity.ClearAllBehaviour();
                End();
            }
        }
    }

}
