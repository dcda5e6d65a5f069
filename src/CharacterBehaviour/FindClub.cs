/*
 * Ends at once. For a student it sets outNotFind before ending; for any other job it ends without
 * setting a port in this method.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.AI;

namespace CharacterBehaviour
{
    [XNode.Node.NodeWidth(300)]
    public class FindClub : AbstractCharacterBehaviourNode
    {
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outFindWithActivity;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outFindWithoutActivity;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outNotFind;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindClubBehaviour();
        }

        public class FindClubBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindClub>
        {
            protected override string OnGetState()
            {
                return "正在寻找社团";
            }

            protected override void OnStart()
            {
                var student = CharacterEntity.CharacterInfo.Job as Student;
                // Non-students return here before OutPutNodeName is assigned.
                if (student == null)
                {
                    this.End();
                    return;
                }
                OutPutNodeName = nameof(outNotFind);
                this.End();
            }
        }
    }
}
