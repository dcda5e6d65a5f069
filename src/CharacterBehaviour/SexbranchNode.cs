/*
 * Branches the flow on the character's sex: OnStart ends immediately, and OnEnd chooses one of
 * three output ports.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class SexbranchNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty male;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty famale;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty other;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SexbranchNodeBehaviour
            {
            };
        }

        public class SexbranchNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SexbranchNode>
        {
            protected override string OnGetState()
            {
                return "在做选择";
            }

            protected override void OnStart()
            {
                // No waiting happens; the branch is decided in OnEnd right after this call.
                End();
            }


            protected override void OnEnd()
            {
                // Each case names an output field, so the strings must match the field names
                // exactly, including famale. A Sex value outside these three cases leaves
                // OutPutNodeName unchanged here.
                switch (CharacterEntity.CharacterInfo.Sex)
                {
                    case Sex.male:
                        OutPutNodeName = "male";
                        break;
                    case Sex.female:
                        OutPutNodeName = "famale";
                        break;
                    case Sex.other:
                        OutPutNodeName = "other";
                        break;
                }
            }
        }
    }
}
