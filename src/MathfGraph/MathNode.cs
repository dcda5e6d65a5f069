/*
 * Applies one of four arithmetic operations to inputs a and b, chosen by mathType. The node's own
 * OnGetValue and the behaviour created for runtime graphs both call the same static helper,
 * passing themselves as the operator, so editor and runtime evaluation give the same result.
 */
using System;
using BehaviourNs;
using XNode;

namespace MathfGraph
{
    [Serializable]
    public class MathNode : ExecutableNode
    {
        public float a; // 输入 A
        public float b; // 输入 B
        public float result; // 输出结果
                             // 枚举类定义
        public enum MathType
        {
            Add,
            Subtract,
            Multiply,
            Divide
        }
        public MathType mathType; // 运算类型

        // 获取输出端口的值
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new MathNodeBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, MathNode node)
        {
            // Each operand comes from its connected port, falling back to the node's serialized
            // field when unconnected.
            float a = nodeOperator.GetInputValue("a", node.a);
            float b = nodeOperator.GetInputValue("b", node.b);
            float result = 0;
            switch (node.mathType)
            {
                case MathType.Add:
                // Default shares the Add branch, so a mathType value outside the enum adds.
                default:
                    result = a + b;
                    break;
                case MathType.Subtract:
                    result = a - b;
                    break;
                case MathType.Multiply:
                    result = a * b;
                    break;
                case MathType.Divide:
                    // Float division: b = 0 yields Infinity or NaN rather than an exception.
                    result = a / b;
                    break;
            }

            return result;
        }

        public class MathNodeBehaviour : GenericExecutableNodeBehaviour<MathNode>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
