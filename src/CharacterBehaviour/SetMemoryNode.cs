/*
 * Stores the value arriving on the data port into the graph's memory under saveMemoryKey, then
 * passes flow to the Onput port.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class SetMemoryNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty Onput;


        public bool data;


        public string saveMemoryKey;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetMemoryNodeBehaviour
            {
            };
        }


        public class SetMemoryNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetMemoryNode>
        {
            protected override string OnGetState()
            {
                return "设置Memory";
            }

            protected override void OnStart()
            {
                // The value is read from the port as object; the node's bool field is not passed
                // as a fallback here.
                var data = GetInputValue<object>("data");
                // A null value or a null or empty key skips the write, but the node still ends and
                // continues.
                if (data != null)
                    if (!string.IsNullOrEmpty(Node.saveMemoryKey))
                    {
                        SetMemoryValue(Node.saveMemoryKey, data);
                    }

                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "Onput";
            }
        }
    }
}
