/*
 * Compares the Nature.x value of an input character with the running character's own and routes to
 * ontWin when the input's value is not greater, otherwise to ontLose. Teachers get one extra
 * point. The decision is made in OnStart and stored for OnEnd.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [CharacterBehaviourNodes.Node(id = 754, pro_id = true, path = "角色行为单节点/NatureFight", description = "判断返回true流程，如果目标角色的力量小于等于本身的力量")]
    [Node.NodeWidth(300)]
    public class NatureFightNode : AbstractCharacterBehaviourNode
    {
        // 输入输出端口
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty ontWin;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty ontLose;

        [InputReflectionValue(UseBool = true)]
        [LabelText("目标角色", name ="输入角色")]
        public bool inCharacter;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new NatureFightNodeBehaviour();
        }

        // 实际行为实现类
        public class NatureFightNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<NatureFightNode>
        {
            bool isWin;
            protected override void OnStart()
            {
                // With no character on the input this is null, which counts as a loss below.
                CharacterEntity inCharacter = GetInputValue("inCharacter", default(CharacterEntity));
                int teacherNatureAdd = 0;
                if(CharacterEntity.CharacterInfo.Job.JobType == CharacterJobType.teacher)
                {
                    teacherNatureAdd = 1;
                }
                // Ties win. A teacher with 3 competes as 4, so a target with 4 gives ontWin and a
                // target with 5 gives ontLose.
                if (inCharacter != null && inCharacter.CharacterInfo.Nature.x <= CharacterEntity.CharacterInfo.Nature.x + teacherNatureAdd)
                {
                    isWin = true;
                }
                else
                {
                    isWin = false;
                }
                End();
            }

            protected override void OnEnd()
            {
                // OnStart always sets isWin before ending, so every run picks one of the two
                // ports.
                OutPutNodeName = isWin ? "ontWin" : "ontLose";
            }
        }
    }
}
