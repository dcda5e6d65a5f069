/*
 * Records attendance for the character through CharacterModule.AttendanceLogin and continues
 * through outOnEndRegister within the same start call.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using ProjectSchoolNs;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class RegisterNode : AbstractCharacterBehaviourNode
    {    
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public Empty outOnEndRegister;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RegisterNodeBehaviour();
        }

        public class RegisterNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<RegisterNode>
        {
            protected override void OnStart()
            {
                CharacterModule.Instance.AttendanceLogin(CharacterEntity);
                // No waiting: End follows as soon as the login call returns.
                End();
            }

            protected override void OnEnd()
            {
                // nameof ties the exit name to the port field, so renaming the field keeps the two
                // in step.
                OutPutNodeName = nameof(outOnEndRegister);
            }
        }
    }
    
}
