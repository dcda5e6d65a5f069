/*
 * Routes the flow to the student or teacher port by the running character's job type. OnStart ends
 * at once and the choice is made in OnEnd.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [CharacterBehaviourNodes.Node(id = 4201, path = "分支流程/角色类型判定", description = "判断节点")]
    [Node.NodeWidth(300)]
    public class NpcBranchNode : AbstractCharacterBehaviourNode
    {
        // 输入输出端口
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty student;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty teacher;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new NpcBranchNodeBehaviour();
        }

        // 实际行为实现类
        public class NpcBranchNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<NpcBranchNode>
        {

            protected override string OnGetState()
            {
                return "在做选择";
            }
            protected override void OnStart()
            {
                End();

            }

            protected override void OnEnd()
            {
                // Any job type other than student or teacher sets no port name here.
                switch (CharacterEntity.CharacterInfo.Job.JobType)
                {
                    case CharacterJobType.student:
                        OutPutNodeName = "student";
                        break;
                    case CharacterJobType.teacher:
                        OutPutNodeName = "teacher";
                        break;
                }
            }
        }
    }
}
