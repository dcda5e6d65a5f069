/*
 * Passes boolean inputs straight through to matching outputs: output1 returns input1 and output2
 * returns input2, each falling back to its serialized field when unconnected. One static helper,
 * keyed on the requested port's field name, serves both the node and its private runtime
 * behaviour.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    // 定义 Math 节点
    public class MathNodeTemplate : ExecutableNode
    {
        [SerializeField] private bool input1;
        [SerializeField] private bool input2;

        [SerializeField] private bool output1;
        [SerializeField] private bool output2;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new MathNodeTemplateBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, MathNodeTemplate node, NodePort port)
        {
            // nameof keeps these case labels in step with renamed fields.
            switch (port.fieldName)
            {
                case nameof(output1):
                    return nodeOperator.GetInputValue(nameof(input1), node.input1);
                case nameof(output2):
                    return nodeOperator.GetInputValue(nameof(input2), node.input2);
            }

            // Any other port, including the input ports themselves, yields null.
            return null;
        }


        private class MathNodeTemplateBehaviour : GenericExecutableNodeBehaviour<MathNodeTemplate>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return MathNodeTemplate.GetValueFromOperator(this, Node, nodePort);
            }
        }
    }
}
