/*
 * Maps an input x from xRange onto resultRange, through a static helper shared by the node itself
 * and by the runtime behaviour it creates.
 */
using System;
using BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    [Serializable]
    public class LerpNode : ExecutableNode
    {
        public float x;
        public Vector2 xRange;
        public Vector2 resultRange;
        public float result;

        // 获取输出端口的值
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new LerpNodeBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, LerpNode node)
        {
            float x = nodeOperator.GetInputValue("x", node.x);
            // Normalizes x within xRange; equal range ends make this a float division by zero,
            // giving Infinity or NaN.
            var normX = (x - node.xRange.x) / (node.xRange.y - node.xRange.x);
            // Mathf.Lerp clamps t, so with xRange (0,10) and resultRange (2,4), x = 5 gives 3 and
            // x = 20 gives 4.
            return Mathf.Lerp(node.resultRange.x, node.resultRange.y, normX);
        }

        public class LerpNodeBehaviour : GenericExecutableNodeBehaviour<LerpNode>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
