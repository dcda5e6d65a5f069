/*
 * Passes flow straight through: OnStart ends at once and OnEnd selects outOnEndWaite, with no
 * other effect on the character.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class StayAfterClassNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outOnEndWaite;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new StayAfterClassNodeBehaviour
            {
            };
        }


        public class StayAfterClassNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<StayAfterClassNode>
        {
            private float lastTime;

            private ProjectSchoolNs.CharacterNs.Student currentSturent;

            protected override void OnStart()
            {
                End();
            }


            protected override void OnEnd()
            {
                // The string must match the output field name for the graph to follow it.
                OutPutNodeName = "outOnEndWaite";
            }
        }
    }
}
