/*
 * Chooses one of the dynamic "outPut N" exits. It reads a value for each entry of probability,
 * where a connected "probability N" input port overrides the value stored on the node. The values
 * are copied into an array held by the behaviour and handed to ProbabilityTool.GetCurOne, and the
 * returned index names the exit port. Port-name strings are cached in static dictionaries that all
 * instances share, so repeated runs reuse the same strings.
 */
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(500)]
    public class RandomOutNodeV2 : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Input(ShowBackingValue.Unconnected, dynamicPortList = true, typeConstraint = TypeConstraint.Strict,
            connectionType = ConnectionType.Override)]
        public float[] probability;
        public string[] portName;
        
        [Output(ShowBackingValue.Never, dynamicPortList = true, connectionType = ConnectionType.Override)]
        public Empty[] outPut;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RandomOutNodeV2Behaviour();
        }

        public class RandomOutNodeV2Behaviour : GenericCharacterBehaviourFlowNodeBehaviour<RandomOutNodeV2>
        {
            private int resultPort;
            /// <summary>
            /// Sized from Node.probability on the first start and reused for later starts; the read
            /// loop runs over this array's length.
            /// </summary>
            private float[] probability;

            /// <summary>
            /// Static caches keyed by index; sharing them across all instances holds because each
            /// name depends only on the index.
            /// </summary>
            private static readonly Dictionary<int, string> probabilityName=new Dictionary<int, string>();
            private static readonly Dictionary<int, string> outportName=new Dictionary<int, string>();
            
            protected override string OnGetState()
            {
                return "正在悠闲的思考接下来做什么";
            }

            protected override void OnStart()
            {
                resultPort = 0;
                // A null or empty list ends at once with resultPort 0, so the exit is "outPut 0".
                if (CollectionUtility.IsNullOrEmpty(Node.probability))
                {
                    End();
                    return;
                }

                if (probability == null)
                {
                    probability=new float[Node.probability.Length];
                }

                for (int i = 0; i < probability.Length; i++)
                {
                    if (!probabilityName.TryGetValue(i, out var value))
                    {
                        value = $"probability {i}";
                        probabilityName[i]= value;
                    }
                    // A connected input supplies the value; otherwise the node's own entry at the
                    // same index is used.
                    probability[i] = GetInputValue(value, Node.probability[i]);
                }
                
                resultPort = ProbabilityTool.GetCurOne(probability);
                End();
            }

            protected override void OnEnd()
            {
                // Index 2 yields "outPut 2", built once and then served from the cache.
                if (!outportName.TryGetValue(resultPort, out var value))
                {
                    value = $"outPut {resultPort}";
                    outportName[resultPort]= value;
                }
                OutPutNodeName = value;
            }
        }
    }
}
