/*
 * Marks the character as having no seat by writing true into graph memory under the NoSeat key,
 * then continues through outNode.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    public class SetNoSeatStateNode : AbstractCharacterBehaviourNode
    {
        /// <summary>
        /// Public, so code that reads this memory entry can use the same key string.
        /// </summary>
        public const string key = "NoSeat";
        public Empty inNode;
        public Empty outNode;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetNoSeatStateNodeBehaviour();
        }


        public class SetNoSeatStateNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetNoSeatStateNode>
        {
            protected override void OnStart()
            {
                SetMemoryValue(key, true);
                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
