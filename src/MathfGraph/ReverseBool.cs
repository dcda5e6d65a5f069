/*
 * Negates a boolean, taken from the inputData port when connected and otherwise from the inputData
 * field; the node and its runtime behaviour share the same helper.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class ReverseBool : ExecutableNode
    {
        public bool inputData;
        /// <summary>
        /// Declares the output port; the field itself is never assigned.
        /// </summary>
        public bool ReverseData;
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new ReverseBoolBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, ReverseBool node)
        {
            var input = nodeOperator.GetInputValue("inputData", node.inputData);
            // Unconnected with inputData false, this gives true.
            return !input;
        }


        public class ReverseBoolBehaviour : GenericExecutableNodeBehaviour<ReverseBool>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return ReverseBool.GetValueFromOperator(this, Node);
            }
        }
    }
}
