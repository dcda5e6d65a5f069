/*
 * Relays whatever value is connected to In, unchanged, from both the node and its runtime
 * behaviour. Both read through one shared static method.
 */
using BehaviourNs;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(120)]
    public class DataDock : ExecutableNode
    {
        [Input(backingValue = ShowBackingValue.Never)]
        public bool In;
        
        [Output(backingValue = ShowBackingValue.Never)]
        public bool Out;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new DataDockBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, DataDock node)
        {
            // Reading the input as object lets a value of any port type pass through without
            // conversion.
            return nodeOperator.GetInputValue<object>(nameof(In));
        }

        public class DataDockBehaviour : GenericExecutableNodeBehaviour<DataDock>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
