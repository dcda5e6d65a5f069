/*
 * Graph node that asks CharacterModule whether the character may go out and ends at once through
 * goOutNode or cannotGoOutNode.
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
    public class CheckShouldGoOut : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckShouldGoOutBehaviour();
        }
        public Empty goOutNode;
        public Empty cannotGoOutNode;
       bool canGoOut= false;

        public class CheckShouldGoOutBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckShouldGoOut>
        {
            protected override string OnGetState()
            {
                // Returns a fixed description of what the node is doing, reported while it runs.
                return "检查是否可以出门";
            }
            protected override void OnStart()
            {
                // The whole decision is made by CharacterModule.CheckCanGoOut. This node only maps
                // its result to a port and evaluates it once at start.
                bool canGo = Module<CharacterModule>.Instance.CheckCanGoOut(CharacterEntity);
                OutPutNodeName = canGo ? nameof(goOutNode) : nameof(cannotGoOutNode);
                End();
            }
        }
    }

}
