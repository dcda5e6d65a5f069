/*
 * Picks one of its dynamic output ports by passing the array's integers to
 * ProbabilityTool.GetCurOneIndex, then leaves through the port named "myArray N". A null, empty or
 * one-entry array skips the draw and leaves through "myArray 0".
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class RandomOutNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        /// <summary>
        /// Each element is both a dynamic output port and the value handed to the selector for that
        /// port.
        /// </summary>
        [Output(ShowBackingValue.Never, dynamicPortList = true, connectionType = ConnectionType.Override)]
        public int[] myArray;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RandomOutNodeBehaviour();
        }

        public class RandomOutNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<RandomOutNode>
        {
            private int resultPort;

            protected override string OnGetState()
            {
                return "正在悠闲的思考接下来做什么";
            }

            protected override void OnStart()
            {
                resultPort = 0;
                if (CollectionUtility.IsNullOrEmpty(Node.myArray))
                {
                    End();
                    return;
                }

                // With a single entry there is nothing to choose between, so resultPort stays 0.
                if (Node.myArray.Length == 1)
                {
                    End();
                    return;
                }

                // The selector e => e hands each element itself to GetCurOneIndex as the value for
                // its index.
                resultPort = ProbabilityTool.GetCurOneIndex(Node.myArray, e => e);
                End();
            }

            protected override void OnEnd()
            {
                // The name is built here rather than in OnStart, so the early exits also get
                // "myArray 0".
                OutPutNodeName = $"myArray {resultPort}";
            }
        }
    }
}
