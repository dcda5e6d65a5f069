/*
 * Returns the node's value string for any port; the helper ignores its operator, so the runtime
 * behaviour also returns the node's serialized value rather than any connected input.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class String : ExecutableNode
    {
        /// <summary>
        /// Multiline makes the inspector show a multi-line text box.
        /// </summary>
        [Multiline]
        public string value;

        public string outValue;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new StringBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, String node)
        {
            return node.value;
        }


        public class StringBehaviour : GenericExecutableNodeBehaviour<String>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return String.GetValueFromOperator(this, Node);
            }
        }
    }
}
