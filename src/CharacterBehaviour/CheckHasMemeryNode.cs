/*
 * Graph node that branches on whether behaviour memory holds a value for a key. The key comes from
 * the Key input port, falling back to the field, and the node ends at once through outFind or
 * outNotFind.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using Helpers2;
using Zennerix;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class CheckHasMemeryNode : AbstractCharacterBehaviourNode
    {
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckHasMemeryNodeBehaviour();
        }


        public class CheckHasMemeryNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckHasMemeryNode>
        {
            string key = default;

            bool isFind;
            protected override void OnStart()
            {
                key = GetInputValue<string>(nameof(Key), Node.Key);

                // The stored object is compared with null. A key holding null counts as not found,
                // while a stored 0 or false is boxed, non-null and counts as found.
                isFind = GetMemoryValue<object>(key, null) != default;

                OutPutNodeName = isFind ? nameof(outFind) : nameof(outNotFind);

                End();
            }


        }


        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outFind;
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNotFind;


        public string Key;



    }

}
