/*
 * Dresses the character in one configured clothing part and passes flow on immediately; the whole
 * job is done inside OnStart, which calls End, after which OnEnd picks the single output port.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    public class SetCharacterPart : AbstractCharacterBehaviourNode
    {
        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNode;

        public CharacterPart part;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetCharacterPartBehaviour
            {
            };
        }

        public class SetCharacterPartBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetCharacterPart>
        {
            protected override void OnStart()
            {
                // Appearance is read into a local because a property cannot be passed by ref; the
                // edited copy is written back on the next step.
                var newApp = CharacterEntity.CharacterInfo.Appearance;
                AppearanceUtil.SetCloth(ref newApp, Node.part);
                CharacterEntity.CharacterInfo.Appearance = newApp;
                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
