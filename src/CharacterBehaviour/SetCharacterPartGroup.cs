/*
 * Applies a suit of clothing parts to the character, taking the group from the input port or from
 * the node's own field. The change happens only when the character may change clothes or Force is
 * set, and never for a mod character. The node ends right after, whether or not anything changed.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    public class SetCharacterPartGroup : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNode;

        public CharacterPartGroup group;

        public bool Force;

        public bool isJob;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetCharacterPartGroupBehaviour
            {
            };
        }


        public class SetCharacterPartGroupBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetCharacterPartGroup>
        {
            protected override void OnStart()
            {
                // A connected group port value takes precedence; Node.group is the fallback.
                var group = GetInputValue("group", Node.group);

                if (CharacterEntity.CharacterInfo.CanChangeClothes() || Node.Force)
                    if (CharacterEntity.CharacterInfo.IsModCharacter == false)
                    {
                        var newApp = CharacterEntity.CharacterInfo.Appearance;
                        AppearanceUtil.SetSuit(ref newApp, group);
                        // With isJob the suit is set by id, and the locally edited appearance is
                        // not written back.
                        if (Node.isJob)
                            CharacterEntity.CharacterInfo.SetSuit(group.Id);
                        else
                            CharacterEntity.CharacterInfo.Appearance = newApp;
                    }

                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
