/*
 * Graph node that ends at once through trueNode when the character's IsAttendance is true and
 * through falseNode otherwise.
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
    public class CheckIsAttendance : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckIsAttendanceBehaviour();
        }
        public Empty trueNode;
        public Empty falseNode;

        public class CheckIsAttendanceBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckIsAttendance>
        {
            /// <summary>
            /// Returns a fixed description of what the node is doing, reported while it runs.
            /// </summary>
            protected override string OnGetState()
            {
                return "检查是否已经出勤";
            }
            protected override void OnStart()
            {
                // The flag is read once at start and never re-checked, so the node takes no time.
                OutPutNodeName = CharacterEntity.IsAttendance ? nameof(trueNode) : nameof(falseNode);
                End();
            }
        }
    }

}
