/*
 * Clears the character's special status only when one is set and its key equals Key, then
 * continues through outNode; a status under any other key is left in place. OnGetState returns
 * fixed display text.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    public class RemoveSpecialStatusNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(ShowBackingValue.Never,
            connectionType = ConnectionType.Override)]
        public Empty outNode;

        public string Key;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RemoveSpecialStatusNodeBehaviour();
        }

        public class RemoveSpecialStatusNodeBehaviour: GenericCharacterBehaviourFlowNodeBehaviour<RemoveSpecialStatusNode>
        {
            protected override string OnGetState()
            {
                return "移除特殊状态";
            }

            protected override void OnStart()
            {
                // The null check comes first so reading key never happens on a missing status; the
                // string comparison is ordinal and case-sensitive.
                if (CharacterEntity.SpecialStatus != null && CharacterEntity.SpecialStatus.key == Node.Key)
                {
                    // Passing null to SetSpecialStatus clears the status.
                    CharacterEntity.SetSpecialStatus(null);
                }
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
