/*
 * Graph node that ends at once through isGoOutNode when the character's IsGoOut is true and
 * through notGoOutNode otherwise.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using FrameworkNs;
using XNode;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;

namespace CharacterBehaviour
{
    public class CheckIsGoOut : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckIsGoOutBehaviour();
        }
        public Empty isGoOutNode;
        public Empty notGoOutNode;

        public class CheckIsGoOutBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckIsGoOut>
        {
            /// <summary>
            /// Returns a fixed description of what the node is doing, reported while it runs.
            /// </summary>
            protected override string OnGetState()
            {
                return "检查是否已经出门";
            }
            protected override void OnStart()
            {
                // The flag is read once at start, so the branch reflects the state at that moment
                // only.
                OutPutNodeName = CharacterEntity.IsGoOut ? nameof(isGoOutNode) : nameof(notGoOutNode);
                End();
            }
        }
    }

}
