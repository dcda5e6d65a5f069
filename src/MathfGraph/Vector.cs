/*
 * Assembles a Vector3 from the x, y and z inputs, each falling back to its field when unconnected;
 * the node and its runtime behaviour compute it through one static helper.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class Vector : ExecutableNode
    {
        public float x;
        public float y;
        public float z;
        public Vector3 vector;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new VectorBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, Vector node)
        {
            // Starts from zero and sets each axis separately; the serialized vector field is
            // neither read nor written.
            var vector = Vector3.zero;
            vector.x = nodeOperator.GetInputValue("x", node.x);
            vector.y = nodeOperator.GetInputValue("y", node.y);
            vector.z = nodeOperator.GetInputValue("z", node.z);
            return vector;
        }


        public class VectorBehaviour : GenericExecutableNodeBehaviour<Vector>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
