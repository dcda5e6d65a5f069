/*
 * Chooses between two float inputs on a boolean condition, with the condition and both values each
 * read from their ports, falling back to the node's fields when unconnected.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class TernaryOperatorFloat : ExecutableNode
    {
        public bool condition;          // 条件判断
        public float trueValue;       // 输入真值
        public float falseValue;      // 输入假值
        /// <summary>
        /// Declares the output port; the field is not assigned.
        /// </summary>
        public float output;          // 输出结果

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new TernaryOperatorFloatBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, TernaryOperatorFloat node)
        {
            bool condition = nodeOperator.GetInputValue("condition", node.condition);
            // Only the chosen branch's port is read, so with condition true the falseValue input
            // is never pulled.
            return condition ? nodeOperator.GetInputValue<float>("trueValue", node.trueValue) 
                : nodeOperator.GetInputValue<float>("falseValue", node.falseValue);
        }


        public class TernaryOperatorFloatBehaviour : GenericExecutableNodeBehaviour<TernaryOperatorFloat>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return TernaryOperatorFloat.GetValueFromOperator(this, Node);
            }
        }
    }
}
