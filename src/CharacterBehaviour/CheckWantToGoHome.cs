/*
 * Graph node that ends at once through wantGoHomeNode when the character's WantToGoHome is true
 * and through dontWantToGoHomeNode otherwise.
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
    public class CheckWantToGoHome : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckWantToGoHomeBehaviour();
        }
        public Empty wantGoHomeNode;
        public Empty dontWantToGoHomeNode;

        public class CheckWantToGoHomeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckWantToGoHome>
        {
            protected override string OnGetState()
            {
                // Returns a fixed description of what the node is doing, reported while it runs.
                return "检查是否想要回家";
            }
            protected override void OnStart()
            {
                // The value is read once at start; later changes do not affect this run.
                OutPutNodeName = CharacterEntity.WantToGoHome ? nameof(wantGoHomeNode) : nameof(dontWantToGoHomeNode);
                End();
            }
        }
    }

}
