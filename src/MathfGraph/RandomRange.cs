/*
 * Returns a random float between the min and max inputs, each falling back to its field when
 * unconnected, drawn at a resolution of 0.0001.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class RandomRange : ExecutableNode
    {
        public float min;
        public float max;
        public float outValue;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new RandomRangeBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, RandomRange node)
        {
            var min = nodeOperator.GetInputValue("min", node.min);
            var max = nodeOperator.GetInputValue("max", node.max);
            // Bounds are scaled by 10000 and rounded to ints for CydaLin.Kit.GetRandomRange, then
            // scaled back: min 0.5 and max 1.25 become 5000 and 12500, and a draw of 7342 returns
            // 0.7342.
            return CydaLin.Kit.GetRandomRange(Mathf.RoundToInt(min * 10000), Mathf.RoundToInt(max * 10000)) / 10000f;
        }

        public class RandomRangeBehaviour : GenericExecutableNodeBehaviour<RandomRange>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return RandomRange.GetValueFromOperator(this, Node);
            }
        }
    }
}
