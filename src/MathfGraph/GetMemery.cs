/*
 * Reads one entry, keyed by MemeryKey, from the memory that CharacterBehaviorUtility resolves for
 * the operator. The haveMemery port reports whether the key is present and outputMemery returns
 * its value, with I18nString values unwrapped. The node and its behaviour share the static
 * GetValueFromOperator.
 */
using BehaviourNs;
using ProjectSchoolNs.FrameworkExNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace MathfGraph
{
    public class GetMemery : ExecutableNode
    {
        public string MemeryKey;

        public bool haveMemery;
        public CharacterBehaviour.Empty outputMemery;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }
        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetMemeryBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetMemery node, NodePort nodePort)
        {
            var memory = CharacterBehaviorUtility.GetMemory(nodeOperator);
            object outValue;
            switch (nodePort.fieldName)
            {
                case nameof(haveMemery):
                    // False both when no memory is found and when the key is absent.
                    outValue = memory != null && memory.ContainPorperty(node.MemeryKey);
                    break;
                case nameof(outputMemery):
                    outValue = memory == null ? null : memory.GetPorpertyValue(node.MemeryKey);
                    break;
                default:
                    return null;
            }

            // I18nString values are replaced by the result of their GetValue, so consumers never
            // receive the wrapper itself.
            if (outValue is I18nString i18nStr)
            {
                return i18nStr.GetValue();
            }
            else
            {
                return outValue;
            }
        }

        public class GetMemeryBehaviour : GenericExecutableNodeBehaviour<GetMemery>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node, nodePort);
            }
        }
    }
}
