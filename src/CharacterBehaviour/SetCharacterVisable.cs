/*
 * Shows or hides the character according to the node's set type, then ends at once and continues
 * through outOnEndWaite.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class SetCharacterVisable : AbstractCharacterBehaviourNode
    {
        public enum SetType
        {
            show,
            hide
        }

        public Empty inNode;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outOnEndWaite;

        public SetType setType;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetCharacterVisableBehaviour
            {
            };
        }


        public class SetCharacterVisableBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetCharacterVisable>
        {
            protected override void OnStart()
            {
                // show maps to true and hide to false; the enum has only these two members.
                CharacterEntity.SetVisable(Node.setType == SetType.show);
                End();
            }


            protected override void OnEnd()
            {
                // The string must match the output field's name, outOnEndWaite, for the graph to
                // follow it.
                OutPutNodeName = "outOnEndWaite";
            }
        }
    }
}
